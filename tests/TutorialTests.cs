using System.Linq;
using LocalyticsUnity;
using UnityEngine;
using Xunit;

public class TutorialTests
{
	const string Hint = "Tutorial/Hint";
	const string Flyers = "Cells/ActionView(Clone)";

	static void AssertHint(string key)
	{
		Assert.Contains("Text \"" + I18n.Get(key).Value + "\"", Game.Screen());
	}

	[Fact]
	public void FirstRunTutorialGuidesThroughItsStepsToTheEnd()
	{
		var tagged = Localytics.taggedEvents.Count;
		Game.Start();
		AssertHint("tutor1");
		// The overlay takes a tap anywhere but on the hint.
		var before = Game.Screen();
		Assert.EndsWith("was taken by Canvas/Tutorial", Game.Click(Flyers + "#2"));
		Game.Wait(1);
		Assert.Equal(before, Game.Screen());
		Game.Tap(Hint, Hint, Hint, Flyers, Flyers);
		AssertHint("tutor4");
		Game.Tap(Hint, Flyers, Flyers, Flyers, Flyers);
		AssertHint("tutor5");
		Game.Tap(Hint, "TabBar/Health", Flyers, Flyers);
		AssertHint("tutor6");
		Game.Tap(Hint, "TabBar/Joy", Flyers, Flyers, Flyers);
		AssertHint("tutor7");
		Assert.Equal(2, Game.player.level.Value);
		Game.Tap(Hint, "LevelUpWindow(Clone)/AvailableList/Content/ShortActionView(Clone)", "Cells/ActionView(Clone)#2");
		AssertHint("tutor8");
		Game.Tap(Hint, "RestrictionWindow(Clone)/AvailableList/Content/ShortActionView(Clone)", "Cells/ItemView(Clone)");
		AssertHint("tutor9");
		// The shirt is delivered on the clock (10 s); the step ends when the delivery window opens.
		var until = System.DateTime.Now.AddSeconds(15);
		while (!Game.Screen().Contains("WindowDelivery(Clone)") && System.DateTime.Now < until) {
			System.Threading.Thread.Sleep(100);
			Game.Wait(0.1f);
		}
		Game.Wait(1);
		Game.Tap("PopupLayer");
		AssertHint("tutor10");
		Game.Tap(Hint, "TabBar/Money", "Cells/ActionView(Clone)#2");
		AssertHint("tutor11");
		Game.Tap(Hint, "TabBar/Girls", "Cells/ItemView(Clone)");
		AssertHint("tutor12");
		Game.Tap(Hint, "ShopNode/FastBuyNow(Clone)");
		AssertHint("tutor13");
		Game.Tap(Hint, "TabBar/Cars");
		AssertHint("tutor14");
		Game.Tap(Hint, "TabBar/Money");

		var screen = Game.Screen();
		Assert.DoesNotContain("Tutorial", screen);
		Assert.False(Game.player.persistent.firstTime);
		Assert.Equal(1, Game.player.persistent.tutorialStep.Value);
		Assert.True(Game.gc.ownedItem("cl_shirt").Value);
		Assert.True(Game.gc.ownedItem("g_classmate").Value);
		// 40 gold from the tutorial, 27 spent on the rubles the classmate was missing.
		Assert.Equal(13, Game.player.hardMoney.Value);
		// Every step but the two opening hints is reported.
		Assert.Equal(14, Localytics.taggedEvents.Skip(tagged).Count(e => e == "Tutorial"));
		Assert.Empty(Debug.errors);
	}

	[Fact]
	public void AForcedFinishWhileAStepWaitsForTapsEndsTheTutorial()
	{
		Game.Start();
		Game.Tap(Hint, Hint, Hint, Flyers);
		Game.gc.scene.tutorial.ForceFinish();
		Game.Wait(2);
		Assert.DoesNotContain("Tutorial", Game.Screen());
		Assert.False(Game.gc.scene.tutorial.IsTutorialActive);
	}

	[Fact]
	public void Level3AndRolikiTutorialsFollowTheirConditions()
	{
		Game.StartReturning(p => { p.persistent.tutorialStep.Value = 1; p.level.Value = 2; p.money.Value = 1000; });
		Game.Tap("MovieWindow(Clone)/CloseButton");
		Assert.DoesNotContain("Tutorial", Game.Screen());

		// Level 3 without the promoter job: the hint waits for the level-up window to close.
		Game.gc.IncrementLevel();
		Game.Wait(1.5f);
		Assert.DoesNotContain("Tutorial", Game.Screen());
		Game.Tap("PopupLayer");
		AssertHint("tutor15");
		Game.Tap(Hint);
		AssertHint("tutor16");
		Game.Tap(Hint, "TabBar/Business", "Cells/ItemView(Clone)");
		AssertHint("tutor17");
		Game.Tap(Hint);
		Assert.Equal(2, Game.player.persistent.tutorialStep.Value);
		Assert.True(Game.gc.ownedItem("work_01").Value);

		// Buying the vintage jacket starts the shop part: free gold, then back to clothes to speed the jacket up.
		Game.Tap("TabBar/Clothes", "Cells/ItemView(Clone)#2");
		AssertHint("tutor18");
		Game.Tap(Hint, "TabBar/Shop");
		AssertHint("tutor19");
		Game.Tap(Hint, "Items/MarketBuyHardWithReal(Clone)");
		Assert.Equal(150, Game.player.hardMoney.Value);
		Assert.Equal(3, Game.player.persistent.tutorialStep.Value);
		Assert.Contains("Clothes <on", Game.Screen());
		AssertHint("tutor20");
		Game.Tap(Hint, "ItemView(Clone)#2/SpeedUpButton");
		Assert.True(Game.gc.ownedItem("oldfashion").Value);
		Assert.Equal(145, Game.player.hardMoney.Value);
		Assert.Equal(4, Game.player.persistent.tutorialStep.Value);
		Assert.False(Game.gc.scene.tutorial.IsTutorialActive);
	}

	[Fact]
	public void Level3TutorialIsSkippedWhenThePromoterJobIsOwned()
	{
		Game.StartReturning(p => {
			p.persistent.tutorialStep.Value = 1;
			p.level.Value = 3;
			Game.gc.boughtItem("work_01").Value = true;
			Game.gc.ownedItem("work_01").Value = true;
		});
		Game.Tap("MovieWindow(Clone)/CloseButton");
		Game.Wait(3);
		Assert.False(Game.gc.scene.tutorial.IsTutorialActive);
		Assert.DoesNotContain("Tutorial", Game.Screen());
		Assert.Equal(1, Game.player.persistent.tutorialStep.Value);
	}

	[Fact]
	public void RateUsPromptFromLevel10UpToFourTimes()
	{
		// A paying player: no tired-of-ads window queues before the prompt.
		Game.StartReturning(p => { p.level.Value = 9; p.stockFirstRun.Value = false; p.persistent.goodCustomer.Value = true; });
		Game.Tap("MovieWindow(Clone)/CloseButton");
		Game.Wait(3);
		Assert.DoesNotContain("WindowRateUs", Game.Screen());

		// Level 10, next start: the prompt after 2 s; closing it keeps it coming back.
		Game.gc.IncrementLevel();
		Commands.Run("pause");
		Game.Start(false);
		Game.Tap("Windows/WindowRateUs(Clone)/CloseButton");
		Assert.DoesNotContain("WindowRateUs", Game.Screen());
		Assert.Equal(1, Game.player.rateUsNotifyCount.Value);

		// Next start: 10 minutes in; rating opens the store and ends the prompts.
		Commands.Run("pause");
		Game.Start(false);
		Game.Wait(590);
		Assert.DoesNotContain("WindowRateUs", Game.Screen());
		Game.Wait(15);
		string clicked = null;
		var printed = Game.Printed(() => clicked = Game.Click("Windows/WindowRateUs(Clone)/RateUsButton"));
		Assert.StartsWith("clicked", clicked);
		Game.Wait(1.5f);
		Assert.Contains("OpenURL: market://details?id=", printed);
		Assert.DoesNotContain("WindowRateUs", Game.Screen());
		Assert.Equal(4, Game.player.rateUsNotifyCount.Value);

		Commands.Run("pause");
		Game.Start(false);
		Game.Wait(660);
		Assert.DoesNotContain("WindowRateUs", Game.Screen());
	}

	[Fact]
	public void OfferQuestionShowsCatalogueTextsAndCloses()
	{
		Game.StartReturning(p => { });
		Game.Tap("MovieWindow(Clone)/CloseButton");
		// Nothing in the game opens it (the offer SDK's part); it is opened as that SDK would.
		Assert.StartsWith("called", Commands.Run("call DssdkWindow SetActive true"));
		var screen = Game.Screen();
		foreach (var key in new[] { "dssdkQuastion", "dssdkYes", "dssdkLater" }) {
			Assert.NotEqual(key, I18n.Get(key).Value);
			Assert.Contains("\"" + I18n.Get(key).Value + "\"", screen);
		}
		Game.Tap("DssdkWindow/Later");
		Assert.DoesNotContain("DssdkWindow", Game.Screen());

		Commands.Run("call DssdkWindow SetActive true");
		Game.Tap("TabBar/Health");
		Assert.DoesNotContain("DssdkWindow", Game.Screen());
	}
}
