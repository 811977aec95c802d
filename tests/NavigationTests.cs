/*
 * Tests navigation by reading the screen as a tree. Screen() turns Game.Screen()'s dump, indented
 * two spaces per depth, into (path, rest-of-line) pairs. The helpers build on those pairs to find
 * list cells by name and to read texts and sprites. The tests compare the tab bar, sub-tabs, list
 * rows, restriction window and settings window with the catalogue in gameStatic. Most tests start
 * with StartReturning and videoOfferSeen: true.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class NavigationTests
{
	/// <summary>
	/// Each list row is a direct child of this path.
	/// </summary>
	const string Cells = "Canvas/Content/Actions/Table/Cells";

	[Fact]
	public void TabsAndSubTabsShowTheChosenSubcategory()
	{
		Game.StartReturning(videoOfferSeen: true);
		var d = Game.gc.gameStatic;

		Game.Tap("TabBar/Health");
		AssertSubTabs(d.healthCat);
		// The first sub-tab's list shows when a category is opened.
		AssertListShows(d.healthCat.subcategories[0]);
		Game.Tap("SubTabs/Sub2");
		AssertListShows(d.healthCat.subcategories[1]);

		Game.Tap("TabBar/Gadgets");
		AssertSubTabs(d.gadgets);
		AssertListShows(d.gadgets.subcategories[0]);
		// Back on a category: its last sub-tab again.
		Game.Tap("TabBar/Health");
		AssertListShows(d.healthCat.subcategories[1]);

		Game.Tap("TabBar/Shop");
		var screen = Screen();
		// The shop tab hides both the sub-tabs and the action list.
		Assert.DoesNotContain(screen, e => e.path.StartsWith("Canvas/SubTabs") || e.path.StartsWith("Canvas/Content/Actions"));
		// Takes each market category's title in screen order; the optional "#n" matches repeated
		// MarketCat(Clone) names.
		var titles = screen.Where(e => Regex.IsMatch(e.path, @"^Canvas/Content/Market/Items/MarketCat\(Clone\)(#\d+)?/Title$")).Select(e => TextOf(e.show));
		Assert.Equal(d.market.Select(c => c.Name), titles);
		Assert.Empty(Debug.errors);
	}

	[Fact]
	public void ScrollPositionIsKeptPerList()
	{
		Game.StartReturning(videoOfferSeen: true);
		var table = Game.gc.scene.actionsView.table;
		var rest = Game.gc.gameStatic.healthCat.subcategories[0].operations;
		Game.Tap("TabBar/Health");
		// The player drags the list up by one row.
		table.scrollY = table.GetCellAtRow(0).GetComponent<RectTransform>().rect.height;
		Game.Wait(0.1f);
		Assert.Equal(rest[1].Name, FirstCellName());

		Game.Tap("SubTabs/Sub2");
		// Another sub-list starts at the top, the first one gets its offset back, and another tab
		// starts at the top again.
		Assert.Equal(0, table.scrollY);
		Game.Tap("SubTabs/Sub1");
		Assert.Equal(rest[1].Name, FirstCellName());
		Game.Tap("TabBar/Money");
		Assert.Equal(0, table.scrollY);
	}

	[Fact]
	public void ActivityChangesStatsWithinItsSpreadAndSpendsATurn()
	{
		// Level 2, where the spread applies; an event a turn ago, so none comes now.
		Game.StartReturning(p => { p.level.Value = 2; p.eventCooldown = 10; }, videoOfferSeen: true);
		var p0 = Game.player;
		var op = Game.gc.gameStatic.moneyCat.subcategories[0].operations[0];
		// Snapshots the stats so each change is measured as a difference.
		var (health, joy, knowledge, exp, money, turns) = (p0.health.Value, p0.joy.Value, p0.knowledge.Value, p0.exp.Value, p0.money.Value, p0.turns.Value);
		var cell = CellOf(op.Name);

		Assert.StartsWith("clicked", Game.Click(cell));
		// A second click during the cool-down is refused, and the dump marks the button disabled.
		Assert.EndsWith("is disabled", Game.Click(cell));
		Assert.Contains(cell + " [action_bg] <button, disabled>", Paths());
		// Waits out the activity before its effects are read.
		Game.Wait(1);

		AssertSpread(op.health, p0.health.Value - health);
		AssertSpread(op.joy, p0.joy.Value - joy);
		AssertSpread(op.knowledge, p0.knowledge.Value - knowledge);
		// Exp passes round 1, which widens only the upper bound by one.
		AssertSpread(op.exp, p0.exp.Value - exp, 1);
		Assert.Equal(op.income, p0.money.Value - money);
		// Income is exact, not spread, and the activity costs exactly one turn.
		Assert.Equal(turns - 1, p0.turns.Value);
		var at = Screen().ToDictionary(e => e.path, e => e.show);
		Assert.Equal(" \"" + p0.money.Value + "\"", at["Canvas/StatusBar/Rubles/Value"]);
		// The health bar's fill is health/healthMax with two decimals in invariant culture.
		Assert.Equal(" fill " + (p0.health.Value / p0.healthMax.Value).ToString("0.00", CultureInfo.InvariantCulture), at["Canvas/StatusBar/Health/Bar/Fill"]);
		// After the wait, the cell's button is enabled again.
		Assert.Equal(" [action_bg] <button>", at[cell]);
		Assert.Empty(Debug.errors);
	}

	[Fact]
	public void ACellLockedWhileCoolingDownStaysOffUntilTheCoolDownEnds()
	{
		// Level 3 unlocks the first activity of the second health sub-list.
		Game.StartReturning(p => p.eventCooldown = 10, videoOfferSeen: true, level: 3);
		Game.Tap("TabBar/Health", "SubTabs/Sub2");
		var cell = CellOf(Game.gc.gameStatic.healthCat.subcategories[1].operations[0].Name);
		Assert.StartsWith("clicked", Game.Click(cell));
		// Back to level 2 (the debug call) in the middle of the cool-down: "Go for a run", a level 3 activity, locks.
		Commands.Run("call GameController DecrementLevel");
		// The cell is still cooling down, so it stays disabled.
		Assert.Contains(cell + " [action_bg] <button, disabled>", Paths());
		Game.Wait(1);
		var paths = Paths();
		Assert.Contains(cell + " [action_bg] <button>", paths);
		// When the cool-down ends the button comes back, but the DisableDim child marks the level
		// lock.
		Assert.Contains(paths, e => e.StartsWith(cell + "/DisableDim"));
	}

	[Fact]
	public void UnmetLevelMoneyOrItemOpensRestrictionWindowInstead()
	{
		Game.StartReturning(p => p.level.Value = 2, videoOfferSeen: true);
		var d = Game.gc.gameStatic;
		var p0 = Game.player;
		var (exp, money, turns) = (p0.exp.Value, p0.money.Value, p0.turns.Value);
		const string window = "Canvas/Windows/RestrictionWindow(Clone)";

		// Level 4 needed.
		var at = Restricted(d.moneyCat.subcategories[0].operations[2].Name);
		// The level restriction shows only the level node, with no money node.
		Assert.Equal("4", TextOf(at[window + "/LevelNode/LevelText"]));
		Assert.False(at.ContainsKey(window + "/MoneyNode"));

		// 30 rubles needed, with a shop offer for them.
		Game.Tap("TabBar/Health");
		at = Restricted(d.healthCat.subcategories[0].operations[1].Name);
		Assert.Equal("30", TextOf(at[window + "/MoneyNode/MoneyText"]));
		Assert.Contains(window + "/MoneyNode/ImageSoft", at.Keys);
		Assert.Contains(at.Keys, k => k.StartsWith(window + "/ShopNode/"));
		// Restricted taps change no stats.
		Assert.Equal((exp, money, turns), (p0.exp.Value, p0.money.Value, p0.turns.Value));

		// A shirt needed: the window lists it, and its row leads to it.
		Game.Tap("TabBar/Money");
		Game.Tap(CellOf(d.moneyCat.subcategories[0].operations[1].Name));
		at = Screen().ToDictionary(e => e.path, e => e.show);
		Assert.False(at.ContainsKey(window + "/LevelNode"));
		Assert.Equal(d.reqInfos["cl_shirt"].Name, TextOf(at[window + "/AvailableList/Content/ShortActionView(Clone)/Name"]));
		// Tapping the listed shirt closes the window and opens the Clothes tab at the shirt's
		// description.
		Game.Tap(window + "/AvailableList/Content/ShortActionView(Clone)");
		var screen = Game.Screen();
		Assert.DoesNotContain("RestrictionWindow", screen);
		Assert.Contains("Clothes <on", screen);
		Assert.Contains("Description \"" + d.reqInfos["cl_shirt"].Description + "\"", screen);
		Assert.Empty(Debug.errors);
	}

	[Fact]
	public void SettingsSoundOffIsKeptAcrossRestarts()
	{
		Game.StartReturning(videoOfferSeen: true);
		Game.Tap("StatusBar/Settings");
		Assert.True(SoundShownOn());
		// Sound starts on and the listener is not paused.
		Assert.False(AudioListener.pause);

		Game.Tap("Canvas/Windows/SettingsWindow(Clone)/Sound/SoundToggle");
		Assert.False(SoundShownOn());
		// Turning sound off stores 0 under "sound" and pauses AudioListener.
		Assert.Equal(0, PlayerPrefs.GetInt("sound"));
		Assert.True(AudioListener.pause);

		// After the restart, both the pause and the toggle come back from the stored preference.
		Game.Start(false);
		Assert.True(AudioListener.pause);
		Game.Tap("StatusBar/Settings");
		Assert.False(SoundShownOn());
		Assert.Equal(0, PlayerPrefs.GetInt("sound"));
		Assert.True(AudioListener.pause);
		Assert.Empty(Debug.errors);
	}

	[Fact]
	public void SettingsButtonsStartANewGameAndOpenTheBoards()
	{
		Game.StartReturning(videoOfferSeen: true);
		// One flyers tap makes the money non-zero, so a reset is visible.
		Game.Tap(CellOf(Game.gc.gameStatic.moneyCat.subcategories[0].operations[0].Name));
		var old = Game.player;
		Assert.NotEqual(0, old.money.Value);

		const string settings = "Canvas/Windows/SettingsWindow(Clone)";
		Game.Tap("StatusBar/Settings");
		Game.Tap(settings + "/NewGameButton");
		Assert.NotSame(old, Game.player);
		// A new game has 400 turns, no rubles and level 1, and the settings window is closed.
		Assert.Equal((400, 0L, 1), (Game.player.turns.Value, Game.player.money.Value, Game.player.level.Value));
		Assert.DoesNotContain(Paths(), l => l.StartsWith(settings));
		Assert.Contains("Canvas/StatusBar/Rubles/Value \"0\"", Paths());
		// The video offer greets the new game.
		Game.Wait(3);
		Game.Tap("MovieWindow(Clone)/CloseButton");

		// Game.Printed gathers what the taps print, which the asserts below check.
		var printed = Game.Printed(() => {
			Game.Tap("StatusBar/Settings");
			Game.Tap(settings + "/LeaderboardsButton");
			Game.Tap("StatusBar/Settings");
			Game.Tap(settings + "/AchievementsButton");
		});
		Assert.Contains("Play Games: leaderboard ", printed);
		Assert.Contains("Play Games: achievements unlocked", printed);
		Assert.Empty(Debug.errors);
	}

	/// <summary>The settings window's sound switch as `screen` shows it (a toggle's state or its checkmark).</summary>
	static bool SoundShownOn()
	{
		// The toggle line carries its state when it contains " <o", read as on when it contains "
		// <on". Otherwise the Checkmark child's sprite decides, and the switch counts as off when
		// that child is absent.
		var at = Screen().ToDictionary(e => e.path, e => e.show);
		const string toggle = "Canvas/Windows/SettingsWindow(Clone)/Sound/SoundToggle";
		if (at[toggle].Contains(" <o"))
			return at[toggle].Contains(" <on");
		return at.TryGetValue(toggle + "/Checkmark", out var mark) && mark == " [toggle_on]";
	}

	/// <summary>
	/// Taps the named cell, keeps a snapshot with the restriction window open, closes it through
	/// the PopupLayer, checks it is gone, and returns the snapshot.
	/// </summary>
	static Dictionary<string, string> Restricted(string name)
	{
		Game.Tap(CellOf(name));
		var at = Screen().ToDictionary(e => e.path, e => e.show);
		Assert.Contains("Canvas/Windows/RestrictionWindow(Clone)", at.Keys);
		Game.Tap("Canvas/Windows/PopupLayer");
		Assert.DoesNotContain(Paths(), l => l.StartsWith("Canvas/Windows/RestrictionWindow(Clone)"));
		return at;
	}

	static void AssertSpread(float value, float delta, float round = 0)
	{
		// The bounds are 70% and 130% of value; Min and Max order them for negative values, e.g.
		// −10 gives [−13.01, −6.99 + round].
		var (a, b) = (value * 0.7f, value * 1.3f);
		Assert.InRange(delta, System.Math.Min(a, b) - 0.01f, System.Math.Max(a, b) + round + 0.01f);
	}

	static void AssertSubTabs(MainCategory cat)
	{
		var at = Screen().ToDictionary(e => e.path, e => e.show);
		// Four sub-tab slots: slots past the subcategory count must have no label line.
		for (int i = 0; i < 4; i++) {
			var label = "Canvas/SubTabs/Sub" + (i + 1) + "/Label";
			Assert.Equal(i < cat.subcategories.Count ? cat.subcategories[i].Name : null, at.TryGetValue(label, out var s) ? TextOf(s) : null);
		}
	}

	/// <summary>Names, icons, prices and level locks of the list's rows, in order.</summary>
	static void AssertListShows(SubCategory sub)
	{
		var level = Game.player.level.Value;
		var screen = Screen();
		var at = screen.ToDictionary(e => e.path, e => e.show);
		// A row is a path under Cells with no further '/', which leaves out the rows' children.
		var cells = screen.Select(e => e.path).Where(p => p.StartsWith(Cells + "/") && p.IndexOf('/', Cells.Length + 1) < 0).ToList();
		string Text(string path) => at.TryGetValue(path, out var s) ? TextOf(s) : null;
		string Sprite(string path) => at.TryGetValue(path, out var s) ? Regex.Match(s, @"\[(.*?)\]").Groups[1].Value : null;
		// Groups thousands with a space, e.g. 1500 gives "1 500".
		string Number(long n) => n.ToString("#,0", CultureInfo.InvariantCulture).Replace(',', ' ');

		Assert.Equal(sub.operations.Select(o => o.Name), cells.Select(c => Text(c + "/Name")));
		Assert.Equal(sub.operations.Select(o => o.icon), cells.Select(c => Sprite(c + "/Icon")));
		// The price shown is gold when priceHard is non-zero, else rubles when priceSoft is
		// non-zero, else there is no PriceNode; the sprite name supplies the "gold" or "ruble"
		// word.
		Assert.Equal(sub.operations.Select(o => o.priceHard != 0 ? Number(o.priceHard) + " gold" : o.priceSoft != 0 ? Number(o.priceSoft) + " ruble" : null),
			cells.Select(c => at.ContainsKey(c + "/PriceNode") ? Text(c + "/PriceNode/Price") + " " + Sprite(c + "/PriceNode/PriceIcon") : null));
		// A row is dimmed exactly when its level requirement is above the player's level.
		Assert.Equal(sub.operations.Select(o => o.levelReq > level), cells.Select(c => at.ContainsKey(c + "/DisableDim")));
	}

	static string FirstCellName()
	{
		// Returns the first Name under Cells in screen order, which is the top visible row.
		return Screen().Where(e => e.path.StartsWith(Cells + "/") && e.path.EndsWith("/Name")).Select(e => TextOf(e.show)).First();
	}

	static string CellOf(string name)
	{
		// Single fails the test when no row, or more than one, has this name; "/Name" is cut off
		// to leave the row path.
		var entry = Screen().Single(e => e.path.StartsWith(Cells + "/") && e.path.EndsWith("/Name") && e.show == " \"" + name + "\"");
		return entry.path.Substring(0, entry.path.Length - "/Name".Length);
	}

	static string TextOf(string show)
	{
		// Reads the text between the first pair of quotes after the leading space; returns null
		// for lines without a text.
		var m = Regex.Match(show, "^ \"(.*?)\"");
		return m.Success ? m.Groups[1].Value : null;
	}

	/// <summary>Each line of `screen` as "path rest-of-line", paths as `click` takes them.</summary>
	static List<string> Paths()
	{
		return Screen().Select(e => e.path + e.show).ToList();
	}

	static List<(string path, string show)> Screen()
	{
		var list = new List<(string, string)>();
		var stack = new List<string>();
		foreach (var line in Game.Screen().Replace("\r", "").Split('\n')) {
			var text = line.TrimStart(' ');
			// The depth is the count of leading spaces divided by two.
			var depth = (line.Length - text.Length) / 2;
			// The name is whatever comes before the first text, sprite, state or fill marker, e.g.
			// "Value \"120\"" gives name "Value" and show " \"120\"".
			var name = Regex.Match(text, @"^.*?(?= ""| \[| <| fill |$)").Value;
			// Cuts the stack to this depth so a sibling replaces the previous entry at its level.
			stack.RemoveRange(depth, stack.Count - depth);
			stack.Add(name);
			list.Add((string.Join("/", stack), text.Substring(name.Length)));
		}
		return list;
	}
}
