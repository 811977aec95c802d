using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the player does (scene 0, which loads the main scene) and drives its frame loop.</summary>
static class Game
{
	public static string dataPath;

	public static void Start(bool freshData = true)
	{
		Engine.Reset();
		Debug.quiet = true;
		// The same chances (spreads, events) on every run.
		Random.InitState(1);
		if (freshData || dataPath == null) {
			dataPath = Path.Combine(Path.GetTempPath(), "student-tests-" + Path.GetRandomFileName());
			Directory.CreateDirectory(dataPath);
		}
		Engine.persistentDataPath = dataPath;
		Scenes.BuildLoader();
		Wait(3);
	}

	/// <summary>
	/// A player who has been through the tutorial: its end clears firstTime, and tutorialStep 5 is what StartNewGame
	/// gives a returning player, so no later scenario starts; videoOfferSeen: he closed the video offer just before
	/// (its 5-minute lock). Set up further by setup, saved on pause and read back by the next start, as the game does.
	/// </summary>
	public static void StartReturning(System.Action<PlayerData> setup = null, bool videoOfferSeen = false, int level = 1)
	{
		Start();
		// Levels reached with the debug call, which also raises the stat maxima.
		for (var l = 1; l < level; l++)
			gc.IncrementLevel();
		player.persistent.firstTime = false;
		player.persistent.tutorialStep.Value = 5;
		if (videoOfferSeen)
			player.lastAdsVideoWindowUse.Value = System.DateTime.Now;
		setup?.Invoke(player);
		Commands.Run("pause");
		Start(false);
	}

	/// <summary>That many seconds of frames, back to back: the wall clock does not wait for them.</summary>
	public static void Wait(float seconds)
	{
		for (int i = (int)System.Math.Round(seconds * 30); i > 0; i--)
			Engine.Frame(1 / 30f);
	}

	/// <summary>What the game prints, logs included, while act runs.</summary>
	public static string Printed(System.Action act)
	{
		var console = System.Console.Out;
		var printed = new StringWriter();
		System.Console.SetOut(printed);
		Debug.quiet = false;
		try {
			act();
		} finally {
			Debug.quiet = true;
			System.Console.SetOut(console);
		}
		return printed.ToString();
	}

	public static string Screen() => Commands.Run("screen");

	public static string Click(string path) => Commands.Run("click " + path);

	/// <summary>Taps each path as the player does (the tap must reach it), letting 1.5 s pass after each.</summary>
	public static void Tap(params string[] paths)
	{
		foreach (var path in paths) {
			Assert.StartsWith("clicked", Click(path));
			Wait(1.5f);
		}
	}

	public static GameController gc => GameController.instance;

	public static PlayerData player => GameController.instance.player;
}
