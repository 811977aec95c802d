// Stand-in for Unity's runtime services (Unity engine): Time, Debug, Application, Screen, Input, PlayerPrefs, attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Debug
	{
		// Every logged error and exception, so a test or the player can check that none happened.
		public static readonly List<string> errors = new List<string>();
		public static bool quiet;

		public static void Log(object message)
		{
			if (!quiet)
				Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			if (!quiet)
				Console.WriteLine("WARNING: " + message);
		}

		public static void LogError(object message)
		{
			lock (errors)
				errors.Add(message?.ToString());
			Console.WriteLine("ERROR: " + message);
		}

		public static void LogException(Exception exception) => LogError(exception);
	}

	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

	public enum ScreenOrientation { Portrait = 1, LandscapeRight = 4, AutoRotation = 5 }

	public enum SystemLanguage { English = 10, Russian = 30, Unknown = 42 }

	public static class Application
	{
		public static bool isEditor => false;
		/// <summary>
		/// Fixed to Android here whatever the host runs on, unlike Unity, which reports the
		/// platform actually running.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static string persistentDataPath => Engine.persistentDataPath;
		// This machine's UI language, as POSIX picks it: the first of LC_ALL, LC_MESSAGES, LANG set and non-empty.
		public static SystemLanguage systemLanguage
		{
			get
			{
				var locale = new[] { "LC_ALL", "LC_MESSAGES", "LANG" }.Select(Environment.GetEnvironmentVariable).FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? "";
				var language = locale.Split('_', '.', '@')[0];
				return language == "ru" ? SystemLanguage.Russian : language == "en" ? SystemLanguage.English : SystemLanguage.Unknown;
			}
		}
		public static NetworkReachability internetReachability =>
			Engine.wwwHosts.Count == 0 ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
		public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
	}

	public static class Screen
	{
		public static int width { get; private set; } = 640;
		public static int height { get; private set; } = 1136;
		public static float dpi => 320;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		static ScreenOrientation _orientation = ScreenOrientation.Portrait;
		// The phone is held upright: a fixed landscape turns the screen, putting the longer side across.
		public static ScreenOrientation orientation
		{
			get => _orientation;
			set
			{
				_orientation = value;
				int shorter = Math.Min(width, height), longer = Math.Max(width, height);
				(width, height) = value == ScreenOrientation.LandscapeRight ? (longer, shorter) : (shorter, longer);
			}
		}

		/// <summary>
		/// fullscreen is ignored here, unlike Unity, which sets full-screen mode from it.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public static class Input
	{
		public static int touchCount => Engine.touching ? 1 : 0;
		public static bool multiTouchEnabled { get; set; }
		public static bool GetMouseButton(int button) => button == 0 && Engine.touching;
	}

	// Kept in PlayerPrefs.txt under persistentDataPath, one `key=value` a line, written on every change.
	public static class PlayerPrefs
	{
		static Dictionary<string, int> values;
		static string loadedFrom;

		static string File => Path.Combine(Engine.persistentDataPath, "PlayerPrefs.txt");

		static Dictionary<string, int> Values
		{
			get
			{
				if (values == null || loadedFrom != File) {
					loadedFrom = File;
					values = new Dictionary<string, int>();
					if (System.IO.File.Exists(loadedFrom))
						foreach (var line in System.IO.File.ReadAllLines(loadedFrom)) {
							int eq = line.LastIndexOf('=');
							if (eq > 0 && int.TryParse(line.Substring(eq + 1), out var v))
								values[line.Substring(0, eq)] = v;
						}
				}
				return values;
			}
		}

		public static bool HasKey(string key) => Values.ContainsKey(key);

		public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? v : defaultValue;

		/// <summary>
		/// Unity keeps changes in memory until Save or quit; here every SetInt rewrites the file.
		/// </summary>
		public static void SetInt(string key, int value)
		{
			Values[key] = value;
			Save();
		}

		public static void Save() => System.IO.File.WriteAllLines(File, Values.Select(p => p.Key + "=" + p.Value));

		internal static void Forget() => values = null;
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	public static class RectTransformUtility
	{
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
			rect != null && rect.ScreenRect().Contains(screenPoint);

		// Positions are already screen pixels in this stand-in (see RectTransform).
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
	}
}
