/*
 * Builds the market UI: a free-gold tutorial item, social login, invite and join rows, and one row
 * per visible item in gc.gameStatic.market. It also turns clicks into purchases. ApplyMarketItem
 * first charges hard currency through CheckAndApplyHardPrice and then applies the effect for the
 * item's action. Player level changes go out on needRecalculateIncome, and every BuyMoney view
 * refreshes its displayed income from that. The static accessors read the instance stored in
 * Awake, so they need a live controller that has already awakened.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using UniRx;
using UniRx.Triggers;
using UniRx.Diagnostics;

public class MarketController : MonoBehaviour {

	public GameController gc;
	public InappController inapp;
	public SceneController scene;
	public MarketContentView panel;

	/// <summary>
	/// Emits on every level value of the current player. Each BuyMoney view that MakeItem builds
	/// subscribes to it and recomputes its income.
	/// </summary>
	Subject<Unit> needRecalculateIncome = new Subject<Unit>();
	/// <summary>
	/// Holds the level subscription of the current player. It is disposed and replaced whenever
	/// gc.reactivePlayer emits a new player, so only one player's level drives income updates.
	/// </summary>
	IDisposable playerLevelConnection;

	public static MarketItem resurectItem { get { return instance.FindMarketItemWithType(MarketAction.ResurectCharacter); } }
	public static RectTransform freeGoldItem { get { return instance.marketFreeGoldItem.GetComponent<RectTransform>(); } }
	public static MarketItem restoreStatsItem { get { return instance.FindMarketItemWithType(MarketAction.RestoreCharacter); } }
	static MarketController instance;

	void Awake() {
		instance = this;
	}

	MarketItem FindMarketItemWithType(MarketAction type) {
		return FindItemWithPredicate(delegate(MarketItem item) {
			return item.action == type;
		});
	}

	/// <summary>
	/// Scans categories in order and returns the first match. When nothing matches, callers get a
	/// blank MarketItem rather than null.
	/// </summary>
	MarketItem FindItemWithPredicate(Func<MarketItem, bool> predicate) {
		foreach (var cat in gc.gameStatic.market) {
			foreach (var item in cat.marketitems) {
				if (predicate(item)) {
					return item;
				}
			}
		}
		return new MarketItem {};
	}

	/// <summary>
	/// Returns the highest-scoring item across all categories. Because the comparison is &lt;=, a
	/// later item wins a tie. The result is null only when there are no items at all.
	/// </summary>
	MarketItem FindBestItem(Func<MarketItem, long> score) {
		MarketItem bestItem = null;
		long bestScore = long.MinValue;
		foreach (var cat in gc.gameStatic.market) {
			foreach (var item in cat.marketitems) {
				var itemScore = score(item);
				if (bestScore <= itemScore) {
					bestItem = item;
					bestScore = itemScore;
				}
			}
		}
		return bestItem;
	}

	public Sprite VKIcon;
	public Sprite inviteFriendIcon;
	public Sprite joinGroupIcon;

	public Sprite defaultMale;
	public Sprite defaultFemale;

	Transform marketFreeGoldItem;

	void Start() {
		gc.reactivePlayer.Subscribe(delegate(PlayerData p) {
			if (playerLevelConnection != null) {
				playerLevelConnection.Dispose();
			}
			playerLevelConnection = p.level.Subscribe(delegate(int level) {
				needRecalculateIncome.OnNext(Unit.Default);
			});
		});
	}

	/// <summary>
	/// Decides whether the free-gold item shows each time ShowMarketNode runs. Clicking that item
	/// sets it back to false.
	/// </summary>
	public BoolReactiveProperty freeGoldPurchase = new BoolReactiveProperty();

	public void ShowMarketNode() {

		var rt = panel.GetComponent<RectTransform>();
		
		// The panel content is built once. Later calls only toggle the free-gold item and re-run
		// the one-frame layout pass.
		if (!panel.filled) {

			// This free 150-gold item is built in code with withoutButton set, so MakeItem wires
			// no purchase click. Its click is handled below instead.
			var goldForFreeLevelUp = new MarketItem();
			goldForFreeLevelUp.action = MarketAction.GiveGold;
			goldForFreeLevelUp.icon = "1_5_1";
			Debug.Log(I18n.Get("pickup_cash").Value);
			goldForFreeLevelUp.income = 150;
			goldForFreeLevelUp.id = "nothing";
			marketFreeGoldItem = MakeItem(goldForFreeLevelUp, false, 0, true).transform;
			marketFreeGoldItem.SetParent(panel.content, false);
			marketFreeGoldItem.localScale = Vector3.one;

			var marketView = marketFreeGoldItem.GetComponent<MarketView>();
			marketView.priceText.text = I18n.Get("free").Value;
			marketView.itemName.text = I18n.Get("pickup_cash").Value;

			// First() limits the reward to a single click. That click grants 150 gold, hides the
			// item and navigates to the clothes screen.
			marketView.clickButton.OnClickAsObservable().First().Subscribe(delegate(Unit _) {
				gc.player.GainGold(150, GoldGain.Free, 0, "tutorial");
				freeGoldPurchase.Value = false;
				marketView.gameObject.SetActive(false);
				scene.GoNav(new NavInfo(ResourceType.Clothes, 0));
			});

			// The social rows go after the free-gold item and before the static categories, and
			// that fixes their order in the scroll content.
			SetupVKInfo(panel.content);

			foreach (var cat in gc.gameStatic.market) {

				var catHeader = MakeCategory(cat);
				catHeader.SetParent(panel.content, false);
				catHeader.localScale = Vector3.one;

				foreach (var item in cat.marketitems) {
					if (item.hidden) continue;
					var mr = MakeItem(item).transform;
					mr.SetParent(panel.content, false);
					mr.localScale = Vector3.one;
				}
			}

			panel.scroll.verticalNormalizedPosition = 1;
			panel.filled = true;
		}

		if (marketFreeGoldItem != null) {
			marketFreeGoldItem.gameObject.SetActive(freeGoldPurchase.Value);
		}

		// Layouts are switched on so the new children get arranged. DisableMarketLayout switches
		// them off again one frame later.
		Utils.SetEnableForLayouts(rt, true);
		StartCoroutine(DisableMarketLayout(rt));
		panel.Show();
	}

	IEnumerator DisableMarketLayout(RectTransform rect) {
		yield return null;
		Utils.SetEnableForLayouts(rect, false);
	}

	/// <summary>
	/// Adds a header and three rows made from the same VKView prefab: login/logout, invite friends
	/// and join group. Their look then follows login state and profile info through the
	/// subscriptions below.
	/// </summary>
	void SetupVKInfo(Transform parent) {
		var header = Instantiate (Resources.Load ("Prefabs/Market/VKCat")) as GameObject;
		if (null != header) {
			header.GetComponentInChildren<Text>().text = I18n.Get ("vk_login").Value;
			header.transform.SetParent(parent, false);
			header.transform.localScale = Vector3.one;
		}

		var vkWrapper = SuspiciousVKWrapper.instance;

		var prefab = Resources.Load("Prefabs/Market/VKView");

		var login = Instantiate(prefab) as GameObject;
		var loginView = login.GetComponent<VKView>();
		// When logged out and online, this logs in, and the first successful login flips
		// firstLogin and shows a 50-gold reward. When offline it shows a no-internet notice. When
		// already logged in it logs out.
		loginView.button.OnClickAsObservable().Subscribe(delegate(Unit _) {
			if (!vkWrapper.isLoggedIn()) {
				if (Application.internetReachability != NetworkReachability.NotReachable) {
					vkWrapper.LogIn(delegate(bool success) {
						if (success) {
							if (!gc.player.vkData.firstLogin.Value) {
								gc.player.vkData.firstLogin.Value = true;
								gc.ShowWindowReward(50, GoldGain.VKLogin);
							}
						}
					});
				} else {
					gc.ShowWindowNotice(WindowNotice.NoticeType.NotInternet);
				}
			} else {
				vkWrapper.Logout();
			}
		});
		loginView.salaryText.text = "50";
		loginView.friendAvatar.sprite = VKIcon;
		login.transform.SetParent(parent, false);
		login.transform.localScale = Vector3.one;
		// The reward badge stays visible until the first-login reward has been taken.
		gc.player.vkData.firstLogin.Subscribe(delegate(bool firstLogin) {
			loginView.salaryNode.gameObject.SetActive(!firstLogin);
		});

		var inviteFriends = Instantiate(prefab) as GameObject;
		var inviteFriendsView = inviteFriends.GetComponent<VKView>();
		inviteFriendsView.button.OnClickAsObservable().Subscribe(delegate(Unit _) {
			if (vkWrapper.isLoggedIn()) {
				GameController.instance.ShowFriendsWindow ();
			}
		});
		inviteFriendsView.salaryText.text = "10";
		inviteFriendsView.buttonText.text = I18n.Get("vk_invite").Value;
		inviteFriendsView.friendName.text = I18n.Get("vk_invite_friends").Value;
		inviteFriendsView.friendAvatar.sprite = inviteFriendIcon;

		// The badge shows while fewer than 5 friends have been invited. At 4 it is visible, and at
		// 5 it hides.
		gc.player.vkData.invitedFriendsCount.Subscribe(delegate(int invitedFriends) {
			inviteFriendsView.salaryNode.gameObject.SetActive(invitedFriends < 5);
		});

		inviteFriends.transform.SetParent(parent, false);
		inviteFriends.transform.localScale = Vector3.one;

		var joinGroup = Instantiate(prefab) as GameObject;
		var joinGroupView = joinGroup.GetComponent<VKView>();
		joinGroupView.button.OnClickAsObservable().Subscribe(delegate(Unit _) {
			if (vkWrapper.isLoggedIn()) {
				// The reward and the dimming happen only on the join that first sets
				// firstJoinGroup to true. Later successful joins change nothing.
				SuspiciousVKWrapper.instance.JoinGroup ("YOUR_VK_GROUP_ID", delegate(bool success) {
					Debug.Log ("VK JoinGroup RESPONSE: " + success);
					if (success) {
						if (!gc.player.vkData.firstJoinGroup.Value) {
							gc.player.vkData.firstJoinGroup.Value = true;
							joinGroupView.dimming.gameObject.SetActive(true);
							gc.ShowWindowReward(10, GoldGain.VKJoinGroup);
						}
					}
				});
			}
		});
		joinGroupView.salaryText.text = "10";
		joinGroupView.buttonText.text = I18n.Get("vk_join").Value;
		joinGroupView.friendName.text = I18n.Get("vk_join_group").Value;
		joinGroupView.friendAvatar.sprite = joinGroupIcon;

		joinGroup.transform.SetParent(parent, false);
		joinGroup.transform.localScale = Vector3.one;

		if (gc.player.vkData == null) {
			gc.player.vkData = new VKData();
		}
		// Makes sure vkProfileInfo exists before it is read here and fed into CombineLatest below.
		if (gc.player.vkData.vkProfileInfo == null) {
			gc.player.vkData.vkProfileInfo = new ReactiveProperty<VKProfileInfo>();
		}

		// Profile info is requested only when logged in with nothing cached. The result arrives
		// through vkProfileInfo and re-triggers the combined subscription.
		if (vkWrapper.LoggedIn.Value && gc.player.vkData.vkProfileInfo.Value == null) {
			vkWrapper.GetProfileInfo();
		}

		// Re-renders the rows whenever login state or profile changes. Invite is dimmed when
		// logged out. Join is dimmed when logged out or once the group has already been joined.
		// The login row shows either the profile or login prompts.
		Observable.CombineLatest(vkWrapper.LoggedIn, gc.player.vkData.vkProfileInfo, (bool loggedIn, VKProfileInfo info) => new { loggedIn, info }).Subscribe(obj => {
			inviteFriendsView.dimming.gameObject.SetActive(!obj.loggedIn);
			joinGroupView.dimming.gameObject.SetActive(!obj.loggedIn || (obj.loggedIn && gc.player.vkData.firstJoinGroup.Value));
			if (obj.loggedIn) {
				loginView.buttonText.text = I18n.Get("vk_quit").Value;
				if (obj.info != null) {
					loginView.friendName.text = obj.info.firstName + " " + obj.info.lastName;
					// With an avatar already loaded, one value is enough. Otherwise two values are
					// taken, the current null, which shows a gender-based default, and the next
					// texture, which becomes the sprite.
					obj.info.avatarTexture.Take(obj.info.avatarTexture.Value != null ? 1 : 2).Subscribe(delegate(Texture2D avatarTexture) {
						if (avatarTexture != null) {
							loginView.friendAvatar.sprite = Sprite.Create(avatarTexture, new Rect(0, 0, avatarTexture.width, avatarTexture.height), Vector2.one);
						} else {
							var defaultIcon = obj.info.gender == VKGender.Male ? defaultMale : defaultFemale;
							loginView.friendAvatar.sprite = defaultIcon;
						}
					});
				} else {
					loginView.friendName.text = I18n.Get("vk_sync").Value;
				}
			} else {
				loginView.friendAvatar.sprite = VKIcon;
				loginView.buttonText.text = I18n.Get("vk_sync").Value;
				loginView.buttonText.text = I18n.Get("vk_login_short").Value;
				loginView.friendName.text = I18n.Get("vk_login").Value;
			}
		});

	}

	Transform MakeCategory(MarketCategory cat) {
		var header = Instantiate (Resources.Load ("Prefabs/Market/MarketCat")) as GameObject;
		if (null != header) {
			header.GetComponentInChildren<Text>().text = cat.Name;
		}
		return header.transform;
	}

	public void HideMarketNode() {
		panel.Hide();
	}

	/// <summary>
	/// The fill delegate uses only the first market category. It skips hidden items and hides each
	/// item's description.
	/// </summary>
	public MarketWindow MarketWindow() {
		return scene.GetWindow<MarketWindow>("Market/MarketWindow", delegate(MarketWindow w) {
			foreach (var item in gc.gameStatic.market[0].marketitems) {
				if (item.hidden) continue;
				var view = MakeItem(item);
				view.description.gameObject.SetActive(false);
				view.transform.SetParent(w.content, false);
			}
			w.rect.verticalNormalizedPosition = 1;
		});
	}

	/// <summary>
	/// Only BuyMoney and BuyNow items have an income; any other action logs and yields 0. The rate
	/// comes from the player's current level. For example, a price of 10 at a rate of 100 with a
	/// boost of 20 gives 10 × 100 × 1.2 = 1200.
	/// </summary>
	public static long CalculateIncome(MarketItem item) {
		if (item.action != MarketAction.BuyMoney && item.action != MarketAction.BuyNow) {
			Debug.Log("wrong action type for income calculation");
			return 0;
		}
		var current = instance.gc.gameStatic.levels[instance.gc.player.level.Value].goldToMoney;
		return (long)(item.price * current * (1 + item.boost / 100.0f));
	}

	public static float currentRate {
		get {return instance.gc.gameStatic.levels[instance.gc.player.level.Value].goldToMoney;}
	}

	/// <summary>
	/// Picks the prefab by item kind: gold-giving uses the real-money prefab, ruble buys use the
	/// soft prefab, BuyNow uses FastBuyNow and everything else uses hard spend. fast_buy only
	/// switches the first two to their fast variants.
	/// </summary>
	public MarketView MakeItem(MarketItem item, bool fast_buy = false, int delivery_price = 0, bool withoutButton = false) {
		GameObject mrkt;
		if (item.isGoldGiving) {
			mrkt = fast_buy ? Instantiate(Resources.Load("Prefabs/Market/FastBuyHardWithReal")) as GameObject : Instantiate (Resources.Load ("Prefabs/Market/MarketBuyHardWithReal")) as GameObject;
		} else if (item.isRubleByu) {
			mrkt = fast_buy ? Instantiate (Resources.Load ("Prefabs/Market/FastBuySoft")) as GameObject : Instantiate (Resources.Load ("Prefabs/Market/MarketBuySoft")) as GameObject;
		} else if (item.action == MarketAction.BuyNow) {
			mrkt = Instantiate(Resources.Load ("Prefabs/Market/FastBuyNow")) as GameObject;
		} else {
			mrkt = Instantiate (Resources.Load ("Prefabs/Market/MarketSpendHard")) as GameObject;
		}

		var view = mrkt.GetComponent<MarketView>();

		view.Init(item, delivery_price);

		// The countdown coroutine runs on this controller, so it keeps running while the
		// controller is active.
		if (item.action == MarketAction.AdsMovie) {
			StartCoroutine (AdsTimerCoroutine(view));
		}


		// Sets the income once now and again on each level change through needRecalculateIncome.
		if (item.action == MarketAction.BuyMoney) {
			needRecalculateIncome.Subscribe(delegate(Unit _) {
				view.SetIncome(CalculateIncome(item));
			});
			view.SetIncome(CalculateIncome(item));
		}

		// hasInappPrice is false here, so the branch below depends only on the action being
		// BuyGold and withoutButton being false.
		bool hasInappPrice = false;
		// BuyGold views take availability, name and localized price from the in-app store info and
		// buy through inapp.TryPurchase. Every other view applies the item directly on click.
		if (item.action == MarketAction.BuyGold && !hasInappPrice && !withoutButton) {
			var sItem = inapp.InfoItem(item.id);
			sItem.available.Subscribe(view.SetAvailable);
			sItem.nameText.Subscribe(view.SetMarketName);
			sItem.priceText.Subscribe( text => view.SetPriceString(text + " " + sItem.currencyId));
			if (!withoutButton) {
				view.GetComponent<Button>().onClick.AsObservable().Subscribe(delegate(Unit _) {
					inapp.TryPurchase(item.id);
				});
			}
		} else {
			if (!withoutButton) {
				view.GetComponent<Button>().onClick.AsObservable().Subscribe(delegate(Unit _) {
					ApplyMarketItem(item);
				});
			}
		}

		return view;

	}

	/// <summary>
	/// Builds a one-off BuyNow item priced in hard currency that covers a soft-money shortfall. The
	/// float division is rounded up, so needing 250 at a rate of 100 gives 2.5, which becomes a
	/// price of 3.
	/// </summary>
	public MarketItem ItemForNeedSoft(long moneyNeeded, Operation target) {
		var item = new MarketItem();
		item.icon = null;
		Debug.Log("buy now");
		item.name = I18n.Get("buy_now").Value;
		item.price = Mathf.CeilToInt(moneyNeeded / currentRate);
		item.action = MarketAction.BuyNow;
		item.toBuy = target;
		return item;
	}

	/// <summary>
	/// Score is the negative income, so the eligible BuyGold item with the smallest income that
	/// still covers the need wins. Needing 120 with incomes of 100, 150 and 500 gives the 150 item.
	/// When nothing covers it, the last too-small item wins, because MinValue+2 beats MinValue+1.
	/// </summary>
	public MarketItem ItemForNeedHard(long moneyNeeded) {
		return FindBestItem(delegate(MarketItem item) {
			if (item.action != MarketAction.BuyGold || item.name.Contains("stock")) {
				return long.MinValue + 1;
			}
			if (item.income < moneyNeeded) {
				return long.MinValue + 2;
			}
			return -item.income;
		});
	}

	public void InitHardView(MarketView view, MarketItem item) {
		view.Init(item, 0);
	}

	public void InitSoftView(MarketView view, MarketItem item) {
		view.Init(item, 0);
	}

	/// <summary>
	/// Polls every 0.1 s against a 5-minute cooldown since the last ad video. With 90 s elapsed,
	/// 210 s remain and the timer shows "03:30".
	/// </summary>
	IEnumerator AdsTimerCoroutine(MarketView view) {
		while (true) {
			TimeSpan delta = System.DateTime.Now - gc.player.lastAdsVideoUse.Value;
			var totalSecs = delta.TotalSeconds;
			var secsToWait = 60 * 5; //5 mins
			if (totalSecs < secsToWait) {
				int secs = (int)totalSecs;
				secs = secsToWait - secs;
				view.SetAvailable(false);
				view.timer.gameObject.SetActive(true);
				view.timer.text = (secs / 60).ToString("00") + ":" + (secs % 60).ToString("00");
			} else {
				view.SetAvailable(true);
				view.timer.gameObject.SetActive(false);
			}

			yield return new WaitForSeconds(0.1f);
		}

	}

	public bool ApplyMarketItem(MarketItem item) {

		Debug.Log("ITEMMMM");
		var player = gc.player;

		// Gold-giving items are paid with real money and skip the hard-currency charge. Any other
		// item is charged first, and if that fails nothing is applied.
		if (!item.isGoldGiving && !CheckAndApplyHardPrice(item)) {
			return false;
		}

		switch (item.action) {
		case MarketAction.GiveGold:
			player.GainGold(item.income, GoldGain.InApp, 0, item.name);
			break;
		case MarketAction.BuyGold:
			// Each store verification allows exactly one apply, and applying consumes the count.
			if (item.skuItem.succededVerifications <= 0) {
				inapp.error.OnNext("item apply not verified: " + item.name);
				return false;
			}

			item.skuItem.succededVerifications--;

			Debug.Log("purchased element: " + item.id);

			// A non-stock purchase marks the player as a paying customer and records shop
			// activity. A stock purchase notifies stockController instead. In both branches the
			// "vallet" id also pays out the pending dssdkBonusGold and then zeroes it.
			if (!item.id.Contains ("stock")) {
				player.GainGold(item.income, GoldGain.InApp, 0, item.name);
				player.persistent.goodCustomer.Value = true;
				player.persistent.inappPurchased = true;
				player.persistent.lastShopActivity
					= System.DateTime.Now;

				if (item.id == "vallet") {
					Debug.Log("vallet");
					player.GainGold(GameController.instance.player.dssdkBonusGold.Value, GoldGain.Ds, 0, "dc_200");
					GameController.instance.player.dssdkBonusGold.Value = 0;
				}
			} else {
				player.GainGold(item.income, GoldGain.InApp, 0, item.id);
				gc.stockController.StockPurchased();
				if (item.id == "vallet") {
					Debug.Log("vallet");
					player.GainGold(GameController.instance.player.dssdkBonusGold.Value, GoldGain.Ds, 0, "dc_200");
					GameController.instance.player.dssdkBonusGold.Value = 0;
				}
			}

			PlayPurchasedSound();
			break;
		case MarketAction.BuyMoney:
		case MarketAction.BuyNow:
			Debug.Log("buy money " + CalculateIncome(item) + " " + RubleGain.Gold + " " + item.name);
			player.GainRubles(CalculateIncome(item), RubleGain.Gold, item.name);
			PlayPurchasedSound();
			break;
		case MarketAction.RestoreCharacter:
			gc.RestoreCharacter();
			PlayPurchasedSound();
			break;
		case MarketAction.ResurectCharacter:
			gc.RestoreCharacter();
			player.deathDoor.Value = 0;
			PlayPurchasedSound();
			break;
		case MarketAction.AdsMovie:
			// The reward and the cooldown timestamp are set only when the ad callback runs.
			// AdsTimerCoroutine reads that timestamp.
			gc.ads.ShowAdsMovie(delegate() {
				gc.ShowWindowReward(5, GoldGain.VideoAds);
				gc.player.lastAdsVideoUse.Value = System.DateTime.Now;
			});
			break;
		case MarketAction.AppBoardInstall:
			gc.ads.TryAppInstallBoard();
			break;
		}

		// Emitted for every item that gets this far. For an ad item this happens before the ad has
		// finished.
		gc.player.marketItemApplied.OnNext(item);

		return true;

	}

	/// <summary>
	/// When hard money falls short and a RestrictionWindow is open, this opens the market popup and
	/// closes it once hardMoney reaches the price. Otherwise it shows a restriction with the
	/// shortfall. Holding 30 against a price of 50 gives diff -20, so the restriction asks for 20.
	/// </summary>
	bool CheckAndApplyHardPrice(MarketItem item) {
		var hardPrice = item.price;
		var diff = gc.player.hardMoney.Value - hardPrice;
		if (diff < 0) {

			if (scene.currentWindow != null && scene.currentWindow.GetComponent<RestrictionWindow>() != null) {
				// Earlier watchers are dropped first so only one popup wait is active. Closing the
				// popup disconnects this one as well.
				hardPriceConnections.DisconnectAll();
				var marketWindow = MarketWindow().GetComponent<PopupWindow>();
				hardPriceConnections.add = gc.player.hardMoney.Subscribe(delegate(long val) {
					Debug.Log("balbla " + val + " " + hardPrice);
					if (val >= hardPrice) {
						marketWindow.Close();
					}
				});
				hardPriceConnections.add = marketWindow.closeEvent.Subscribe(delegate(Unit _) {
					hardPriceConnections.DisconnectAll();
				});
				scene.ShowWindow(marketWindow, false);
				return false;
			}
			var restrictInfo = new RequirementsInfo();
			restrictInfo.hardMoney = -diff;
			gc.ShowRestriction(restrictInfo, null, item);
			return false;
		}
		// BuyNow spending is tagged with the target operation's name and category. Other actions
		// map to a GoldSpend category, defaulting to BuyNowWithCat.
		if (item.action == MarketAction.BuyNow) {
			if (item.toBuy != null) {
				gc.player.SpendGold(item.price, GoldSpend.BuyNowWithCat, item.toBuy.name, item.toBuy.catType);
			} else {
				Debug.LogError("tobuy item is null");
			}
		} else {
			var spend = GoldSpend.BuyNowWithCat;
			if (item.action == MarketAction.RestoreCharacter) {
				spend = GoldSpend.Stats;
			} else if (item.action == MarketAction.ResurectCharacter) {
				spend = GoldSpend.Death;
			} else if (item.action == MarketAction.BuyMoney) {
				spend = GoldSpend.Rubles;
			}
			gc.player.SpendGold(item.price, spend, item.name, ResourceType.Invalid);
		}
		return true;
	}

	/// <summary>
	/// Needs an AudioSource on the same GameObject.
	/// </summary>
	void PlayPurchasedSound() {
		GetComponent<AudioSource>().Play();
	}

	/// <summary>
	/// Holds the subscriptions that a market popup uses while it waits for enough hard money.
	/// </summary>
	ConnectionCollector hardPriceConnections = new ConnectionCollector();

}
