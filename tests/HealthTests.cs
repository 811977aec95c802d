using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class HealthTests : IDisposable
{
	/// <summary>
	/// testReportsFail is static, so it is reset after every test.
	/// </summary>
	public void Dispose() => Social.testReportsFail = false;

	/// <summary>
	/// The first action cell, the flyers job on the opening tab.
	/// </summary>
	const string flyers = "Cells/ActionView(Clone)";

	[Fact]
	public void SixBadTurnsEndInDeathAndANewGameStartsOver()
	{
		// At 2 health one flyers turn brings near death with 5 turns left; five more bad turns
		// kill, six in all.
		Game.StartReturning(p => p.health.Value = 2, videoOfferSeen: true);
		Game.Tap(flyers);
		var screen = Game.Screen();
		Assert.Contains("NearDeath(Clone) [window_bg]\n      Title \"" + I18n.Get("heart_broke").Value, screen);
		Assert.Contains("Turns \"5\"", screen);
		Assert.Contains("RestoreButton [item_bg] <button>", screen);
		// The near-death window is modal: it is closed by a tap beside it before each turn.
		for (var left = 4; left > 0; left--) {
			Game.Tap("PopupLayer");
			Game.Tap(flyers);
			Assert.Contains("Turns \"" + left + "\"", Game.Screen());
		}
		Game.Tap("PopupLayer");
		Game.Tap(flyers);
		screen = Game.Screen();
		Assert.Contains("DeathWindow(Clone) [window_bg]\n      Title \"" + I18n.Get("heart_broke").Value, screen);
		Assert.Contains("RebornButton [item_bg] <button>", screen);
		// Rebirth costs 30 gold.
		Assert.Contains("Price \"30\"", screen);
		Assert.Contains("DeathButton [button_red] <button>", screen);
		Assert.False(Game.gc.isPlayerAlive);

		// Giving up starts a new game after a second: level 1, 400 turns, 100 health.
		Game.Tap("DeathButton");
		Game.Wait(1);
		Assert.True(Game.gc.isPlayerAlive);
		Assert.Equal(1, Game.player.level.Value);
		Assert.Equal(400, Game.player.turns.Value);
		Assert.Equal(100, Game.player.health.Value);
		screen = Game.Screen();
		Assert.DoesNotContain("DeathWindow(Clone)", screen);
		Assert.DoesNotContain("NearDeath(Clone)", screen);
		Assert.Empty(Debug.errors);
	}

	[Fact]
	public void RestoreInTimeEndsTheDangerAndResurrectNeedsGold()
	{
		// Restoring costs exactly the 10 gold given, leaving 0.
		Game.StartReturning(p => { p.health.Value = 2; p.hardMoney.Value = 10; }, videoOfferSeen: true);
		Game.Tap(flyers);
		Game.Tap("RestoreButton");
		Assert.Equal(0, Game.player.hardMoney.Value);
		Assert.Equal(100, Game.player.health.Value);
		Assert.DoesNotContain("NearDeath(Clone)", Game.Screen());
		Game.Tap(flyers);
		Assert.Equal(0, Game.player.deathDoor.Value);

		// Joy at rock bottom (as an event can leave it) for six turns.
		Game.player.joy.Value = 1;
		Game.Tap(flyers);
		for (var i = 1; i < 6; i++) {
			Game.Tap("PopupLayer");
			Game.Tap(flyers);
		}
		var died = Game.Screen();
		Assert.Contains("DeathWindow(Clone) [window_bg]\n      Title \"" + I18n.Get("depression_die").Value, died);
		Assert.Contains("Picture [sorrow]", died);
		// With 0 gold left, rebirth at 30 opens the restriction window and the student stays dead.
		Game.Tap("RebornButton");
		var screen = Game.Screen();
		Assert.Contains("RestrictionWindow(Clone)", screen);
		Assert.Contains("MoneyText \"30\"", screen);
		Assert.False(Game.gc.isPlayerAlive);
	}

	[Fact]
	public void StudentsFaceFollowsTheStats()
	{
		Game.StartReturning(p => p.joy.Value = 22, videoOfferSeen: true);
		var screen = Game.Screen();
		// No face shows before the first turn, even at low joy.
		Assert.DoesNotContain("GoodEmotion", screen);
		Assert.DoesNotContain("BadEmotion", screen);

		Game.Tap(flyers);
		Assert.Contains("BadEmotion [bad]", Game.Screen());

		Game.Click("TabBar/Joy");
		Game.Wait(0.5f);
		Game.Tap("Cells/ActionView(Clone)");
		screen = Game.Screen();
		Assert.DoesNotContain("BadEmotion", screen);
		Assert.DoesNotContain("GoodEmotion", screen);
		// Four more walks: joy 69, every stat at 60% or more.
		for (var i = 0; i < 4; i++)
			Game.Tap("Cells/ActionView(Clone)");
		Assert.Contains("GoodEmotion [good]", Game.Screen());
	}

	[Fact]
	public void StudentAndGirlBlinkAndARisingStatPulsesItsIcon()
	{
		Game.StartReturning(p => {
			p.joy.Value = 50;
			p.items["g_classmate"].bought.Value = true;
			p.items["g_classmate"].delivered.Value = true;
			p.selectedItems[ResourceType.Girls].Value = "g_classmate";
		}, videoOfferSeen: true);
		// Ten seconds of frames: each blinks once or twice, a few frames each time.
		int studentEyes = 0, girlEyes = 0;
		// 300 frames of 1/30 s make ten seconds; at most 30 of them may show closed eyes.
		for (var i = 0; i < 300; i++) {
			Game.Wait(1 / 30f);
			var screen = Game.Screen();
			if (screen.Contains("Eyes [eyes_closed]")) studentEyes++;
			if (screen.Contains("Girl\n      Image [big_g_classmate]\n      Eyes")) girlEyes++;
		}
		Assert.InRange(studentEyes, 1, 30);
		Assert.InRange(girlEyes, 1, 30);

		// The status bar's joy icon swells for a moment when joy rises.
		var joyIcon = Game.gc.scene.statusBar.joyIcon.transform;
		Game.Click("TabBar/Joy");
		Game.Wait(0.5f);
		Game.Click("Cells/ActionView(Clone)");
		Game.Wait(0.1f);
		// Above 1.2 after 0.1 s, back to exactly 1 after another 0.5 s.
		Assert.True(joyIcon.localScale.x > 1.2f);
		Game.Wait(0.5f);
		Assert.Equal(1, joyIcon.localScale.x);
	}

	const string board = "LEADERBOARD_ID_PLACEHOLDER";

	/// <summary>Taps the settings button, then one of the window's buttons; returns what the boards printed.</summary>
	static string FromSettings(string button)
	{
		return Game.Printed(() => {
			Game.Click("StatusBar/Settings");
			Game.Wait(0.5f);
			Game.Tap("SettingsWindow(Clone)/" + button);
			Game.Wait(0.5f);
		});
	}

	[Fact]
	public void SignInFromLevel3PostsTheLevelAndUnlocksAchievements()
	{
		Social.achievements.Clear();
		Social.scores.Clear();
		// Level 2 with 30 exp reaches level 3 on one flyers turn; 49 health restores make the next
		// one the 50th.
		Game.StartReturning(p => {
			p.level.Value = 2;
			p.exp.Value = 30;
			p.persistent.restoreClicks[ResourceType.Health].Value = 49;
		}, videoOfferSeen: true);
		Game.Wait(10);
		// Nothing is posted below level 3.
		Assert.Empty(Social.scores);

		Game.Tap(flyers);
		Assert.Equal(3, Game.player.level.Value);
		Game.Wait(10);
		Assert.Equal(3, Social.scores[board]);
		Assert.Empty(Social.achievements);

		// The 50th time looking after health, once the level-up window is closed.
		Game.Tap("PopupLayer");
		Game.Click("TabBar/Health");
		Game.Wait(0.5f);
		Game.Tap("Cells/ActionView(Clone)");
		Assert.Equal(100, Social.achievements["ach_health_50"]);
		Assert.Equal(new[] { "ach_health_50" }, Social.achievements.Keys.ToArray());

		Assert.Contains("Play Games: leaderboard " + board + ", your score 3", FromSettings("LeaderboardsButton"));
		Assert.Contains("Play Games: achievements unlocked: ach_health_50", FromSettings("AchievementsButton"));
		Assert.Empty(Debug.errors);
	}

	[Fact]
	public void SignedInFromTheSettingsBeforeLevel3StillPostsTheLevel()
	{
		Social.scores.Clear();
		Game.StartReturning(p => { p.level.Value = 2; p.exp.Value = 30; }, videoOfferSeen: true);
		// Opening the leaderboards signs in while still at level 2.
		FromSettings("LeaderboardsButton");
		Game.Tap(flyers);
		Game.Wait(10);
		Assert.Equal(3, Social.scores[board]);
	}

	[Fact]
	public void AnAchievementWhoseReportFailedIsReportedOnTheNextStart()
	{
		Social.achievements.Clear();
		Social.testReportsFail = true;
		// While reports fail the unlock is not recorded; pause saves, so Start(false) resumes and
		// reports it again.
		Game.StartReturning(p => { p.level.Value = 3; p.persistent.restoreClicks[ResourceType.Health].Value = 49; }, videoOfferSeen: true);
		Game.Wait(10);
		Game.Click("TabBar/Health");
		Game.Wait(0.5f);
		Game.Tap("Cells/ActionView(Clone)");
		Assert.Empty(Social.achievements);

		Social.testReportsFail = false;
		Commands.Run("pause");
		Game.Start(false);
		Game.Wait(10);
		Assert.Equal(100, Social.achievements["ach_health_50"]);
	}
}
