using System;
using System.Threading;
using UnityEngine;
using Xunit;

public class TimerTests
{
	/// <summary>The time server answers over the loopback in real time: frames run until its answer is used.</summary>
	static void WaitFor(Func<bool> done)
	{
		for (var i = 0; i < 100 && !done(); i++) {
			Thread.Sleep(20);
			Game.Wait(0.1f);
		}
	}

	/// <summary>Both clocks, the phone's and the time server's, as if that much time had passed.</summary>
	static void Elapse(double seconds)
	{
		Game.player.lastTurnTick -= TimeSpan.FromSeconds(seconds);
		Game.player.lastTurnTickServer -= (int)seconds;
	}

	static bool TickDone() => (DateTime.Now - Game.player.lastTurnTick).TotalSeconds < GameController.instance.turnRestoreInterval;

	[Fact]
	public void SpentTurnComesBackAfter30SecondsCheckedWithTheTimeServer()
	{
		Engine.wwwHosts["garraren.com"] = TimeServer.Start();
		try {
			Game.StartReturning(p => p.turns.Value = 150, videoOfferSeen: true);
			Game.Click("Cells/ActionView(Clone)");
			Assert.Equal(149, Game.player.turns.Value);

			Game.player.lastTurnTick -= TimeSpan.FromSeconds(30);
			WaitFor(() => Game.player.turns.Value != 149);
			Assert.Equal(150, Game.player.turns.Value);
			// The time server was asked: its clock now anchors the count.
			Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - Game.player.lastTurnTickServer, 0, 40);
			// The next interval brings one turn, not the first one again.
			Elapse(30);
			WaitFor(() => Game.player.turns.Value != 150);
			Assert.Equal(151, Game.player.turns.Value);
			// Two intervals one turn short of the cap fill it.
			Game.player.turns.Value = GameController.playerTurnsMax - 1;
			Elapse(60);
			WaitFor(TickDone);
			Assert.Equal(GameController.playerTurnsMax, Game.player.turns.Value);
			Assert.Empty(Debug.errors);
		} finally {
			Engine.wwwHosts.Remove("garraren.com");
		}
	}

	[Fact]
	public void StatsRiseOverTimeOnTheStatusBar()
	{
		Game.StartReturning(p => { p.health.Value = 20; p.joy.Value = 50; }, videoOfferSeen: true);
		Assert.Contains("Health\n      Icon [health]\n      Bar\n        Fill fill 0.20", Game.Screen());

		// 12 minutes away: a full bar fills in 2 hours, so a tenth of it comes back.
		Game.player.lastStatTick -= TimeSpan.FromMinutes(12);
		Game.Wait(2.5f);
		Assert.Equal(30, Game.player.health.Value, 0);
		Assert.Equal(60, Game.player.joy.Value, 0);
		var screen = Game.Screen();
		Assert.Contains("Health\n      Icon [health]\n      Bar\n        Fill fill 0.30", screen);
		Assert.Contains("Joy\n      Icon [joy]\n      Bar\n        Fill fill 0.60", screen);
	}

	[Fact]
	public void StatsRestoreOnlyToThreeQuartersAndNotWhileDead()
	{
		Game.StartReturning(p => { p.health.Value = 70; p.joy.Value = 0; p.knowledge.Value = 90; }, videoOfferSeen: true);
		Game.player.lastStatTick -= TimeSpan.FromHours(1);
		Game.Wait(2.5f);
		Assert.Equal(75, Game.player.health.Value, 2);
		Assert.Equal(0, Game.player.joy.Value);
		Assert.Equal(90, Game.player.knowledge.Value);

		// Dead (joy at 0 for the whole death door): the time away is used up without restoring.
		Game.player.health.Value = 20;
		Game.player.deathDoor.Value = Game.gc.deathDoorLimit;
		Game.player.lastStatTick -= TimeSpan.FromHours(1);
		Game.Wait(2.5f);
		Assert.Equal(20, Game.player.health.Value);
		Game.player.deathDoor.Value = 0;
		Game.Wait(2.5f);
		Assert.Equal(20, Game.player.health.Value, 0);
	}

	[Fact]
	public void JobAndBusinessPaySalaryEveryTurn()
	{
		// A recent event: none comes with the turn and changes the rubles.
		Game.StartReturning(p => { p.level.Value = 6; p.money.Value = 5000; p.eventCooldown = 10; }, videoOfferSeen: true);
		Assert.DoesNotContain("Salary\n      Value", Game.Screen());

		Game.Click("TabBar/Business");
		Game.Wait(0.5f);
		Game.Click("Cells/ItemView(Clone)");
		Game.Wait(0.5f);
		Assert.Contains("Salary\n      Value \"20\"", Game.Screen());
		Game.Click("SubTabs/Sub2");
		Game.Wait(0.5f);
		Game.Click("Cells/ItemView(Clone)");
		Game.Wait(0.5f);
		// Buying is no turn: nothing paid yet.
		Assert.Equal(0, Game.player.money.Value);
		Assert.Contains("Salary\n      Value \"120\"", Game.Screen());

		Game.Click("TabBar/Money");
		Game.Wait(0.5f);
		Game.Click("Cells/ActionView(Clone)");
		Game.Wait(0.5f);
		Assert.Equal(50 + 120, Game.player.money.Value);
		Assert.Contains("Rubles\n      Icon [ruble]\n      Value \"170\"", Game.Screen());
	}

	[Fact]
	public void SalaryGetsTheGoldenPhoneBonusAndOnlyForSpentTurns()
	{
		Game.StartReturning(p => {
			p.level.Value = 3;
			p.turns.Value = 150;
			p.eventCooldown = 10;
			p.items["gadgets_premium"].bought.Value = true;
			p.items["gadgets_premium"].delivered.Value = true;
		}, videoOfferSeen: true);
		Game.Click("TabBar/Business");
		Game.Wait(0.5f);
		Game.Click("Cells/ItemView(Clone)");
		Game.Click("TabBar/Money");
		Game.Wait(0.5f);
		Game.Click("Cells/ActionView(Clone)");
		Game.Wait(0.5f);
		Assert.Equal(50 + 21, Game.player.money.Value);

		// Turns coming back are not spent turns.
		Game.player.lastTurnTick -= TimeSpan.FromSeconds(60);
		Game.Wait(1);
		Assert.Equal(151, Game.player.turns.Value);
		Assert.Equal(50 + 21, Game.player.money.Value);
	}
}
