// Stand-in for the Unity player (and the editor's catalogue export): starts the game, runs the frame loop, reads typed commands.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int width = 640, height = 1136;
		string catalogue = null;
		for (int i = 0; i + 1 < args.Length; i++) {
			switch (args[i]) {
				case "-screen-width": width = int.Parse(args[++i]); break;
				case "-screen-height": height = int.Parse(args[++i]); break;
				case "-saveGameData": catalogue = args[++i]; break;
			}
		}
		if (catalogue != null) {
			System.Console.WriteLine(SaveGameData(catalogue));
			return 0;
		}
		Screen.SetResolution(width, height, false);
		Engine.wwwHosts["garraren.com"] = TimeServer.Start();
		Engine.wwwHosts[PhotoServer.host] = PhotoServer.Start();
		Scenes.BuildLoader();

		var lines = new BlockingCollection<string>();
		var echo = System.Console.IsInputRedirected;
		new Thread(() => {
			string line;
			while ((line = System.Console.ReadLine()) != null) lines.Add(line);
			lines.Add("quit");
		}) { IsBackground = true }.Start();
		System.Console.CancelKeyPress += (sender, e) => {
			e.Cancel = true;
			lines.Add("quit");
		};

		var clock = Stopwatch.StartNew();
		var last = 0.0;
		while (!Commands.quit) {
			var wait = (int)System.Math.Max(0, (last + 1 / 30.0 - clock.Elapsed.TotalSeconds) * 1000);
			if (lines.TryTake(out var command, wait)) {
				if (echo) System.Console.WriteLine("> " + command);
				var output = Commands.Run(command);
				if (output.Length > 0) System.Console.WriteLine(output);
				// The time a typed command took is not counted as frame time, so the next frame's
				// delta starts from here, while the Unity player's frames would run on meanwhile.
				last = clock.Elapsed.TotalSeconds;
				continue;
			}
			var now = clock.Elapsed.TotalSeconds;
			Engine.Frame((float)(now - last));
			last = now;
		}
		return 0;
	}

	/// <summary>
	/// The editor's part: the JSON catalogue (fields as GameData.cs names them, enums by name, [NonSerialized] skipped)
	/// through GameDataLoader.saveGameData into Assets/Resources/gd.bytes.
	/// </summary>
	public static string SaveGameData(string file)
	{
		var d = ReadCatalogue(file);
		GameDataLoader.saveGameData(d);
		return string.Format("wrote Assets/Resources/gd.bytes ({0} bytes) from {1}: {2} operations, {3} events, {4} market items, {5} levels, {6} achievements",
			new FileInfo("Assets/Resources/gd.bytes").Length, file,
			CategoryOperations(d).Count(), d.events.Count,
			d.market.Sum(c => c.marketitems.Count), d.levels.Count, d.achievements.Count);
	}

	/// <summary>The operations of every main category's subcategories (events and backgrounds aside).</summary>
	public static IEnumerable<Operation> CategoryOperations(GameData d)
	{
		var cats = new[] { d.healthCat, d.joyCat, d.knowledgeCat, d.businessCat, d.moneyCat, d.clothes, d.vehicles, d.girls, d.gadgets, d.premiumShop };
		return cats.SelectMany(c => c.subcategories).SelectMany(s => s.operations);
	}

	public static GameData ReadCatalogue(string file)
	{
		// System.Text.Json skips fields and ignores [NonSerialized] by default, so fields are
		// included and the modifier removes the NonSerialized ones, as Unity's serializer would.
		var options = new JsonSerializerOptions {
			IncludeFields = true,
			Converters = { new JsonStringEnumConverter() },
			TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { SkipNonSerialized } },
		};
		return JsonSerializer.Deserialize<GameData>(File.ReadAllText(file), options);
	}

	static void SkipNonSerialized(JsonTypeInfo info)
	{
		foreach (var p in info.Properties.ToList()) {
			if (p.AttributeProvider is FieldInfo f && f.IsNotSerialized) info.Properties.Remove(p);
		}
	}
}
