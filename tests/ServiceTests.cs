using System.Collections.Generic;
using System.Linq;
using LocalyticsUnity;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ServiceTests : System.IDisposable
{
	/// <summary>The names of the events tagged while act runs.</summary>
	static List<string> Tagged(System.Action act)
	{
		var count = Localytics.taggedEvents.Count;
		act();
		return Localytics.taggedEvents.Skip(count).ToList();
	}

	static float BannerHeight => GameObject.Find("BottomAds").GetComponent<DynamicHeightNode>().height;

	public void Dispose()
	{
		Store.testAnswersPaid = false;
		GoogleMobileAds.Api.InterstitialAd.testFailsToLoad = false;
		GoogleMobileAds.Api.BannerView.testRefreshFrames = 0;
		VkTokenActivity.testAnswers.Clear();
		Engine.wwwHosts.Remove("garraren.com");
		Engine.wwwHosts.Remove(PhotoServer.host);
	}

	[Fact]
	public void AdsForANonPayingPlayerLeadToTheShop()
	{
		// The banner refreshes every 10 s.
		GoogleMobileAds.Api.BannerView.testRefreshFrames = 300;
		var ads = Tagged(() => {
			Game.StartReturning(p => { });
			// A video is ready: the movie offer window is up, and a tap on the list beneath does nothing.
			var (money, turns) = (Game.player.money.Value, Game.player.turns.Value);
			Assert.Contains("was taken by Canvas/Windows/", Game.Click("Cells/ActionView(Clone)"));
			Game.Wait(1);
			Assert.Equal((money, turns), (Game.player.money.Value, Game.player.turns.Value));
			Game.Tap("MovieWindow(Clone)/WatchButton");
			Assert.Contains("RewardText \"5\"", Game.Screen());
			Game.Tap("PopupLayer");
			// The AdMob interstitial follows once the player has not touched the screen for 5 s.
			Game.Wait(6);
		});
		Assert.Equal(5, Game.player.hardMoney.Value);
		Assert.Equal(2, ads.Count(e => e == "Advertisment"));
		// The banner takes its height at the bottom.
		Assert.Equal(150, BannerHeight);

		// 40 s of play bring a round of interstitials, then the tired-of-ads window.
		Assert.Contains("Advertisment", Tagged(() => Game.Wait(40)));
		Game.Tap("WindowTiredOfAids(Clone)/ShopButton");
		var screen = Game.Screen();
		Assert.DoesNotContain("WindowTiredOfAids", screen);
		Assert.Contains("Shop <on", screen);
		Assert.Contains("Handful of gold", screen);

		// A purchase makes a paying player: the banner goes, and stays gone when it refreshes.
		Store.testAnswersPaid = true;
		Game.Tap("Items/MarketBuyHardWithReal(Clone)");
		Game.Wait(1);
		Assert.True(Game.player.persistent.goodCustomer.Value);
		Assert.Equal(0, BannerHeight);
		Game.Wait(11);
		Assert.Equal(0, BannerHeight);
	}

	[Fact]
	public void AnInterstitialThatFailsToLoadEndsItsTurnInTheAdRound()
	{
		GoogleMobileAds.Api.InterstitialAd.testFailsToLoad = true;
		Game.StartReturning(videoOfferSeen: true);
		Game.Wait(45);
		Assert.Contains("WindowTiredOfAids", Game.Screen());
	}

	[Fact]
	public void PayingPlayerGetsNoInterstitialNorBanner()
	{
		var events = Tagged(() => {
			Game.StartReturning(p => p.persistent.goodCustomer.Value = true);
			Game.Tap("MovieWindow(Clone)/CloseButton");
			Game.Wait(50);
		});
		Assert.DoesNotContain("Advertisment", events);
		Assert.DoesNotContain("WindowTiredOfAids", Game.Screen());
		Assert.True(BannerHeight <= 0);
	}

	[Fact]
	public void VkLogInProfileFriendsGroupAndLogOut()
	{
		// Online, as the player is (it maps the time server's and the photo host).
		Engine.wwwHosts["garraren.com"] = TimeServer.Start();
		Engine.wwwHosts[PhotoServer.host] = PhotoServer.Start();
		Game.StartReturning(p => { });
		Game.Tap("MovieWindow(Clone)/CloseButton", "TabBar/Shop");
		Assert.Contains("Name \"" + I18n.Get("vk_login").Value + "\"", Game.Screen());

		Game.Tap("VKView(Clone)/Button");
		Assert.Contains("RewardText \"50\"", Game.Screen());
		Game.Tap("PopupLayer");
		Assert.Equal(50, Game.player.hardMoney.Value);
		var screen = Game.Screen();
		Assert.Contains("Name \"Артём Соколов\"", screen);
		Assert.Contains("Label \"" + I18n.Get("vk_quit").Value + "\"", screen);

		// Friends who already play are not offered; an invite pays 10 and takes the friend off the list.
		Game.Tap("VKView(Clone)#2/Button");
		screen = Game.Screen();
		Assert.Contains("Мария Ковалёва", screen);
		Assert.DoesNotContain("Дмитрий Орлов", screen);
		Game.Tap("FriendView(Clone)/InviteButton");
		Assert.Contains("RewardText \"10\"", Game.Screen());
		Game.Tap("PopupLayer");
		Assert.Equal(60, Game.player.hardMoney.Value);
		Assert.DoesNotContain("Мария Ковалёва", Game.Screen());
		Assert.Equal(new[] { "187420113" }, Game.player.vkData.invitedFriends);
		Game.Tap("PopupLayer");

		// Joining the group pays 10 once.
		Game.Tap("VKView(Clone)#3/Button", "PopupLayer");
		Assert.Equal(70, Game.player.hardMoney.Value);
		// The row is dimmed once joined: the dimming takes the tap.
		Assert.EndsWith("was taken by Canvas/Content/Market/Items/VKView(Clone)#3/Dimming", Game.Click("VKView(Clone)#3/Button"));
		Assert.DoesNotContain("WindowReward", Game.Screen());
		Assert.Equal(70, Game.player.hardMoney.Value);

		Game.Tap("VKView(Clone)/Button");
		screen = Game.Screen();
		Assert.DoesNotContain("Артём Соколов", screen);
		Assert.Contains("Label \"" + I18n.Get("vk_login_short").Value + "\"", screen);

		// Logging in again brings the profile back without a second reward.
		Game.Tap("VKView(Clone)/Button");
		Assert.Contains("Артём Соколов", Game.Screen());
		Assert.DoesNotContain("WindowReward", Game.Screen());
		Assert.Equal(70, Game.player.hardMoney.Value);

		// The login is kept on the phone: the next start is still logged in.
		Commands.Run("pause");
		Game.Start(false);
		Game.Tap("TabBar/Shop");
		Assert.Contains("Артём Соколов", Game.Screen());
		Assert.Empty(Debug.errors);
	}

	[Fact]
	public void VkLogInThatErrsOrTimesOutAnswersFailed()
	{
		Game.StartReturning(videoOfferSeen: true);
		var answers = new List<bool>();
		foreach (var reply in new[] { "error: canceled", "timeout" }) {
			VkTokenActivity.testAnswers["LogInResponse"] = reply;
			SuspiciousVKWrapper.instance.LogIn(answers.Add);
			Game.Wait(1);
		}
		Assert.Equal(new[] { false, false }, answers);
	}

	[Fact]
	public void VkBirthDateWithoutTheYearGivesNoAge()
	{
		Engine.wwwHosts[PhotoServer.host] = PhotoServer.Start();
		VkTokenActivity.testAnswers["ProfileResponse"] = "{\"response\": [{\"id\": 1, \"first_name\": \"Ира\", \"last_name\": \"Ли\", "
			+ "\"photo_100\": \"https://vk.com/images/camera_100.png\", \"sex\": 1, \"bdate\": \"14.3\"}]}";
		Game.StartReturning(videoOfferSeen: true);
		Game.Tap("TabBar/Shop");
		Assert.Contains("profile Application Age = 0\n", Game.Printed(() => Game.Tap("VKView(Clone)/Button")));
	}

	[Fact]
	public void AnalyticsEventsReachLocalytics()
	{
		Assert.Equal(new[] { "Session start", "install" }, Tagged(() => Game.Start()));
		Assert.Equal(new[] { "Tutorial" }, Tagged(() => Game.Tap("Tutorial/Hint", "Tutorial/Hint")));
		Game.StartReturning(videoOfferSeen: true);
		Game.Tap("TabBar/Shop");
		Assert.Equal(new[] { "Advertisment", "Gold inc" }, Tagged(() => Game.Tap("Items/MarketBuyHardWithReal(Clone)#6", "PopupLayer")));
		Store.testAnswersPaid = true;
		Assert.Equal(new[] { "Gold inc", "Revenue" }, Tagged(() => Game.Tap("Items/MarketBuyHardWithReal(Clone)")));
		string printed = null;
		Assert.Equal(new[] { "Gold dec", "Rub inc" }, Tagged(() => printed = Game.Printed(() => Game.Tap("Items/MarketBuySoft(Clone)"))));
		Assert.Contains(" Ruble:1000", printed);
		Game.Tap("TabBar/Clothes");
		Assert.Equal(new[] { "Rub dec" }, Tagged(() => Game.Tap("Cells/ItemView(Clone)")));
		Assert.Equal(new[] { "Level up" }, Tagged(() => Game.gc.IncrementLevel()));
		Game.Wait(1);
		Game.Tap("PopupLayer", "TabBar/Money");

		// Health has run out: six more turns and the student dies.
		Game.player.health.Value = 0;
		var died = Tagged(() => {
			Game.Tap("Cells/ActionView(Clone)");
			for (int i = 1; i < 6; i++) Game.Tap("PopupLayer", "Cells/ActionView(Clone)"); // past the near-death window
		});
		Assert.Equal(new[] { "Death" }, died);
		// A new game drops the level: the session ends with the job earnings flushed, a new one starts.
		Assert.Equal(new[] { "Rub inc", "Session end", "Session start" }, Tagged(() => Game.Tap("DeathWindow(Clone)/ButtonsPanel/DeathButton")));
	}

	[Fact]
	public void PauseSchedulesNotificationsAndResumeCancelsThem()
	{
		Game.StartReturning(p => { p.level.Value = 10; p.money.Value = 1000; p.rateUsNotifyCount.Value = 4; });
		// Level 10 starts the discount offer (3 h).
		Game.Tap("MovieWindow(Clone)/CloseButton", "MmmWindow(Clone)/CloseButton", "TabBar/Clothes", "Cells/ItemView(Clone)");
		Commands.Run("pause");
		var notifications = Game.gc.GetComponent<NotificationManager>().scheduled;
		var hours = notifications.ToDictionary(n => n.id, n => (n.fireTime - System.DateTime.Now).TotalHours);
		Assert.Equal(new[] { "delivery", "getback", "mmm", "movie" }, hours.Keys.OrderBy(id => id));
		Assert.InRange(hours["mmm"], 1.9, 2);
		Assert.InRange(hours["getback"], 23.9, 24);
		Assert.InRange(hours["movie"], 0.9, 1);
		Assert.InRange(hours["delivery"] * 3600, 1, 10);
		Assert.StartsWith(Game.gc.gameStatic.reqInfos["cl_shirt"].Name, notifications.Single(n => n.id == "delivery").text);

		Commands.Run("resume");
		Assert.Empty(notifications);
	}

	[Fact]
	public void PauseWithNothingPendingSchedulesOnlyComeBackAndMovie()
	{
		Game.Start();
		Commands.Run("pause");
		var ids = Game.gc.GetComponent<NotificationManager>().scheduled.Select(n => n.id).OrderBy(id => id);
		Assert.Equal(new[] { "getback", "movie" }, ids);
	}
}
