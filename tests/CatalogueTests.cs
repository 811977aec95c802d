using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class CatalogueTests
{
	/// <summary>
	/// The JSON source sits one folder above resourcesRoot, beside the Resources folder.
	/// </summary>
	static string JsonFile => Path.Combine(Path.GetDirectoryName(Engine.resourcesRoot), "gd.json");

	[Fact]
	public void ShippedGdBytesHoldsTheJsonCatalogue()
	{
		// A gd.bytes left stale after the JSON changed fails here.
		AssertSameGraph(Program.ReadCatalogue(JsonFile), GameDataLoader.getGameData(), "GameData");
	}

	[Fact]
	public void PrepareRefsIndexesEveryItemIdAndLevel()
	{
		var d = GameDataLoader.getGameData();
		var ops = Program.CategoryOperations(d).ToList();
		var items = ops.Where(o => o.isStatic).ToList();

		// Item ids are unique, and reqInfos holds exactly them, each mapped to the very operation
		// object.
		Assert.Equal(items.Count, items.Select(o => o.id).Distinct().Count());
		Assert.Equal(items.Select(o => o.id).OrderBy(id => id), d.reqInfos.Keys.OrderBy(id => id));
		foreach (var op in items)
			Assert.Same(op, d.reqInfos[op.id]);
		// Every itemReq of an operation or event must name an item.
		var required = ops.Concat(d.events).SelectMany(o => o.itemReq).Distinct();
		Assert.All(required, id => Assert.True(d.reqInfos.ContainsKey(id), "itemReq " + id + " is no item"));

		// A levelReq of 0 means no restriction; every other level groups exactly its operations
		// and must exist in levels.
		var byLevel = ops.Where(o => o.levelReq > 0).GroupBy(o => o.levelReq).ToList();
		Assert.Equal(byLevel.Select(g => g.Key).OrderBy(l => l), d.levelRestricted.Keys.OrderBy(l => l));
		foreach (var g in byLevel) {
			Assert.Equal(g.OrderBy(o => o.uid), d.levelRestricted[g.Key].OrderBy(o => o.uid));
			Assert.True(d.levels.ContainsKey(g.Key), "level " + g.Key + " is not in levels");
		}
	}

	[Fact]
	public void SaveGameDataWritesGdBytesThatGetGameDataReadsBack()
	{
		var json = JsonFile;
		// SaveGameData writes the relative path Assets/Resources/gd.bytes, so the current
		// directory is moved to a fresh temp folder. The finally block restores it and
		// resourcesRoot, which are process-wide.
		var dir = Path.Combine(Path.GetTempPath(), "student-catalogue-" + Path.GetRandomFileName());
		Directory.CreateDirectory(Path.Combine(dir, "Assets", "Resources"));
		var cwd = Directory.GetCurrentDirectory();
		var root = Engine.resourcesRoot;
		GameData read;
		try {
			Directory.SetCurrentDirectory(dir);
			Assert.StartsWith("wrote Assets/Resources/gd.bytes", Program.SaveGameData(json));
			Engine.resourcesRoot = Path.Combine(dir, "Assets", "Resources");
			read = GameDataLoader.getGameData();
		} finally {
			Directory.SetCurrentDirectory(cwd);
			Engine.resourcesRoot = root;
			Directory.Delete(dir, true);
		}
		AssertSameGraph(Program.ReadCatalogue(json), read, "GameData");
	}

	/// <summary>Every serialized field, list element and dictionary entry, compared by value.</summary>
	static void AssertSameGraph(object expected, object actual, string path)
	{
		if (expected == null || actual == null) {
			Assert.True(expected == actual, path + ": " + (expected ?? "null") + " vs " + (actual ?? "null"));
			return;
		}
		var type = expected.GetType();
		// Runtime types must match exactly.
		Assert.True(type == actual.GetType(), path + ": " + type + " vs " + actual.GetType());
		if (type.IsPrimitive || type.IsEnum || type == typeof(string)) {
			Assert.True(Equals(expected, actual), path + ": " + expected + " vs " + actual);
		} else if (expected is IDictionary e) {
			var a = (IDictionary)actual;
			Assert.True(e.Count == a.Count, path + ": " + e.Count + " entries vs " + a.Count);
			foreach (DictionaryEntry entry in e) {
				Assert.True(a.Contains(entry.Key), path + ": no key " + entry.Key);
				AssertSameGraph(entry.Value, a[entry.Key], path + "[" + entry.Key + "]");
			}
		} else if (expected is IList le) {
			var la = (IList)actual;
			Assert.True(le.Count == la.Count, path + ": " + le.Count + " elements vs " + la.Count);
			for (int i = 0; i < le.Count; i++)
				AssertSameGraph(le[i], la[i], path + "[" + i + "]");
		} else {
			// DeclaredOnly needs the walk up the base classes; private fields count,
			// [NonSerialized] ones do not.
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized)
						AssertSameGraph(f.GetValue(expected), f.GetValue(actual), path + "." + f.Name);
		}
	}
}
