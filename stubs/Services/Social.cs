// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: sign-in succeeds on this machine; reported achievements and scores are kept (a leaderboard keeps the best) and printed; an achievement report fails while a test sets testReportsFail.
using System;
using System.Collections.Generic;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public struct Range
	{
		public int from;
		public int count;

		public Range(int fromValue, int valueCount)
		{
			from = fromValue;
			count = valueCount;
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		class LocalUser : SocialPlatforms.ILocalUser
		{
			public bool authenticated { get; private set; }

			public void Authenticate(Action<bool> callback)
			{
				authenticated = true;
				Debug.Log("Social: signed in");
				callback(true);
			}
		}

		public static SocialPlatforms.ILocalUser localUser { get; private set; } = new LocalUser();

		// A new start of the app (Engine.Reset) is signed out.
		internal static void SignOut() => localUser = new LocalUser();

		/// <summary>Reported progress by achievement id, and the best score by leaderboard id.</summary>
		public static readonly Dictionary<string, double> achievements = new Dictionary<string, double>();
		public static readonly Dictionary<string, long> scores = new Dictionary<string, long>();

		/// <summary>A test sets it: achievement reports fail (offline) and nothing is kept.</summary>
		public static bool testReportsFail;

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (testReportsFail) {
				callback(false);
				return;
			}
			achievements[achievementID] = progress;
			Debug.Log("Social: achievement " + achievementID + " " + progress + "%");
			callback(true);
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			if (!scores.TryGetValue(board, out var best) || score > best)
				scores[board] = score;
			Debug.Log("Social: score " + score + " on " + board);
			callback(true);
		}
	}
}
