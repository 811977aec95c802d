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
		if (freshData || dataPath == null) {
			dataPath = Path.Combine(Path.GetTempPath(), "student-tests-" + Path.GetRandomFileName());
			Directory.CreateDirectory(dataPath);
		}
		Engine.persistentDataPath = dataPath;
		Scenes.BuildLoader();
		Wait(3);
	}

	public static void Wait(float seconds) => Commands.Run("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));

	public static string Screen() => Commands.Run("screen");

	public static string Click(string path) => Commands.Run("click " + path);

	public static GameController gc => GameController.instance;

	public static PlayerData player => GameController.instance.player;
}
