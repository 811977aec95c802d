/*
 * ReturningPlayer acts on the screen dump as a player would: it waits for windows, taps buttons,
 * finds rows by their text and reads the student's pictures. ProgressTests uses it to walk through
 * level-ups, purchases with delivery and speed-up, picking owned items, and restriction windows
 * that sell missing rubles or send the player to the store. Tests that buy from the store set
 * Store.testAnswersPaid inside try/finally so later tests see it cleared.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>What a returning player does on the screen (used by ProgressTests and ShopTests).</summary>
static class ReturningPlayer
{
	/// <summary>Watches the offered video (5 gold, granted when the reward window is closed) or closes the offer.</summary>
	public static void AnswerVideoOffer(bool watch)
	{
		TapIn("MovieWindow", watch ? "WatchButton" : "CloseButton");
		if (!watch) return;
		// The reward window is closed through its dim layer, which grants the 5 gold.
		TapIn("WindowReward");
		Assert.Equal(5, Game.player.hardMoney.Value);
	}

	/// <summary>Waits for the window to be shown, then taps its button, or the dim layer around it when none is named.</summary>
	public static void TapIn(string window, string button = null)
	{
		// Polls up to 50 × 0.1 s = 5 s for the window, then waits 0.5 s more before tapping.
		for (var i = 0; i < 50 && Window(window) == null; i++) Game.Wait(0.1f);
		Game.Wait(0.5f);
		Game.Tap(button == null ? "PopupLayer" : window + "(Clone)/" + button);
	}

	/// <summary>Path of the object on the screen that holds a child with this text (a list row by its name).</summary>
	public static string Row(string text)
	{
		var path = new List<string>();
		foreach (var line in Game.Screen().Split('\n')) {
			var depth = (line.Length - line.TrimStart().Length) / 2;
			path.RemoveRange(depth, path.Count - depth);
			// Each line's first word names the node at that depth.
			path.Add(line.Trim().Split(' ')[0]);
			// Take(depth) drops the text line itself, so a row's Name line yields the row's path.
			if (line.Contains(" \"" + text + "\"")) return string.Join("/", path.Take(depth));
		}
		Assert.Fail("no row " + text + " on the screen");
		return null;
	}

	/// <summary>The picture the student shows in one of his parts (Background, Clothes, Car...).</summary>
	public static string Picture(string part)
	{
		var lines = Game.Screen().Replace("\r", "").Split('\n');
		// The part line sits at depth two, and its children at depth three.
		var at = System.Array.IndexOf(lines, "    " + part);
		Assert.True(at >= 0, "the student shows no " + part);
		var image = lines.Skip(at + 1).TakeWhile(l => l.StartsWith("      ")).FirstOrDefault(l => l.StartsWith("      Image ["));
		// Substring(13) skips the six spaces and "Image [", leaving the sprite name; the result is
		// null without an Image line.
		return image?.Substring(13).TrimEnd(']');
	}

	/// <summary>The lines of a shown window (under Canvas/Windows), null when it is not shown.</summary>
	public static string Window(string name)
	{
		var lines = Game.Screen().Replace("\r", "").Split('\n');
		// The added space lets a bare name line match, and "(Clone) " keeps longer window names
		// from matching.
		var at = System.Array.FindIndex(lines, l => (l + " ").StartsWith("    " + name + "(Clone) "));
		if (at < 0) return null;
		return string.Join("\n", lines.Skip(at).Take(1).Concat(lines.Skip(at + 1).TakeWhile(l => l.StartsWith("      "))));
	}
}

public class ProgressTests
{
	[Fact]
	public void ExpOverTheThresholdRaisesTheLevelAndListsWhatOpened()
	{
		Game.StartReturning();
		ReturningPlayer.AnswerVideoOffer(false);
		// Eleven taps take exp past level 1's threshold of 10, leaving 1 over at level 2.
		Game.Tap(Enumerable.Repeat(ReturningPlayer.Row("Hand out flyers"), 11).ToArray());

		var next = Game.gc.gameStatic.levels[2];
		Assert.Equal(2, Game.player.level.Value);
		Assert.Equal(1, Game.player.exp.Value);
		Assert.Equal(next.healthMax, Game.player.healthMax.Value);
		Assert.Equal(next.joyMax, Game.player.joyMax.Value);
		Assert.Equal(next.knowledgeMax, Game.player.knowledgeMax.Value);
		var window = ReturningPlayer.Window("LevelUpWindow");
		Assert.Contains("LevelText \"2\"", window);
		Assert.Contains("Name \"Wait tables\"", window);
		Assert.Contains("Level\n      Value \"2\"", Game.Screen().Replace("\r", ""));
		Assert.Empty(Debug.errors);
	}

	[Fact]
	public void ExpAtTheThresholdKeepsTheLevelAndAJumpOverTwoKeepsTheRest()
	{
		Game.StartReturning();
		ReturningPlayer.AnswerVideoOffer(false);
		Game.player.exp.Value = 10;
		Assert.Equal(1, Game.player.level.Value);

		Game.player.health.Value = 40;
		// Exp 45 − 10 − 30 = 5 at level 3, passing two thresholds in one change.
		Game.player.exp.Value = 45;
		Game.Wait(1);

		Assert.Equal(3, Game.player.level.Value);
		Assert.Equal(5, Game.player.exp.Value);
		// Half the missing share is restored at each level: 40/100 -> 77/110 -> 102/120.
		Assert.Equal(102, Game.player.health.Value, 1);
		Assert.Equal(120, Game.player.healthMax.Value);
		Assert.Contains("LevelText \"3\"", ReturningPlayer.Window("LevelUpWindow"));

		// The catalogue's last level is as far as exp goes.
		var last = Game.gc.gameStatic.levels.Count - 1;
		Game.player.level.Value = last;
		// Exp past the last level's threshold leaves the level unchanged.
		Game.player.exp.Value = Game.gc.gameStatic.levels[last].exp + 1;
		Assert.Equal(last, Game.player.level.Value);
	}

	[Fact]
	public void BoughtItemIsDeliveredSpedUpForGoldAndWornByTheStudent()
	{
		Game.StartReturning();
		// Watching the video gives 5 gold for the speed-up.
		ReturningPlayer.AnswerVideoOffer(true);
		// Three flyers taps pay exactly the shirt's 150 rubles, leaving 0.
		Game.Tap(Enumerable.Repeat(ReturningPlayer.Row("Hand out flyers"), 3).ToArray());
		Game.Tap("TabBar/Clothes");
		var shirt = ReturningPlayer.Row("Shirt");
		Game.Tap(shirt);

		Assert.Equal(0, Game.player.money.Value);
		Assert.True(Game.player.items["cl_shirt"].bought.Value);
		var screen = Game.Screen();
		Assert.Matches("Timer \"00:(10|09)\"", screen);
		Assert.Matches("SpeedUpButton .*<button>\n.*\n *Price \"1\"", screen.Replace("\r", ""));

		Game.Tap(shirt + "/SpeedUpButton");

		// The speed-up costs 1 of the 5 gold.
		Assert.Equal(4, Game.player.hardMoney.Value);
		Assert.True(Game.player.items["cl_shirt"].delivered.Value);
		Assert.Contains("Name \"Shirt delivered!\"", ReturningPlayer.Window("WindowDelivery"));
		Assert.Equal("big_cl_shirt", ReturningPlayer.Picture("Clothes"));
		Assert.Contains("SelectedIcon [selected]", Game.Screen());
		ReturningPlayer.TapIn("WindowDelivery", "OkButton");
		Assert.Null(ReturningPlayer.Window("WindowDelivery"));
		Assert.Empty(Debug.errors);
	}

	[Fact]
	public void OwnedItemIsPickedByATapWhileAPremiumOneKeepsItsPlace()
	{
		Game.StartReturning();
		ReturningPlayer.AnswerVideoOffer(false);
		Game.gc.MoneyPlus(); // debug call: 1000 gold
		Game.Tap("TabBar/PremiumShop");
		// The gold-bought limousine is taken first, and its level-up window is dismissed.
		Game.Tap(ReturningPlayer.Row("Limousine"));
		ReturningPlayer.TapIn("LevelUpWindow");
		Game.Tap("TabBar/Shop");
		Game.Tap(ReturningPlayer.Row("Wad of rubles"));
		Assert.Equal(5500, Game.player.money.Value);

		Game.Tap("TabBar/Cars");
		Game.Tap(ReturningPlayer.Row("Bicycle"));
		Assert.True(Game.player.items["car_bike"].delivered.Value);
		// The newly delivered bike does not replace the premium car until it is tapped again.
		Assert.Equal("big_vehicles_premium", ReturningPlayer.Picture("Car"));
		Game.Tap(ReturningPlayer.Row("Bicycle"));
		Assert.Equal("big_car_bike", ReturningPlayer.Picture("Car"));

		Game.Tap("TabBar/Gadgets");
		Game.Tap("SubTabs/Sub2");
		Game.Tap(ReturningPlayer.Row("Dorm bed"));
		Assert.Equal("big_ap_dorm", ReturningPlayer.Picture("Background"));
		// Rubles after the shop: 5500, minus 1000 for the bike, minus 500 for the dorm bed.
		Assert.Equal(5500 - 1000 - 500, Game.player.money.Value);
		Assert.Empty(Debug.errors);
	}

	[Fact]
	public void RestrictionWindowSellsTheMissingRublesForGoldAndBuysTheItem()
	{
		Game.StartReturning();
		ReturningPlayer.AnswerVideoOffer(true);
		Game.Tap("TabBar/Clothes");
		Game.Tap(ReturningPlayer.Row("Shirt"));

		var window = ReturningPlayer.Window("RestrictionWindow");
		Assert.Contains("MoneyText \"150\"", window);
		Assert.Contains("ImageSoft [ruble]", window);
		Assert.DoesNotContain("LevelNode", window);
		// 150 rubles at 100 a gold cost 2 gold, plus 1 to speed up the delivery.
		Assert.Matches("FastBuyNow\\(Clone\\).*\n *Image \\[buy_now\\]\n *Name \"Buy now\"\n(.*\n)*.*Price \"3\"", window);

		Game.Tap("ShopNode/FastBuyNow(Clone)");
		Game.Wait(1);

		Assert.Null(ReturningPlayer.Window("RestrictionWindow"));
		// The 2 gold buys 200 rubles; 200 − 150 leaves 50, and 5 − 3 leaves 2 gold.
		Assert.Equal(50, Game.player.money.Value);
		Assert.Equal(2, Game.player.hardMoney.Value);
		Assert.True(Game.player.items["cl_shirt"].delivered.Value);
		Assert.Contains("Shirt delivered!", ReturningPlayer.Window("WindowDelivery"));
		Assert.Empty(Debug.errors);
	}

	[Fact]
	public void RestrictionWithoutGoldGoesToTheStoreAndClosesWhenTheNeedIsMet()
	{
		Game.StartReturning();
		ReturningPlayer.AnswerVideoOffer(false);
		Game.Tap("TabBar/Clothes");
		Game.Tap(ReturningPlayer.Row("Shirt"));
		Game.Tap("ShopNode/FastBuyNow(Clone)");
		Assert.Contains("Handful of gold", ReturningPlayer.Window("MarketWindow"));
		Assert.Equal(0, Game.player.money.Value);
		try {
			// Makes store purchases answer as paid, only inside this try.
			UnityEngine.Purchasing.Store.testAnswersPaid = true;
			Game.Tap(ReturningPlayer.Row("Handful of gold"));
			Game.Wait(0.5f);
			Assert.Equal(100, Game.player.hardMoney.Value);
			Assert.Null(ReturningPlayer.Window("MarketWindow"));
			Game.Tap("ShopNode/FastBuyNow(Clone)");
			Game.Wait(0.5f);
			Assert.True(Game.player.items["cl_shirt"].delivered.Value);
			// The same 3 gold price as before, paid from 100, leaves 97.
			Assert.Equal(97, Game.player.hardMoney.Value);
			ReturningPlayer.TapIn("WindowDelivery");

			// Gold missing: the smallest gold pack that covers it is offered; the window only closes.
			Game.Tap("TabBar/PremiumShop");
			Game.Tap(ReturningPlayer.Row("Limousine"));
			var window = ReturningPlayer.Window("RestrictionWindow");
			Assert.Contains("ImageHard [gold]", window);
			// The limousine needs 23 gold more than the 97 held; the pack covers it, bringing the
			// total to 197 without buying the car.
			Assert.Contains("MoneyText \"23\"", window);
			Assert.Contains("Name \"Handful of gold\"", window);
			Game.Tap(ReturningPlayer.Row("Handful of gold"));
			Game.Wait(0.5f);
			Assert.Null(ReturningPlayer.Window("RestrictionWindow"));
			Assert.Equal(197, Game.player.hardMoney.Value);
			Assert.False(Game.player.items["vehicles_premium"].bought.Value);
		} finally {
			UnityEngine.Purchasing.Store.testAnswersPaid = false;
		}
	}
}
