/*
 * Tests the player model through the Game harness. Each test starts the game, changes the player
 * directly or through clicks and debug commands, and then checks model values, the UniRx events
 * the player publishes, and the text dump from Game.Screen. The save tests run "pause" or "quit"
 * to write a save, then call Game.Start(freshData: false) to read it back, so the order of start,
 * act, save command and restart matters. One test also writes a BinaryFormatter player.dat beside
 * the custom save to check which file is read.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UniRx;
using UnityEngine;
using Xunit;

public class ModelTests
{
	/// <summary>
	/// Tests check that this file exists after "quit", and overwrite it with plain text to force
	/// the fallback to player.dat.
	/// </summary>
	static string Save => Path.Combine(Game.dataPath, "custom.sav");

	[Fact]
	public void GoldAndRublesChangeBalancesAndFireTheirEvents()
	{
		Game.Start();
		var p = Game.player;
		var goldGains = new List<GoldGainInfo>();
		var goldSpends = new List<GoldSpendInfo>();
		var rubleGains = new List<RubleGainInfo>();
		var rubleSpends = new List<RubleSpendInfo>();
		// Each list subscribes before any call below, so index 0 holds the first gain or spend of
		// its kind.
		p.goldGain.Subscribe(goldGains.Add);
		p.goldSpent.Subscribe(goldSpends.Add);
		p.rubleGain.Subscribe(rubleGains.Add);
		p.rubleSpent.Subscribe(rubleSpends.Add);

		p.GainGold(50, GoldGain.Free, 0, "gift");
		p.SpendGold(20, GoldSpend.SpeedUp, "cl_shirt", ResourceType.Clothes);
		// From a fresh start, 50 gained minus 20 spent leaves 30 gold.
		Assert.Equal(30, p.hardMoney.Value);
		Assert.Equal((50L, GoldGain.Free, "gift"), (goldGains[0].ammount, goldGains[0].type, goldGains[0].name));
		Assert.Equal((20L, GoldSpend.SpeedUp, "cl_shirt", ResourceType.Clothes), (goldSpends[0].ammount, goldSpends[0].type, goldSpends[0].name, goldSpends[0].cat));

		// Handing out flyers pays 50 rubles as a job (the tutorial points at it after its three hints).
		for (var i = 0; i < 3; i++) {
			// Each of the three hints is clicked, with a 1.5 s wait after each click before the
			// next.
			Game.Click("Tutorial/Hint");
			Game.Wait(1.5f);
		}
		// Game.Click returns text starting with "clicked" when the click reached the cell.
		Assert.StartsWith("clicked", Game.Click("Cells/ActionView(Clone)"));
		// The flyers job is the first operation of the first money subcategory, and its name is
		// what the ruble event carries.
		var flyers = Game.gc.gameStatic.moneyCat.subcategories[0].operations[0];
		Assert.Equal((50L, RubleGain.Job, flyers.name), (rubleGains[0].amount, rubleGains[0].type, rubleGains[0].name));
		p.SpendRubles(30, ResourceType.Clothes, "cl_shirt", RubleSpend.Static);
		Assert.Equal((30L, RubleSpend.Static, "cl_shirt", ResourceType.Clothes), (rubleSpends[0].amount, rubleSpends[0].type, rubleSpends[0].name, rubleSpends[0].cat));
		// Ruble balance trace: 50 from flyers, minus 30 for the shirt, plus 100 salary, gives 120;
		// the gains alone come to 50 + 100 = 150.
		p.GainRubles(100, RubleGain.Salary, "total");
		Assert.Equal(120, p.money.Value);
		// Only rises count toward the rubles gained.
		Assert.Equal(150, p.persistent.moneyGain.Value);

		// Waits before the dump so the status bar can show the new balances.
		Game.Wait(0.2f);
		// Carriage returns are stripped so the expected "\n" and six-space indents match the dump.
		var screen = Game.Screen().Replace("\r", "");
		Assert.Contains("Rubles\n      Icon [ruble]\n      Value \"120\"", screen);
		Assert.Contains("Gold\n      Icon [gold]\n      Value \"30\"", screen);
	}

	[Fact]
	public void SpeedUpCostsAGoldPerStartedMinuteLeftAndDelivers()
	{
		Game.Start();
		var p = Game.player;
		Game.gc.IncrementLevel();
		Game.gc.IncrementLevel();
		var jacket = p.items["oldfashion"];
		var op = Game.gc.gameStatic.reqInfos["oldfashion"];
		// Before any time passes, the whole 300 s delivery is five started minutes, so the
		// speed-up costs 5 gold.
		Assert.Equal(5, jacket.currentSpeedUpProp);
		// Gives exactly the item's ruble price so that ApplyOperation can pay for it.
		p.GainRubles(op.priceSoft, RubleGain.Job, "test");
		Assert.True(Game.gc.ApplyOperation(op));
		// Subscribes only after the purchase, so the list records speed-up spends alone.
		var spends = new List<GoldSpendInfo>();
		p.goldSpent.Subscribe(spends.Add);

		// Bought 100 s ago: the 200 s left of the 300 s delivery cost 4 gold, which the player lacks.
		jacket.boughtTime = jacket.boughtTime.AddSeconds(-100);
		Game.Wait(0.3f);
		Assert.Equal(4, jacket.currentSpeedUpProp);
		// With no gold the speed-up fails, spends nothing and leaves the jacket undelivered; the
		// restriction window appears later instead.
		Assert.False(Game.gc.ApplySpeedUpOperation(op));
		Assert.False(jacket.delivered.Value);
		Assert.Empty(spends);
		Game.Wait(0.5f);
		Assert.Contains("RestrictionWindow", Game.Screen());

		p.GainGold(10, GoldGain.Free);
		// 100 + 141 = 241 s have passed, so 59 s are left: one started minute, price 1.
		jacket.boughtTime = jacket.boughtTime.AddSeconds(-141);
		Game.Wait(0.3f);
		Assert.Equal(1, jacket.currentSpeedUpProp);
		Assert.True(Game.gc.ApplySpeedUpOperation(op));
		// 10 gold minus the 1 gold speed-up leaves 9.
		Assert.Equal(9, p.hardMoney.Value);
		Assert.Equal((1L, GoldSpend.SpeedUp, op.name), (spends[0].ammount, spends[0].type, spends[0].name));
		Game.Wait(0.5f);
		Assert.True(jacket.delivered.Value);
		Assert.Equal(0, jacket.currentSpeedUpProp);
		Assert.Contains("Name \"Vintage jacket delivered!\"", Game.Screen());
	}

	[Fact]
	public void SavedPlayerIsReadBackOnNextStart()
	{
		// One flyers click spends a turn and pays 50 rubles; the 7 gold and the "pause" save
		// follow.
		Game.StartReturning(videoOfferSeen: true);
		var p = Game.player;
		Game.Click("Cells/ActionView(Clone)");
		p.GainGold(7, GoldGain.Free);
		Commands.Run("pause");

		Game.Start(freshData: false);
		var loaded = Game.player;
		Assert.NotSame(p, loaded);
		Assert.Empty(Debug.errors);
		// 400 turns minus the one spent gives 399; the click also gave 1 exp and 50 rubles, and
		// the 7 gold was added directly.
		Assert.Equal((399, 1, 50L, 7L), (loaded.turns.Value, loaded.exp.Value, loaded.money.Value, loaded.hardMoney.Value));
		Assert.Equal(p.health.Value, loaded.health.Value);
		Assert.Equal(p.joy.Value, loaded.joy.Value);
		Assert.Equal(50, loaded.persistent.moneyGain.Value);
		Assert.False(loaded.persistent.firstTime);
		int turns = 0;
		long money = 0;
		// UniRx reactive properties push their current value when subscribed to, so these
		// subscriptions check the loaded values, not only the fields.
		loaded.turns.Subscribe(v => turns = v);
		loaded.money.Subscribe(v => money = v);
		Assert.Equal((399, 50L), (turns, money));
		Assert.Contains("Rubles\n      Icon [ruble]\n      Value \"50\"", Game.Screen().Replace("\r", ""));
		loaded.GainRubles(10, RubleGain.Job, "test");
		// The loaded total keeps counting: 50 + 10 = 60.
		Assert.Equal(60, loaded.persistent.moneyGain.Value);
	}

	[Fact]
	public void LoadKeepsDeliveriesAndStartsFreshAfterAFirstRunSave()
	{
		Game.Start();
		Game.player.GainRubles(500, RubleGain.Job, "test");
		// Here firstTime is still set, and the save this writes loads back as a new game: 0 rubles
		// and 400 turns instead of the 500 rubles.
		Commands.Run("quit");
		Assert.True(File.Exists(Save));
		Game.Start(freshData: false);
		Assert.Equal((0L, 400), (Game.player.money.Value, Game.player.turns.Value));

		var p = Game.player;
		// Clears firstTime so the next save is read back with its items.
		p.persistent.firstTime = false;
		p.GainRubles(300, RubleGain.Job, "test");
		var shirtOp = Game.gc.gameStatic.reqInfos["cl_shirt"];
		Assert.True(Game.gc.ApplyOperation(shirtOp));
		Commands.Run("pause");
		Game.Start(freshData: false);
		var shirt = Game.player.items["cl_shirt"];
		Assert.True(shirt.bought.Value);
		Assert.False(shirt.delivered.Value);
		// Roughly 10 s of the shirt's delivery are left, which is one started minute.
		Assert.Equal(1, shirt.currentSpeedUpProp);
		// The item is not delivered yet, so no delivery window shows.
		Assert.DoesNotContain("WindowDelivery", Game.Screen());
		// Delivered on the clock: the window shows it and the student wears it.
		Game.player.gameTime.Value = shirt.boughtTime.AddSeconds(11);
		Assert.True(shirt.delivered.Value);
		Game.Wait(0.5f);
		Assert.Contains("Name \"Shirt delivered!\"", Game.Screen());
		Assert.Contains("Image [big_cl_shirt]", Game.Screen());
		Assert.Empty(Debug.errors);
	}

	[Fact]
	public void DeliveryEndedWhileClosedIsShownOnNextStart()
	{
		Game.Start();
		var p = Game.player;
		p.persistent.firstTime = false;
		p.GainRubles(150, RubleGain.Job, "test");
		Assert.True(Game.gc.ApplyOperation(Game.gc.gameStatic.reqInfos["cl_shirt"]));
		// Moving boughtTime back 60 s makes the delivery end while the game is closed.
		p.items["cl_shirt"].boughtTime = p.items["cl_shirt"].boughtTime.AddSeconds(-60); // closed for a minute
		Commands.Run("pause");
		Game.Start(freshData: false);
		Assert.True(Game.player.items["cl_shirt"].delivered.Value);
		Assert.Empty(Debug.errors);
		var screen = Game.Screen().Replace("\r", "");
		// The delivery window opens directly under Windows, next to the PopupLayer.
		Assert.Contains("Windows\n    PopupLayer <button>\n    WindowDelivery(Clone)", screen);
		Assert.Contains("Image [big_cl_shirt]", screen);
	}

	[Fact]
	public void LegacyPlayerDatIsReadWhenNoCustomSaveIsThere()
	{
		Game.Start();
		var legacy = Game.player;
		// Builds the legacy file from a live player: not first-time, level 4, 1234 rubles.
		legacy.persistent.firstTime = false;
		legacy.level.Value = 4;
		legacy.money.Value = 1234;
		// Saved before VK: no VK data. The video offer was just closed.
		legacy.vkData = null;
		legacy.lastAdsVideoWindowUse.Value = System.DateTime.Now;
		// The start below, with freshData false, is expected to read this file.
		using (var file = File.Create(Path.Combine(Game.dataPath, "player.dat")))
			new BinaryFormatter().Serialize(file, legacy);

		Game.Start(freshData: false);
		Assert.Equal((4, 1234L), (Game.player.level.Value, Game.player.money.Value));
		Game.Tap("TabBar/Shop");
		// With vkData null, the shop tab offers the VK login.
		Assert.Contains("Name \"" + I18n.Get("vk_login").Value + "\"", Game.Screen());
		Assert.Empty(Debug.errors);

		// A "custom" save wins over player.dat; an unreadable one falls back to it.
		Game.player.money.Value = 1000;
		// "pause" writes the custom save holding 1000 rubles, which the next start reads instead
		// of player.dat.
		Commands.Run("pause");
		Game.Start(freshData: false);
		Assert.Equal(1000, Game.player.money.Value);
		// An unreadable custom save logs a "load error" and the game falls back to player.dat's
		// 1234.
		File.WriteAllText(Save, "not a save");
		Game.Start(freshData: false);
		Assert.Equal(1234, Game.player.money.Value);
		Assert.Contains(Debug.errors, e => e.StartsWith("load error"));
	}

	[Fact]
	public void TextsComeInRussianOrEnglish()
	{
		// Keeps the caller's LC_ALL so the finally block can restore it for later tests.
		var language = System.Environment.GetEnvironmentVariable("LC_ALL");
		try {
			// A Russian locale sets I18n.useEn to false and shows Russian texts.
			System.Environment.SetEnvironmentVariable("LC_ALL", "ru_RU.UTF-8");
			Game.Start();
			Assert.False(I18n.useEn);
			var screen = Game.Screen();
			Assert.Contains("Раздавать листовки", screen);
			Assert.Contains("Привет! Я студент", screen);
			Assert.Equal(("Рубашка", "Чистая и выглаженная."), (Game.gc.gameStatic.reqInfos["cl_shirt"].Name, Game.gc.gameStatic.reqInfos["cl_shirt"].Description));
			// A key the catalogue lacks shows itself.
			Assert.Equal("no_such_key", I18n.Get("no_such_key").Value);

			System.Environment.SetEnvironmentVariable("LC_ALL", "en_US.UTF-8");
			Game.Start();
			Assert.True(I18n.useEn);
			screen = Game.Screen();
			Assert.Contains("Hand out flyers", screen);
			Assert.Contains("Hi! I'm a student", screen);
		} finally {
			// Restores the saved value; if it was null, SetEnvironmentVariable removes the
			// variable.
			System.Environment.SetEnvironmentVariable("LC_ALL", language);
		}
	}

	[Fact]
	public void DebugCallsChangeThePlayerAsNamed()
	{
		Game.Start();
		var gc = Game.gc;
		// The scene's debug buttons, called from outside the screen.
		void Call(string method) => Assert.StartsWith("called GameController", Commands.Run("call GameController " + method));
		Call("MoneyPlus");
		Assert.Equal(1000, Game.player.hardMoney.Value);
		Game.Wait(1);
		// The status bar groups thousands with a space, so 1000 shows as "1 000".
		Assert.Contains("Gold\n      Icon [gold]\n      Value \"1 000\"", Game.Screen());
		Call("ReplenishTurns");
		Assert.Equal(GameController.playerTurnsMax, Game.player.turns.Value);
		Call("IncrementLevel");
		// Levels are indexed by level number, and healthMax follows the level's entry both up and
		// down.
		Assert.Equal((2, gc.gameStatic.levels[2].healthMax), (Game.player.level.Value, Game.player.healthMax.Value));
		Call("DecrementLevel");
		Assert.Equal((1, gc.gameStatic.levels[1].healthMax), (Game.player.level.Value, Game.player.healthMax.Value));
		Game.player.health.Value = 10;
		Call("RestoreCharacter");
		Assert.Equal(Game.player.healthMax.Value, Game.player.health.Value);
		Assert.Equal(Game.player.joyMax.Value, Game.player.joy.Value);

		var old = Game.player;
		var persistent = old.persistent;
		// Restart makes a new player but carries over the same persistent object, with stats back
		// to level 1, 400 turns and no money.
		Call("Restart");
		Assert.NotSame(old, Game.player);
		Assert.Same(persistent, Game.player.persistent);
		Assert.Equal((1, 400, 0L, 0L), (Game.player.level.Value, Game.player.turns.Value, Game.player.money.Value, Game.player.hardMoney.Value));

		Game.player.persistent.moneyGain.Value = 500;
		// FullReload also replaces the persistent data, so moneyGain drops to 0 and firstTime is
		// set again.
		Call("FullReload");
		Assert.NotSame(persistent, Game.player.persistent);
		Assert.Equal(0, Game.player.persistent.moneyGain.Value);
		Assert.True(Game.player.persistent.firstTime);
		Game.Wait(0.5f);
		Assert.Empty(Debug.errors);
	}
}
