// Stand-in for Google Play Games (GooglePlayGames, GooglePlayGames.BasicApi): the boards it shows are what Social kept.
using UnityEngine;

namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static bool DebugLogEnabled;
		public static readonly PlayGamesPlatform Instance = new PlayGamesPlatform();

		public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration)
		{
			Debug.Log("Play Games: initialized");
		}

		public static PlayGamesPlatform Activate()
		{
			Debug.Log("Play Games: active social platform");
			return Instance;
		}

		/// <summary>
		/// Logs the score kept by Social, or 0 for an unknown board, instead of opening Play Games'
		/// leaderboard screen.
		/// </summary>
		public void ShowLeaderboardUI(string leaderboardId)
		{
			long score;
			Social.scores.TryGetValue(leaderboardId, out score);
			Debug.Log("Play Games: leaderboard " + leaderboardId + ", your score " + score);
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("Play Games: achievements unlocked: " + string.Join(", ", Social.achievements.Keys));
		}
	}
}
