/*
 * Drives the shop and offer screens through taps on a returning player and checks their gold,
 * ruble and offer state. Store purchases go through the store's test switch,
 * `Store.testAnswersPaid`: declined by default, paid while set. Each test that sets the switch
 * puts it back in a `finally`, so a failed assert does not leave later tests with a paying store.
 * Error messages from the in-app controller are collected by `StoreErrors`, and random events are
 * made repeatable by seeding Unity's generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests
{
	/// <summary>
	/// Subscribes to the in-app controller's error stream and returns the list it fills. It needs a
	/// started game and must be called before the taps whose errors are checked, since only later
	/// errors are added.
	/// </summary>
	static List<string> StoreErrors()
	{
		var errors = new List<string>();
		Game.gc.inappController.error.Subscribe(e => errors.Add(e));
		return errors;
	}

	[Fact]
	public void ShopTabListsTheMarketAndBuysGoldOnlyWhenTheStorePays()
	{
		Game.StartReturning();
		ReturningPlayer.AnswerVideoOffer(false);
		// The gold "+" on the status bar opens the shop.
		Game.Tap("StatusBar/Gold/Plus");
		var screen = Game.Screen();
		Assert.Contains("Shop <on", screen);
		foreach (var text in new[] { "Gold", "Rubles", "Help", "Handful of gold", "Treasury", "Watch a video", "Free gold", "Some rubles", "Restore stats", "Come back to life" })
			Assert.Contains("\"" + text + "\"", screen);
		Assert.Contains("Price \"75 RUB\"", screen);
		var errors = StoreErrors();

		// With the switch off, the store declines: no gold, and the decline is reported as an
		// error.
		Game.Tap(ReturningPlayer.Row("Handful of gold"));
		Assert.Equal(0, Game.player.hardMoney.Value);
		Assert.Contains("purchase failed: gold1 PaymentDeclined", errors);
		try {
			Store.testAnswersPaid = true;
			Game.Tap(ReturningPlayer.Row("Handful of gold"));
			Assert.Equal(100, Game.player.hardMoney.Value);
			Assert.Contains("Value \"100\"", Game.Screen());

			// The same verified purchase applied a second time grants nothing.
			var gold1 = Game.gc.gameStatic.market[0].marketitems.First(i => i.id == "gold1");
			// The same item applied a second time is refused and reported as unverified, so the
			// balance stays at 100.
			Assert.False(Game.gc.GetComponent<MarketController>().ApplyMarketItem(gold1));
			Assert.Equal(100, Game.player.hardMoney.Value);
			Assert.Contains(errors, e => e.StartsWith("item apply not verified"));
		} finally {
			Store.testAnswersPaid = false;
		}
	}

	[Fact]
	public void GoldBuysRublesAtTheLevelRateAndRestoresOrResurrects()
	{
		Game.StartReturning();
		ReturningPlayer.AnswerVideoOffer(false);
		// The rubles row costs 10 gold. At level 1 it gives 1000 rubles (100 a gold).
		Game.gc.MoneyPlus(); // debug call: 1000 gold
		Game.Tap("TabBar/Shop");
		Game.Tap(ReturningPlayer.Row("Some rubles"));
		Assert.Equal(1000, Game.player.money.Value);

		Game.gc.IncrementLevel(); // debug calls: level 3, 120 rubles a gold
		Game.gc.IncrementLevel();
		// Each of the two level-ups opens its own window, so both are closed.
		ReturningPlayer.TapIn("LevelUpWindow");
		ReturningPlayer.TapIn("LevelUpWindow");
		// At level 3 the same 10 gold brings 1200 rubles, so the total is 1000 + 1200 = 2200.
		Assert.Contains("Income \"1 200\"", Game.Screen());
		Game.Tap(ReturningPlayer.Row("Some rubles"));
		Assert.Equal(2200, Game.player.money.Value);

		Game.Tap("TabBar/Money");
		// A job lowers health first, so the restore has something to restore.
		Game.Tap(ReturningPlayer.Row("Hand out flyers"));
		Assert.True(Game.player.health.Value < Game.player.healthMax.Value);
		Game.Tap("TabBar/Shop");
		Game.Tap(ReturningPlayer.Row("Restore stats"));
		Assert.Equal(Game.player.healthMax.Value, Game.player.health.Value);
		Assert.Equal(Game.player.joyMax.Value, Game.player.joy.Value);

		Game.player.deathDoor.Value = 2; // two turns spent near death, as SetupDeathConditions counts them
		ReturningPlayer.TapIn("NearDeath");
		Game.Tap(ReturningPlayer.Row("Come back to life"));
		Assert.Equal(0, Game.player.deathDoor.Value);
		// Three 10-gold purchases (two ruble packs and the restore) and 30 for coming back to
		// life, taken from the 1000 debug gold.
		Assert.Equal(1000 - 10 - 10 - 10 - 30, Game.player.hardMoney.Value);
	}

	[Fact]
	public void FreeGoldOnceVideoForFiveGoldLockedFiveMinutesAndTheOfferWall()
	{
		Game.StartReturning();
		ReturningPlayer.AnswerVideoOffer(false);
		// The roliki tutorial offers the free gold once the jacket is bought; set as it sets it.
		Game.gc.GetComponent<MarketController>().freeGoldPurchase.Value = true;
		Game.Tap("TabBar/Shop");
		var free = ReturningPlayer.Row("Pick up gold");
		Assert.Contains("Price \"Free\"", Game.Screen());
		Game.Tap(free);
		// The free row gives 150 gold once, switches to the clothes tab, and is gone when the shop
		// is reopened.
		Assert.Equal(150, Game.player.hardMoney.Value);
		Assert.Contains("Clothes <on", Game.Screen());
		Game.Tap("TabBar/Shop");
		Assert.DoesNotContain("Pick up gold", Game.Screen());

		var video = ReturningPlayer.Row("Watch a video");
		Game.Tap(video);
		Game.Wait(1);
		Assert.Contains("RewardText \"5\"", ReturningPlayer.Window("WindowReward"));
		ReturningPlayer.TapIn("WindowReward");
		Assert.Equal(155, Game.player.hardMoney.Value);
		// Either value is accepted because a second may tick before the screen is read. While the
		// timer runs, the row refuses taps.
		Assert.Matches("Timer \"0(5:00|4:59)\"", Game.Screen());
		Assert.EndsWith("is disabled", Game.Click(video));

		// The offer wall: no offer done, no gold.
		Game.Tap(ReturningPlayer.Row("Free gold"));
		Assert.Equal(155, Game.player.hardMoney.Value);
	}

	[Fact]
	public void DiscountOfferStartsAtLevel10AfterTheTutorialAndIsBoughtInTheStore()
	{
		Game.StartReturning(level: 10);
		ReturningPlayer.AnswerVideoOffer(false);
		Game.Wait(0.5f);
		// After half a second the three-hour offer shows just under 3:00:00. Carriage returns are
		// stripped so the regex's newline matches on any platform.
		Assert.Matches("Offer \\[offer\\] <button>\n *Time \"02:59:5\\d\"", Game.Screen().Replace("\r", ""));
		var window = ReturningPlayer.Window("MmmWindow");
		Assert.Contains("DiscountText \"-47%\"", window);
		Assert.Contains("GoldCount \"1350.00\"", window);
		Assert.Contains("NewPrice \"179.00 RUB\"", window);
		Assert.Contains("OldPrice \"380.85 RUB\"", window);
		var errors = StoreErrors();

		ReturningPlayer.TapIn("MmmWindow", "BuyButton");
		// A declined payment leaves the offer active and grants no gold.
		Assert.Contains("purchase failed: stock1 PaymentDeclined", errors);
		Assert.Equal(0, Game.player.hardMoney.Value);
		Assert.True(Game.player.stockActive.Value);
		// At level 10 the rate-us prompt has opened too and is closed before the offer is reopened
		// from the student.
		ReturningPlayer.TapIn("WindowRateUs", "CloseButton");
		try {
			Store.testAnswersPaid = true;
			Game.Tap("Student/Offer");
			ReturningPlayer.TapIn("MmmWindow", "BuyButton");
		} finally {
			Store.testAnswersPaid = false;
		}
		Assert.Equal(1350, Game.player.hardMoney.Value);
		Assert.False(Game.player.stockActive.Value);
		Assert.DoesNotContain("Offer [offer]", Game.Screen());
		Assert.Null(ReturningPlayer.Window("MmmWindow"));
	}

	[Fact]
	public void ExpiredOfferMovesToTheNextOneThatALongDeliveryStarts()
	{
		Game.StartReturning(level: 10);
		ReturningPlayer.AnswerVideoOffer(false);
		ReturningPlayer.TapIn("MmmWindow", "CloseButton");
		ReturningPlayer.TapIn("WindowRateUs", "CloseButton");

		// A timer set in the past ends the current offer on the next frame and moves the index to
		// the next offer, without showing it.
		Game.player.stockTimer.Value = DateTime.Now.AddSeconds(-1); // the three hours are over
		Game.Wait(0.5f);
		Assert.False(Game.player.stockActive.Value);
		Assert.Equal(1, Game.player.stockCurrent.Value);
		Assert.DoesNotContain("Offer [offer]", Game.Screen());

		Game.player.stockTimer.Value = DateTime.Now.AddSeconds(-1); // and the day after
		Game.gc.MoneyPlus(); // debug call: 1000 gold, 6000 rubles for 10 at level 10
		Game.Tap("TabBar/Shop");
		Game.Tap(ReturningPlayer.Row("Some rubles"));
		Game.Tap("TabBar/Clothes");
		Game.Tap("SubTabs/Sub2");
		// After the second expiry, buying this suit with the rubles just bought starts the next
		// offer, with its own gold and price.
		Game.Tap(ReturningPlayer.Row("Suit"));
		Game.Wait(1);

		Assert.True(Game.player.stockActive.Value);
		Assert.Contains("Offer [offer]", Game.Screen());
		var window = ReturningPlayer.Window("MmmWindow");
		Assert.Contains("GoldCount \"750.00\"", window);
		Assert.Contains("NewPrice \"99.00 RUB\"", window);
	}

	[Fact]
	public void SpentTurnsBringAnAvailableEventShownInTheEventWindow()
	{
		Game.StartReturning(level: 3);
		ReturningPlayer.AnswerVideoOffer(false);
		// A fixed seed makes the event draw repeatable. The loop sleeps until an event occurs, up
		// to 200 turns.
		UnityEngine.Random.InitState(9);
		Operation occured = null;
		var applied = new List<Operation>();
		Game.player.opApplyied.Subscribe(applied.Add);
		Game.player.eventOccured.Subscribe(e => occured = e);
		Game.Tap("TabBar/Health");
		var sleep = ReturningPlayer.Row("Sleep");
		for (var i = 0; i < 200 && occured == null; i++) Game.Tap(sleep);

		Assert.NotNull(occured);
		Assert.Contains(occured, applied);
		Assert.True(occured.levelReq <= Game.player.level.Value);
		Assert.All(occured.itemReq, id => Assert.True(Game.gc.ownedItem(id).Value));
		// The event counts as an applied operation, meets its level and item needs, and sets a
		// four-turn cooldown.
		Assert.Equal(4, Game.player.eventCooldown);
		var window = ReturningPlayer.Window("EventWindow");
		Assert.Contains("Name \"" + occured.Name + "\"", window);
		Assert.Contains("Text \"" + occured.Description + "\"", window);
	}

	[Fact]
	public void EventsComeAtLeastFourTurnsApart()
	{
		Game.StartReturning(level: 3);
		ReturningPlayer.AnswerVideoOffer(false);
		UnityEngine.Random.InitState(4);
		var turns = new List<int>();
		Game.player.eventOccured.Subscribe(_ => turns.Add(Game.player.turns.Value));
		Game.Tap("TabBar/Health");
		var sleep = ReturningPlayer.Row("Sleep");
		for (var i = 0; i < 200; i++) {
			// The event and level-up windows are closed by a tap beside them.
			if (Game.Screen().Contains("(Clone) [window_bg]")) Game.Tap("PopupLayer");
			Game.Tap(sleep);
		}

		Assert.True(turns.Count >= 3, "events: " + turns.Count);
		// Turns fall as they are spent, so each earlier count minus the next one is the gap
		// between events, which must be at least 4.
		for (var i = 1; i < turns.Count; i++) Assert.True(turns[i - 1] - turns[i] >= 4, string.Join(",", turns));
	}
}
