/*
 * Runs the game session as a Unity component: it loads the static catalogue and the saved player,
 * links the player's reactive values (UniRx) to the scene's views, and applies every action,
 * purchase, speed-up and random event to the player. Awake loads data and starts the autosave and
 * clock coroutines. Start wires the scene, then calls SetupGameLogicAndItsInfluenceOnUI, which
 * builds per-operation lock info, tutorials, turn and stat timers, death checks and stock offers.
 * StartNewGame swaps in a fresh PlayerData, disconnects the subscriptions held in
 * playerConnections and runs the same setup again. The coroutines, subscriptions and windows all
 * read and write the shared player, gameStatic and turnsSpent fields.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Advertisements;

using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;

using UniRx;
using UniRx.Operators;

using SimpleJson;

using DG.Tweening;

using UnityEngine.UI;

#pragma warning disable 0660

/// <summary>
/// Awake stores the live component in the static instance field, and most methods assume player and
/// gameStatic are already set by then.
/// </summary>
public class GameController : MonoBehaviour
{
	/// <summary>
	/// Created with the component but only usable after SetupGameLogicAndItsInfluenceOnUI calls
	/// Initialize(this) on it.
	/// </summary>
	[NonSerialized] public StockController stockController = new StockController();

	/// <summary>
	/// Replaced wholesale by StartNewGame, so handlers that capture the field rather than a local
	/// copy always act on the current player.
	/// </summary>
	[HideInInspector] public PlayerData player;
	[HideInInspector] public GameData gameStatic;

	public InappController  inappController;
	public LocaliticsManager localytics;
	public SceneController scene;
	public AdsManager ads;

	/// <summary>
	/// Set at the end of LoadSavedPlayer and again at the end of SetupGameLogicAndItsInfluenceOnUI,
	/// so observers get each player object only after it is fully wired.
	/// </summary>
	public ReactiveProperty<PlayerData> reactivePlayer = new ReactiveProperty<PlayerData>();

	/// <summary>
	/// Subscriptions assigned to its add property are released by DisconnectAll in StartNewGame;
	/// subscriptions created without it keep running across new games.
	/// </summary>
	public ConnectionCollector playerConnections = new ConnectionCollector();

	/// <summary>
	/// True from Awake until enableSoundDelayed runs; while it is set, resuming the app does not
	/// apply the saved "sound" preference, so the startup mute holds.
	/// </summary>
	private bool startingUpSounds;

	public static bool isReleaseBuild = true;
	public bool enableTutor = false;
	public bool enableActionDelay = true;
	/// <summary>
	/// Used by TransformResourceDelta: the factor (random − 0.5) × 30 / 50 + 1 lies between 0.7 and
	/// 1.3, so a gain of 10 becomes 7 to 13.
	/// </summary>
	public float statGainSpreding = 30; //% +/-
	public float expGainSpreding = 30; //% +/-

	/// <summary>
	/// Cap for turns restored over time by CheckTurnsTimer; ReplenishTurns sets turns to exactly
	/// this value.
	/// </summary>
	public static int playerTurnsMax = 200;
	/// <summary>
	/// Seconds of wall-clock time per restored turn in CheckTurnsTimer.
	/// </summary>
	public float turnRestoreInterval = 30;

	/// <summary>
	/// 7200 seconds: CalculateStateRestore adds max × elapsed / this, so a stat would refill from 0
	/// to max in two hours if nothing capped it.
	/// </summary>
	public float secsToFillStats = 2*60*60;
	/// <summary>
	/// Time-based restore never raises a stat above this fraction of its max; 0.75 with max 100
	/// stops at 75.
	/// </summary>
	public float maxRestoreMultiplier = 0.75f;

	/// <summary>
	/// Number of consecutive turn spends in a low state that SetupDeathConditions allows before the
	/// death window.
	/// </summary>
	public int deathDoorLimit  = 6;

	public static double loadingTime;
	public static GameController instance;

	/// <summary>
	/// A stat at or below this fraction of its max counts as low in pState; with 0.02 and healthMax
	/// 100, health 2 is low.
	/// </summary>
	public float deathCondition = 0.02f;

	/// <summary>
	/// Emits after each level-up, once the three max values are set; as a BehaviorSubject it also
	/// gives every new subscriber an immediate Unit.
	/// </summary>
	public BehaviorSubject<Unit> maxStatsChanged = new BehaviorSubject<Unit>(Unit.Default);

	private IDisposable deathCountdown;

	/// <summary>
	/// Order matters: gameStatic must exist before I18n.Load and LoadSavedPlayer, and player must
	/// exist before the coroutines start.
	/// </summary>
	private void Awake()
	{
		instance = this;

		// gameStatic has been loaded with GameInitializer. So at app start it's already there.
		// For other levels it's needed to load it.
		gameStatic = GameInitializer.loadedGameData;
		// Clearing the handed-over reference makes a later Awake, on another scene load, find null
		// and load through GameDataLoader.
		GameInitializer.loadedGameData = null;
		if (gameStatic == null)
		{
			gameStatic = GameDataLoader.getGameData();
		}

		I18n.Load(gameStatic);

		LoadSavedPlayer();

		// It's needed more time to warmup scene items, so audio pausing is work around for that.
		AudioListener.pause = true;
		startingUpSounds = true;

		// StartCoroutine runs each coroutine up to its first yield at once, and CheckGameTime
		// writes player.gameTime on that first step, so LoadSavedPlayer must come first.
		StartCoroutine(AutosaveCoroutine());
		StartCoroutine(CheckGameTime());
	}

	/// <summary>
	/// Saves every 180 seconds for as long as the component lives; pause and quit save as well.
	/// </summary>
	IEnumerator AutosaveCoroutine()
	{
		while (true)
		{
			yield return new WaitForSeconds(180);
			SavePlayerData();
		}
	}

	/// <summary>
	/// Refreshes player.gameTime every 0.2 s; OnApplicationPause passes this value to SecondsLeft
	/// when picking the nearest delivery.
	/// </summary>
	IEnumerator CheckGameTime()
	{
		while (true)
		{
			player.gameTime.Value = DateTime.Now;
			yield return new WaitForSeconds(0.2f);
		}
	}

	/// <summary>
	/// Read only as a fallback in ReadPlayerFromDisk; SavePlayerData writes through PersistentData
	/// under saveKey, not to this file.
	/// </summary>
	static string savePath { get { return Application.persistentDataPath + "/player.dat"; } }

	/// <summary>
	/// Tries PersistentData under saveKey first and the binary file second; returns null when
	/// neither yields a PlayerData, including when deserialization throws or the object is of
	/// another type.
	/// </summary>
	public static PlayerData ReadPlayerFromDisk()
	{
		var result = PersistentData.Load<PlayerData>(saveKey);
		if (result != null)
		{
			return result;
		}

		if (File.Exists(savePath))
		{
			var dataFile = (FileStream)null;
			try
			{
				var bf = new BinaryFormatter();
				dataFile = File.Open(savePath, FileMode.Open);

				result = bf.Deserialize(dataFile) as PlayerData;
				dataFile.Close();
			}
			catch (Exception e)
			{
				// Deserialize may throw after the file is opened, so the stream is closed here too
				// before logging.
				if (dataFile != null && dataFile.CanRead)
				{
					dataFile.Close();
				}
				Debug.LogError("player deserialization error: " + e.Message);
			}
		}

		return result;
	}

	/// <summary>
	/// Takes the player from GameInitializer, then from disk, then creates a new one, and rebuilds
	/// the runtime parts that are not restored from storage.
	/// </summary>
	private void LoadSavedPlayer()
	{
		// If it's start of app, GameInitializer has that data.
		// For other levels player data can be loaded from disk.
		player = GameInitializer.loadedPlayerData;
		GameInitializer.loadedPlayerData = null;
		if (player == null)
		{
			player = ReadPlayerFromDisk();
		}

		// A stored player that is still in its first run (tutorial not finished) is discarded and
		// replaced, so the tutorial always starts from a fresh state.
		if (player == null || player.persistent.firstTime)
		{
			player = CreateNewPlayer();
		}

		if (!player.persistent.firstTime)
		{
			// Each stored item is re-initialised against its catalogue Operation; entries whose
			// key is missing from reqInfos are left as loaded.
			foreach (var pair in player.items)
			{
				Operation op;
				if (gameStatic.reqInfos.TryGetValue(pair.Key, out op))
				{
					pair.Value.Init(op, player);
					if (pair.Value.bought.Value && !pair.Value.delivered.Value)
					{
						// ReactiveProperty pushes its current value on subscribe, so an item whose
						// time has already run out is marked delivered at once, and the delivered
						// subscription below then shows the window and drops this one straight
						// away.
						var disp = player.items[op.id].remainingTime.Subscribe((int val) =>
						{
							player.items[op.id].delivered.Value = val <= 0;
						});
						player.items[op.id].delivered.Subscribe((bool val) =>
						{
							if (val)
							{
								ShowWindowDelivery(op);
								disp.Dispose();
							}
						});
					}
				}
			}
		}
		// Bonuses start at zero on every load; InitBonusGain adds them back from the premium items
		// the player owns.
		player.bonuses = new StatBonuses();

		// isPlayerAlive and SetupDeathConditions read deathDoor, so a loaded player without one
		// gets a fresh property starting at 0.
		if (player.deathDoor == null)
		{
			player.deathDoor = new ReactiveProperty<int>();
		}

		reactivePlayer.Value = player;
	}

	void SavePlayerData()
	{
		PersistentData.Save(player, saveKey);
	}

	/// <summary>
	/// Same key for load and save, so both paths stay in step.
	/// </summary>
	static string saveKey = "custom";

	/// <summary>
	/// On pause it saves and schedules local notifications; on resume it reapplies the sound
	/// preference and cancels every pending notification.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		Debug.Log("pause: " + pause);
		// Can run before LoadSavedPlayer has set a player; nothing is saved or scheduled then.
		if (player == null)
		{
			return;
		}

		localytics.OnPause(pause);

		if (pause)
		{
			SavePlayerData();
		}
		else
		{
			if (PlayerPrefs.HasKey("sound"))
			{
				if (!startingUpSounds)
				{
					AudioListener.pause = PlayerPrefs.GetInt("sound") == 0;
				}
			}
		}

		var nm = GetComponent<NotificationManager>();
		if (pause)
		{
			if (player.stockActive.Value)
			{
				// The stock reminder fires one hour before the stock timer ends, and only when
				// more than an hour remains; with three hours left it is scheduled 7200 seconds
				// ahead.
				var timeToShowNotification = (player.stockTimer.Value - DateTime.Now);
				if (timeToShowNotification.TotalSeconds > 1*60*60)
				{
					nm.NotifyMmm(timeToShowNotification.TotalSeconds - 1*60*60);
				}
			}
			nm.NotifyGetBackToGame();
			nm.NotifyMovie();
			// Sorting by seconds left and taking the first bought but undelivered catalogue item
			// selects the delivery that finishes soonest; with none, FirstOrDefault yields a pair
			// whose Value is null.
			var firstDelivery = player.items
				.OrderBy(val => val.Value.SecondsLeft(player.gameTime.Value))
				.FirstOrDefault(item => item.Value.bought.Value 
				                     && !item.Value.delivered.Value
				                     && gameStatic.reqInfos.ContainsKey(item.Key));
			if (firstDelivery.Value != null)
			{
				// Subscribing and disposing at once reads the value the observable pushes on
				// subscription; if it pushes nothing, leftTime stays 9999.
				int leftTime = 9999;
				var disp = firstDelivery.Value.remainingTime.Subscribe(val => leftTime = val);
				disp.Dispose();

				Operation op;
				if (gameStatic.reqInfos.TryGetValue(firstDelivery.Key, out op))
				{
					// The last argument tells the notifier whether the item belongs to the Girls
					// category.
					nm.NotifyDelivered(leftTime, op.Name, op.catType == ResourceType.Girls);
				}
			}
		}
		else
		{
			Debug.Log("cancelling all notifications");
			nm.CancelAll();
		}
	}

	void OnApplicationQuit()
	{
		Debug.Log("quit");
		localytics.OnQuit();
		SavePlayerData();
	}

	/// <summary>
	/// InitializeScene wires scene events before the scene restarts, and game logic is set up after
	/// that, so the first values pushed by the player properties reach views that are already
	/// wired.
	/// </summary>
	void Start()
	{
		InitializeScene();
		scene.RestartScene();

		SetupGameLogicAndItsInfluenceOnUI();

		inappController.InitializeWithMarketItes(gameStatic.market[0].marketitems);

		// Seconds from GameInitializer.startTime to the end of the first Start, kept in a static
		// field.
		loadingTime = (DateTime.Now - GameInitializer.startTime).TotalMilliseconds / 1000;
	}

	/// <summary>
	/// Grants 1000 gold through GoldGain.Free with the label "cheat".
	/// </summary>
	public void MoneyPlus()
	{
		player.GainGold (1000, GoldGain.Free, 0, "cheat");
	}

	/// <summary>
	/// Mutes audio until enableSoundDelayed, routes the actions view's requests to ApplyOperation
	/// and ApplySpeedUpOperation, and wires the stock icon, settings window and rate-us schedule.
	/// </summary>
	void InitializeScene()
	{
		AudioListener.pause = true;
		StartCoroutine(enableSoundDelayed());

		OrganizeTabBar();

		scene.actionsView.operationRequest.Subscribe(opReq => ApplyOperation(opReq.op, opReq.view));
		scene.actionsView.operationSpeedUp.Subscribe(opReq => ApplySpeedUpOperation(opReq.op, opReq.view));
		// Writes into an existing selectedItems entry; findStuff in
		// SetupGameLogicAndItsInfluenceOnUI creates the entries for the categories it lists.
		scene.actionsView.itemSelected.Subscribe(op => { player.selectedItems[op.catType].Value = op.id; });

		player.stockActive.Subscribe((bool b) =>
		{
			scene.studentView.mmmIcon.gameObject.SetActive(b);
		});
		scene.studentView.mmmIcon.button.OnClickAsObservable().Subscribe(_ => { ShowMmmWindow(); });
		// When a stock turns active, its window opens one second later, and only if the stock is
		// still active at that moment.
		player.stockActive.Subscribe((bool b) =>
		{
			if (b)
			{
				Observable.Timer(TimeSpan.FromSeconds(1f)).Subscribe(_ =>
				{
					if (player.stockActive.Value)
						ShowMmmWindow();
				});	
			}
		});
		scene.statusBar.needMoneyClicked.Subscribe(_ => { scene.GoNav(new NavInfo(ResourceType.Shop, 0)); });
		// The callback given to GetWindow wires the settings window's sound switch, new-game,
		// leaderboard and achievement buttons.
		scene.statusBar.settingsClicked.Subscribe(_1 =>
		{
			var popup = scene.GetWindow<SettingsWindow>("SettingsWindow", (SettingsWindow w) => {
				w.soundOn.Subscribe(on =>
				{
					AudioListener.pause = !on;
				});
				w.startNewGame.Subscribe(_ => StartNewGame());
				w.liderboards.Subscribe(_ => { GetComponent<AchievementController>().ShowLiderboards(); });
				w.achievements.Subscribe(_ => { GetComponent<AchievementController>().ShowAchievements(); });
			});
			scene.ShowWindow(popup.GetComponent<PopupWindow>());
		});

		// Because this runs once per Start, at most one rate-us window is scheduled per session:
		// the first at level 10 or more with count 0, then one 10 minutes after start while the
		// count is 1 to 3. Rating sets the count to 4, which ends the showings.
		if (!player.persistent.firstTime)
		{
			//Первый показ
			if (player.rateUsNotifyCount.Value == 0 && player.level.Value >= 10)
			{
				Observable.Timer(TimeSpan.FromSeconds(2f)).Subscribe(_ => { ShowWindowRateUs(); });
			}

			//3 показа с интревалом в 10 минут
			if (player.rateUsNotifyCount.Value > 0 && player.rateUsNotifyCount.Value < 4)
			{
				Observable.Timer(TimeSpan.FromMinutes(10f)).Subscribe(_ => { ShowWindowRateUs(); });
			}
		}
	}

	// Оценить игру
	void ShowWindowRateUs()
	{
		var popup = scene.GetWindow<WindowRateUs>("WindowRateUs", (WindowRateUs w) =>
		{
			player.rateUsNotifyCount.Value++;
			Debug.Log("RateUsButton: rateUsNotifyCount = " + player.rateUsNotifyCount);
			//кнопка закрыть
			w.CloseButton.OnClickAsObservable().Subscribe(_ =>
			{
				w.GetComponent<PopupWindow>().Close();
			});

			//Кнопка оцинить
			w.RateUsButton.OnClickAsObservable().Subscribe(__ =>
			{
				if (Application.platform == RuntimePlatform.Android)
					Application.OpenURL("market://details?id=com.minevex.student");
				if (Application.platform == RuntimePlatform.IPhonePlayer)
					Application.OpenURL("itms-apps://itunes.apple.com/app/student/idYOUR_APP_STORE_ID");
				player.rateUsNotifyCount.Value = 4;
				w.GetComponent<PopupWindow>().Close();
			});
		});
		scene.ShowWindowInQueue(popup.GetComponent<PopupWindow>());
	}

	// Устали от рекламы
	public void ShowAidsWindow()
	{
		var popup = scene.GetWindow<WindowAids>("WindowTiredOfAids", (WindowAids w) =>
		{
			w.shopButton.OnClickAsObservable().Subscribe(_ =>
			{
				w.GetComponent<PopupWindow>().Close();
				scene.GoNav(new NavInfo(ResourceType.Shop, 0));
			});
		});
		scene.ShowWindowInQueue(popup.GetComponent<PopupWindow>());
	}

	/// <summary>
	/// Builds the stock window: buying goes through the store (or straight to StockPurchased in the
	/// editor), the window closes when the stock ends, and a 0.2 s timer refreshes the countdown
	/// while time remains.
	/// </summary>
	void ShowMmmWindow()
	{
		var popup = scene.GetWindow<MmmWindow>("MmmWindow", (MmmWindow w) =>
		{
			w.CloseButton.OnClickAsObservable().Subscribe(_ =>
			{
				w.GetComponent<PopupWindow>().Close();
			});
			w.BuyButton.OnClickAsObservable().Subscribe(_ =>
			{
				if (Application.isEditor)
					stockController.StockPurchased();
				else
					inappController.TryPurchase("stock" + (player.stockCurrent.Value + 1));
					
				w.GetComponent<PopupWindow>().Close();
			});
			player.stockActive.Where(b => !b).Subscribe(_ =>
			{
				w.GetComponent<PopupWindow>().Close();
			});
			Observable.Interval(TimeSpan.FromSeconds(0.2f)).Subscribe(l => 
			{
				if (!player.stockActive.Value) return;
				var remainingTime = (player.stockTimer.Value - DateTime.Now);
				if (remainingTime.TotalSeconds >= 0)
				{
					GameDataUtils.SetTime(w.time, remainingTime);
				}
			});
			// Prices follow the store's priceText; the old price is rebuilt from the discount
			// percent, so 2.99 at discount 50 shows 100 × 2.99 / 50 = 5.98, and an unparsable
			// price leaves both labels empty.
			player.stockCurrent.Where(k => k >= 0).Subscribe(i => 
			{
				var sItem = inappController.InfoItem("stock" + (i + 1));
				sItem.priceText.Subscribe(text =>
				{
					float newPrice;
					if (float.TryParse(text, out newPrice))
					{
						w.newPrice.text = string.Format("{0:0.00} {1}", newPrice, sItem.currencyId);
					} 
					else
					{
						w.newPrice.text = string.Empty;
					}
					float price;
					if (float.TryParse(text, out price))
					{
						w.oldPrice.text = string.Format("{0:0.00} {1}", (100 * price / StockController.discount[i]), sItem.currencyId);	
					}
					else
					{
						w.oldPrice.text = string.Empty;
					}
					w.goldCount.text = string.Format("{0:0.00}", StockController.goldCount[i]);
					w.discount.text = string.Format("-{0:0}%", StockController.discount[i]);
				});
			});
		});
		scene.ShowWindowInQueue(popup.GetComponent<PopupWindow>());
	}

	/// <summary>
	/// Waits one second for scene warm-up, ends the startup mute and applies the saved "sound"
	/// preference, where 0 means muted.
	/// </summary>
	IEnumerator enableSoundDelayed()
	{
		yield return new WaitForSeconds(1.0f);

		startingUpSounds = false;

		if (PlayerPrefs.HasKey("sound"))
		{
			AudioListener.pause = PlayerPrefs.GetInt("sound") == 0;
		}
	}

	/// <summary>
	/// Maps a main resource type to its catalogue category; any other type returns null, which
	/// FillOperationLockForCategory skips.
	/// </summary>
	public MainCategory FindCategory(ResourceType main)
	{
		switch (main)
		{
			case ResourceType.Health: return gameStatic.healthCat;
			case ResourceType.Knowledge: return gameStatic.knowledgeCat;
			case ResourceType.Joy: return gameStatic.joyCat;
			case ResourceType.Business: return gameStatic.businessCat;
			case ResourceType.Money: return gameStatic.moneyCat;
			case ResourceType.Gadgets: return gameStatic.gadgets;
			case ResourceType.Clothes: return gameStatic.clothes;
			case ResourceType.Girls: return gameStatic.girls;
			case ResourceType.Cars: return gameStatic.vehicles;
			case ResourceType.PremiumShop: return gameStatic.premiumShop;
			default: return null;
		}
	}

	MarketController Market()
	{
		return GetComponent<MarketController>();
	}

	/// <summary>
	/// The Shop tab shows the market and hides the action list; any other tab shows the action list
	/// and sub-tab bar, and every tab change closes the Dssdk window if it is open.
	/// </summary>
	void OrganizeTabBar()
	{
		scene.tabBar.category.Subscribe((ResourceType c) =>
		{
			var actionsVisible = false;
			if (c == ResourceType.Shop)
			{
				Market().ShowMarketNode();
			}
			else
			{
				actionsVisible = true;
				Market().HideMarketNode();
			}

			scene.actionsView.gameObject.SetActive(actionsVisible);
			scene.subTabBar.gameObject.SetActive(actionsVisible);

			if (scene.studentView.DssdkWindow.gameObject.activeSelf)
			{
				scene.studentView.DssdkWindow.Close();
			}
		});

		// Non-shop tab changes reset the sub-tab bar for that category and are paired with the
		// selected sub-tab index to form a navigation target.
		var mainWithoutMarket = scene.tabBar.category.Where(c => c != ResourceType.Shop);

		mainWithoutMarket.Subscribe((ResourceType cat) =>
		{
			scene.AdjustSubTabBar(cat, FindCategory(cat));
		});

		var newNav = mainWithoutMarket
			.CombineLatest(
				scene.subTabBar.indexSelected,
				(main, sub) => 
			{
				return new NavInfo(main, sub);
			}
		);

		// Subscribes one frame late; the 100 ms buffer also emits empty lists, hence the Count
		// check, and when the tab and the sub-tab both change inside one window only the last pair
		// is shown.
		Observable.TimerFrame(1).Subscribe (_ =>
		{
			newNav.Buffer (TimeSpan.FromMilliseconds (100)).Subscribe (navArr => 
			{
				if (navArr.Count == 0)
				{
					return;
				}

				var fin = navArr.Last();
				var cat = FindCategory(fin.mainType);
				// A sub-tab index past the end of the category's subcategories is ignored rather
				// than shown.
				if (cat.subcategories.Count > fin.subIndex)
				{
					var sub = cat.subcategories[fin.subIndex];
					scene.ShowSubcategory(fin, sub);
				}
			});
		});
	}

	/// <summary>
	/// Every catalogue item gets an initialised ItemData so views can subscribe to its bought and
	/// delivered flags before it is ever bought.
	/// </summary>
	PlayerData CreateNewPlayer()
	{
		var newPlayer = new PlayerData();

		// Create empty item states for all items to make possible subscription to them.
		foreach (var itemId in gameStatic.reqInfos.Keys)
		{
			var item = new ItemData();
			item.Init(gameStatic.reqInfos[itemId], newPlayer);
			newPlayer.items[itemId] = item;
		}

		// 400 is above playerTurnsMax; CheckTurnsTimer leaves turns above the cap untouched, so
		// this head start is kept until it is spent.
		newPlayer.turns.Value = 400;

		return newPlayer;
	}

	/// <summary>
	/// Clearing delivered on the current items before Restart means StartNewGame finds no owned
	/// premium items to carry over, and a null persistent makes it create fresh PlayerStaticData.
	/// </summary>
	public void FullReload()
	{
		player.persistent = null;
		foreach (var item in player.items)
		{
			item.Value.bought.Value = false;
			item.Value.delivered.Value = false;
		}
		Restart();
	}
	/// <summary>
	/// Keeps the persistent data and the owned premium items, tears down the old player's
	/// properties and tracked subscriptions, and rebuilds everything through
	/// SetupGameLogicAndItsInfluenceOnUI.
	/// </summary>
	void StartNewGame()
	{
		PlayerStaticData persistent = null;
		var ownedPremiumItems = new List<Operation>();
		if (player != null)
		{
			// Disposing these properties ends them and releases their observers, so handlers bound
			// to the old player stop receiving values.
			player.exp.Dispose();
			player.level.Dispose();
			player.health.Dispose();
			player.joy.Dispose();
			player.knowledge.Dispose();

			playerConnections.DisconnectAll();

			persistent = player.persistent;
			// Only the first subcategory of the premium shop is checked for items to carry over.
			foreach (var iap in gameStatic.premiumShop.subcategories[0].operations)
			{
				if (ownedItem(iap.id).Value)
				{
					ownedPremiumItems.Add(iap);
				}
			}
		}
		player = CreateNewPlayer();
		player.persistent = persistent;
		if (player.persistent == null)
		{
			player.persistent = new PlayerStaticData();
		}
		// Stock state is reset on every new game, so stock offers start again from the first one.
		player.persistent.inappPurchased = false;
		player.stockPurchased.Value = false;
		player.stockCurrent.Value = 0;
		player.stockActive.Value = false;
		player.stockTimer = new ReactiveProperty<DateTime>();
		player.stockFirstRun.Value = true;
		scene.studentView.mmmIcon.gameObject.SetActive(false);
		// Step 5 lies past every step that the tutorial conditions below wait for (1, 2 and 3), so
		// a returning player sees none of them again.
		if (!player.persistent.firstTime)
		{
			player.persistent.tutorialStep.Value = 5;
		}

		foreach (var iap in ownedPremiumItems)
		{
			ownedItem(iap.id).Value = true;
			// A new property replaces the entry before setup runs, so findStuff subscribes to it
			// and the avatar shows the premium item.
			player.selectedItems[iap.catType] = new ReactiveProperty<string>(iap.id);
		}

		// Setup player stats every time.
		SetupGameLogicAndItsInfluenceOnUI();
		scene.RestartScene();
	}

	/// <summary>
	/// Creates new subjects on each call, so handlers subscribed to the previous player's subjects
	/// get nothing from the new player. The calls near the end build on each other; see the order
	/// comment below.
	/// </summary>
	void SetupGameLogicAndItsInfluenceOnUI()
	{
		player.eventOccured = new Subject<Operation>();
		player.opApplyied = new Subject<Operation>();
		player.rubleGain = new Subject<RubleGainInfo>();
		player.rubleSpent = new Subject<RubleSpendInfo>();
		player.goldGain = new Subject<GoldGainInfo>();
		player.goldSpent = new Subject<GoldSpendInfo>();
		player.marketItemApplied = new Subject<MarketItem>();
		player.died = new Subject<PlayerState>();
		player.dcEvent = new Subject<DSEvent>();
		player.statusdssdk = new ReactiveProperty<DSSDK.DSInitType>();

		// Filled by FillOperationLockForCategory for each category that ForEachCat supplies;
		// getOpLockInfo reads from it.
		player.operationLock = new Hashtable();

		GameDataUtils.ForEachCat(FillOperationLockForCategory);

		if (player.persistent.restoreClicks == null)
		{
			player.persistent.restoreClicks = new Dictionary<ResourceType, ReactiveProperty<int>>();
			player.persistent.restoreClicks[ResourceType.Health] = new ReactiveProperty<int>();
			player.persistent.restoreClicks[ResourceType.Joy] = new ReactiveProperty<int>();
			player.persistent.restoreClicks[ResourceType.Knowledge] = new ReactiveProperty<int>();
		}

		var sView = scene.studentView;
		sView.SetParticlesBlocked(true);

		// For each listed category, makes sure a selection property exists and redraws the avatar
		// piece whenever it changes; a non-null id must be a key of reqInfos.
		Action<ResourceType> findStuff = 
			(cat) =>
			{
				if (!player.selectedItems.ContainsKey(cat))
				{
					player.selectedItems[cat] = new ReactiveProperty<string>(null);
				}
				player.selectedItems[cat].Subscribe(id => 
				{
					if (id == null)
					{
						sView.UpdateStuff(cat, null);
					}
					else
					{
						sView.UpdateStuff(cat, gameStatic.reqInfos[id].largeImage);	
					}
				});
			};

		findStuff(ResourceType.Cars);
		findStuff(ResourceType.Clothes);
		findStuff(ResourceType.Girls);
		findStuff(ResourceType.Gadgets);
		findStuff(ResourceType.Doge);
		findStuff(ResourceType.PussyCat);
		findStuff(ResourceType.Appartamens);
		findStuff(ResourceType.Business);

		//background
		if (player.selectedItems[ResourceType.Appartamens].Value == null)
		{
			string img = null;
			foreach (var op in gameStatic.backgroundsProgressDescription.Where(op => op.itemReq.Count == 0))
			{
				if (FastIsAvailable(op))
				{
					img = op.icon;
				}
				else
				{
					var opForSubcribe = op;
					playerConnections.add = player.level
						.Select(l => opForSubcribe.levelReq <= l).DistinctUntilChanged()
						.Subscribe(val => 
						{
							if (val)
								sView.bgView.img = opForSubcribe.icon;
						});
				}
			}
			if (img != null)
			{
				sView.bgView.img = img;
			}
		}

		sView.SetParticlesBlocked(false);

		LookForLevelUp();
		// SetupTurnCounting must run before SetupDeathConditions and SetupJobsSalariesAndEvents,
		// because both subscribe to the turnsSpent stream it creates.
		SetupTurnCounting();
		InitBonusGain();
		InitStatistics();
		SetupStatRestorWithTime();
		SetupJobsSalariesAndEvents();
		SetupDeathConditions();
		SetupEmotionsConditions();

		player.level.Subscribe(scene.studentView.studies.SetLevel);

		ConnectPlayerDataToStatusBar();
		//порядок важен!

		// if you turn off showing tutorial
		if (!enableTutor)
		{
			// With tutorials disabled, firstTime is cleared here, so the branch below always goes
			// straight to SetupMovie.
			player.persistent.firstTime = false;
		}

		if (player.persistent.firstTime)
		{
			scene.tutorial.Play(TutorialScenario.Get(), () =>
			{
				player.persistent.firstTime = false;
				player.persistent.tutorialStep.Value = 1;
			});
		}
		else
		{
			SetupMovie();
		}

		// The tutorial chain moves tutorialStep from 1 to 4, and each First makes a stage fire at
		// most once: level 3 without "work_01", buying "oldfashion", then a resource-tab tap while
		// it is not yet owned.
		if (enableTutor)
		{
			//Показывать туторку после 3 уровня при условия что не удален учебник по математики и таб бара менталки
			var level3tutorConditionObservable = player.level
				.CombineLatest(ownedItem("work_01"), player.persistent.tutorialStep, (level, alreadyOwn, tutorialStep) => new {level, alreadyOwn, tutorialStep})
				.First(obj => obj.level >= 3 && !obj.alreadyOwn && obj.tutorialStep == 1);

			playerConnections.add = level3tutorConditionObservable.Subscribe(_ =>
			{
				scene.tutorial.Play(TutorialScenario.GetLevel3Tutor(), () =>
				{
					player.persistent.tutorialStep.Value = 2;
					SetupMovie();
				});
			});
		
			var rolikiTopStartPart1ConditionObservable = player.level
				.CombineLatest(boughtItem("oldfashion"), player.persistent.tutorialStep, (level, alreadyBought, tutorialStep) => new {level, alreadyBought, tutorialStep})
				.First(obj => obj.alreadyBought && obj.tutorialStep == 2);

			playerConnections.add = rolikiTopStartPart1ConditionObservable.Subscribe(_ =>
			{
				Market().freeGoldPurchase.Value = true;
				scene.tutorial.Play(TutorialScenario.GetRolikiPart1(), () =>
				{
					player.persistent.tutorialStep.Value = 3;
				});
			});

			var resourceTypes = new[] {ResourceType.Health,ResourceType.Joy, ResourceType.Knowledge, ResourceType.Business, ResourceType.Money, ResourceType.Clothes
			};
			var ressourceCategoryObserver = scene.tabBar.category.Where(tag =>
				Array.Exists(resourceTypes,
					type => type == tag));

			// Whenever tutorialStep becomes 3, the stream starts passing taps on the listed
			// resource tabs.
			var resourceTypeTaped = player.persistent.tutorialStep.Where(step => step == 3)
										 .SelectMany(ressourceCategoryObserver);

			var freeGoldItem = ownedItem("oldfashion");
			// Only the first qualifying tap is checked, combined with the current ownership of
			// "oldfashion"; if the item is already owned, no second part is played.
			playerConnections.add = resourceTypeTaped.First().CombineLatest(freeGoldItem, (type, owned) => new {type, owned}).First().Subscribe(obj =>
			{
				if (!obj.owned)
				{
					scene.tutorial.Play(TutorialScenario.GetRolikiPart2(), () =>
					{
						player.persistent.tutorialStep.Value = 4;
					});
				}

			});

			// Owning "oldfashion" while step 3 is active ends the running tutorial early.
			freeGoldItem.Subscribe(b =>
			{
				if (b && player.persistent.tutorialStep.Value == 3)
				{
					scene.tutorial.ForceFinish();
				}
			});
		}

		stockController.Initialize(this);
		var setTimer = Disposable.Empty;
		// Each change of timer or active flag drops the previous 0.1 s label updater, so at most
		// one updater runs and none runs while the stock is inactive.
		player.stockTimer.CombineLatest(player.stockActive, (dateTime, stockActive) => new {dateTime, stockActive}).Subscribe(obj =>
		{
			setTimer.Dispose();
			if (obj.stockActive)
			{
				setTimer = Observable.Interval(TimeSpan.FromSeconds(0.1f)).Subscribe((l =>
				{
					GameDataUtils.SetTime(scene.studentView.mmmIcon.Text, obj.dateTime - DateTime.Now);
				}));
			}
		});
		// Once stockFirstRun is false (at once if it already is), the first purchase of any
		// unbought item with a delivery time of at least 120 seconds starts a new stock, provided
		// no stock is active then.
		player.stockFirstRun.First(b => !b).Subscribe((a =>
		{
			foreach (var item in player.items)
			{
				if (!item.Value.bought.Value && gameStatic.reqInfos.ContainsKey(item.Key) && gameStatic.reqInfos[item.Key].deliveryTime >= 2*60)
				{
					playerConnections.add = item.Value.bought.First(b => b && !player.stockActive.Value).Subscribe(b =>
					{
						stockController.StartNewStock();
					});
				}
			}
		}));

		// Players who reach level 10 without an in-app purchase get the first stock offer once,
		// after which stockFirstRun is cleared.
		if (player.level.Value >= 10 && !player.persistent.inappPurchased && player.stockFirstRun.Value)
		{
			stockController.StartFirstStockAfterTutorial();
			player.stockFirstRun.Value = false;
		}
		stockController.InitStock();

		reactivePlayer.Value = player;
	}

	/// <summary>
	/// Set while a movie window is up, so the once-a-second check in SetupMovie queues no second
	/// one.
	/// </summary>
	bool movieWindowShown = false;
	void SetupMovie()
	{
		// A stored time later than the current clock is pulled back to now; otherwise the
		// five-minute check below would hold the offer until that later time.
		if (player.lastAdsVideoWindowUse.Value > DateTime.Now)
		{
			player.lastAdsVideoWindowUse.Value = DateTime.Now;
		}
		if (player.lastAdsVideoUse.Value > DateTime.Now)
		{
			player.lastAdsVideoUse.Value = DateTime.Now;
		}
		// Every second, offers a rewarded video only when an ad is ready, the player is alive, no
		// tutorial runs, no window is open and five minutes have passed since both the last window
		// and the last video.
		playerConnections.add = Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ =>
		{
			if (!Advertisement.isReady("rewardedVideoZone"))
				return;

			if (!isPlayerAlive)
				return;

			if (scene.tutorial.IsTutorialActive)
				return;

			if (movieWindowShown)
				return;

			var time = DateTime.Now.Subtract(TimeSpan.FromMinutes(5)); // если смотрели рекламу, то в течении 5 минут не показываем
			if (player.lastAdsVideoWindowUse.Value > time || player.lastAdsVideoUse.Value > time)
				return;
			ShowGirlWindow();
		});
	}

	void ShowGirlWindow()
	{
		var win = ShowMovieWindow();
		movieWindowShown = true;
		// The flag clears and the close time is recorded on the window's first hide event.
		win.hideEvent.First().Subscribe(_ =>
		{
			movieWindowShown = false;
			player.lastAdsVideoWindowUse.Value = DateTime.Now;
		});
	}

	void ConnectPlayerDataToStatusBar()
	{
		var statusBar = scene.statusBar;
		// Recomputed on every value and every max change from the latest of both, giving a 0..1
		// fraction.
		var healthRelativeValue = player.health
			.CombineLatest(player.healthMax,
				(val, valMax) => { return val / valMax; });
		var joyRelativeValue = player.joy
			.CombineLatest(player.joyMax,
				(val, valMax) => { return val / valMax; });
		var knowledgeRelativeValue = player.knowledge
			.CombineLatest(player.knowledgeMax,
				(val, valMax) => { return val / valMax; });
		healthRelativeValue.Subscribe((val) => { statusBar.health = val; });
		joyRelativeValue.Subscribe((val) => { statusBar.joy = val; });
		knowledgeRelativeValue.Subscribe((val) => { statusBar.knowledge = val; });
		player.level.Subscribe((val) => { statusBar.level = val; });
		player.money.Subscribe((val) => { statusBar.softCurrency = val; });
		player.hardMoney.Subscribe((val) => { statusBar.hardCurrency = val; });
		// Several exp and level changes in a row start only one bar update, since a new coroutine
		// starts only after the pending one has run.
		Action checkExp = () =>
		{
			if (updateExpCoroutine == null)
			{
				updateExpCoroutine = StartCoroutine(updateExpBar());
			}
		};

		player.exp.Subscribe (_ => checkExp ());
		player.level.SubscribeUpdates (_ => checkExp ());
	}

	Coroutine updateExpCoroutine;

	/// <summary>
	/// Waiting two frames lets LookForLevelUp finish moving exp and level before the bar is drawn;
	/// exp 50 against a threshold of 100 shows 0.5, and the max level shows a full bar.
	/// </summary>
	IEnumerator updateExpBar()
	{
		yield return null;
		yield return null;
		updateExpCoroutine = null;

		scene.statusBar.exp = IsNotMaxLevel()
			? ((float) player.exp.Value / expForNextLevel)
			: 1;
	}

	/// <summary>
	/// Turns exp overflow into levels, shows the level-up window, and rescales stats and maxima for
	/// the new level.
	/// </summary>
	void LookForLevelUp()
	{
		playerConnections.add = player.exp.Subscribe((int e) =>
		{
			if (!IsNotMaxLevel())
				return;

			var anyLevelUpHappened = false;
			// Strict comparison: exp exactly equal to the threshold does not level up. The loop
			// may level several times; e.g. exp 250 with thresholds 100, 100 leaves level +2 and
			// exp 50. It stops at the catalogue's last level.
			while (e > expForNextLevel && gameStatic.levels.ContainsKey(player.level.Value + 1))
			{
				anyLevelUpHappened = true;
				e -= expForNextLevel;
				player.level.Value++;
				wasLevelUp = true;
			}
			if (anyLevelUpHappened)
			{
				// Writing exp back re-enters this handler with a value at or below the threshold,
				// so the loop does not run again.
				player.exp.Value = e;
			}
		});

		playerConnections.add = player.level.SubscribeUpdates((l) =>
		{
			List<Operation> unlockedItems = null;
			if (gameStatic.levelRestricted.TryGetValue (l, out unlockedItems) && unlockedItems != null)
			{
				// Static items are placed before the others in the level-up window's list.
				unlockedItems.Sort (delegate(Operation op1, Operation op2) 
				{
					if (op1.isStatic)
						return -1;
					if (op2.isStatic)
						return 1;
					return 0;
				});
			}
			scene.ShowLevelUp(l, unlockedItems);
		});	

		playerConnections.add = player.level.SubscribeUpdates((l) =>
		{
			// levels is indexed by the new level value.
			var updated = gameStatic.levels[l];
			// The new values are computed from the old maxima before those are overwritten;
			// setting the maxima first would make every ratio come out wrong.
			player.health.Value = CalculateLevelUpStat(
				player.health.Value, player.healthMax.Value, updated.healthMax
			);
			player.joy.Value = CalculateLevelUpStat(
				player.joy.Value, player.joyMax.Value, updated.joyMax
			);
			player.knowledge.Value = CalculateLevelUpStat(
				player.knowledge.Value, player.knowledgeMax.Value, updated.knowledgeMax
			);
			player.healthMax.Value = updated.healthMax;
			player.joyMax.Value = updated.joyMax;
			player.knowledgeMax.Value = updated.knowledgeMax;

			maxStatsChanged.OnNext(Unit.Default);
		});
	}

	/// <summary>
	/// Halves the missing share and applies it to the new max: 40 of 100 is 60% short, becomes 30%
	/// short, and with a new max of 200 gives 200 × 0.7 = 140.
	/// </summary>
	float CalculateLevelUpStat(float current, float maxOld, float maxNew)
	{
		return maxNew * (1 - (1 - current/maxOld)*0.5f);
	}

	/// <summary>
	/// Threshold for the current level, read from levels by the level value.
	/// </summary>
	int expForNextLevel { get { return gameStatic.levels[player.level.Value].exp; } }

	/// <summary>
	/// Compares the level with the number of entries in levels, not with the highest key.
	/// </summary>
	bool IsNotMaxLevel()
	{
		return player.level.Value < gameStatic.levels.Count;
	}

	/// <summary>
	/// Unknown ids get an empty, uninitialised ItemData stored under that id, so callers always get
	/// properties they can subscribe to.
	/// </summary>
	public ItemData ItemState(string id)
	{
		if (!player.items.ContainsKey(id))
		{
			var item = new ItemData();
			player.items[id] = item;
			return item;
		}
		return player.items[id];
	}

	/// <summary>
	/// Owned means delivered: a bought item still on its delivery timer does not count as owned.
	/// </summary>
	public ReactiveProperty<bool> ownedItem(string id)
	{
		var item = ItemState(id);
		return item.delivered;
	}

	public ReactiveProperty<bool> boughtItem(string id)
	{
		var item = ItemState(id);
		return item.bought;
	}

	/// <summary>
	/// Watches money against the hard price when there is one and otherwise against the soft price,
	/// and watches at most the first two required items; an operation with neither leaves the lock
	/// flags as they are.
	/// </summary>
	void SubscribeOtherLocks(Operation op, OperationLockInfo info)
	{
		IObservable<bool> moneyPurchaseObs = null;
		IObservable<bool> reqItemObs = null;
		var hardPrice = op.priceHard;
		var softPrice = op.priceSoft;
		if (hardPrice != 0)
		{ 
			moneyPurchaseObs = player.hardMoney.Select((m) => m >= hardPrice);
		}
		else
		{
			if (softPrice != 0) 
			{
				moneyPurchaseObs = player.money.Select((m) => m >= softPrice);
			}
		}

		if (op.itemReq.Count == 1)
		{
			reqItemObs = ownedItem(op.itemReq[0]);
		}
		else
		{
			if (op.itemReq.Count > 1)
			{
				// Each change of the first item re-subscribes to the second, emitting true only
				// while both are owned.
				reqItemObs = ownedItem(op.itemReq[0]).SelectMany(
					(bool hasItem1) => ownedItem(op.itemReq[1]),  
					(bool hasItem1, bool hasItem2) => { return hasItem1 && hasItem2; }
                );
			}
		}

		if (moneyPurchaseObs != null)
		{
			moneyPurchaseObs.Subscribe((val) => { info.enoughMoneyForPurchase.Value = val; });
		}

		if (reqItemObs != null)
		{
			reqItemObs.Subscribe((val) => { info.reqsFulfilled.Value = val; });
		}
	}

	/// <summary>
	/// Watches the level requirement. If the operation is already unlocked, the subscription fires
	/// synchronously while firstChecked is still false, so no alert is raised and the connection is
	/// dropped at once. Otherwise the later unlock raises the new-item alert for its tab.
	/// </summary>
	OperationLockInfo CreateOpLockInfo(ResourceType category, int subCat, Operation op)
	{		
		var info = new OperationLockInfo();

		var level = op.levelReq;
		IObservable<bool> levelOk = player.level.Select((l) => level <= l);
		info.unlocked = levelOk;
		info.unlockedConnection = info.unlocked.Subscribe((bool u) => 
		{
			if (u && !info.notified)
			{
				info.notified = true;
				if (op.isStatic)
				{
					var item = ownedItem(op.id);
					var bought = boughtItem(op.id);
					if (!item.Value && !bought.Value)
					{
						// Unowned, unbought static items also raise a money alert for their
						// category once the player can afford them; the alert subscription ends
						// when the item is bought.
						SubscribeOtherLocks(op, info);
						info.purchaseNotificationConnection = info.enoughMoneyForPurchase
							.Subscribe (enough =>
							{
								if (enough)
								{
									if (player.moneyAlerts.catData.ContainsKey(category))
									{
										player.moneyAlerts.catData[category].Value = enough;
									}
								}
							});
						bought.Subscribe ((y) =>
						{ 
							if (y)
							{
								if (info.purchaseNotificationConnection != null)
								{
									info.purchaseNotificationConnection.Dispose();
									info.purchaseNotificationConnection = null;
								}
							}
						});
					}
				}
				else
				{
					SubscribeOtherLocks(op, info);
				}
				if (info.firstChecked)
				{
					info.unlockedConnection.Dispose();
					info.unlockedConnection = null;
					scene.AlertNewItem(new NavInfo(category, subCat));
				}
			}
		});
		// Example: levelReq 5 at level 3 leaves notified false, so firstChecked is set; reaching
		// level 5 then wires the locks, alerts and disposes.
		if (info.notified)
		{
			info.unlockedConnection.Dispose();
			info.unlockedConnection = null;
		}
		else
		{
			info.firstChecked = true;
		}
			
		return info;
	}

	void FillOperationLockForCategory(ResourceType category)
	{
		var cat = FindCategory(category);
		if (cat == null)
			return;

		var subIndex = 0;
		foreach (var sub in cat.subcategories)
		{
			foreach (var op in sub.operations)
			{
				// The sub-tab index goes with each operation, so an alert can point at the exact
				// sub-tab.
				player.operationLock[op] = CreateOpLockInfo(category, subIndex, op);
			}
			subIndex++;
		}
	}

	/// <summary>
	/// Operations missing from the table get OperationLockInfo.Def() and a log line with their uid
	/// instead of a null.
	/// </summary>
	public OperationLockInfo getOpLockInfo(Operation op)
	{
		var info = player.operationLock[op] as OperationLockInfo;
		if (info == null)
		{
			Debug.Log("not found: " + op.uid);
			return OperationLockInfo.Def();
		}
		return info;
	}

	public IObservable<bool> IsAvailable(Operation op)
	{
		return getOpLockInfo(op).unlocked;
	}

	public IObservable<bool> CanBeBought(Operation op)
	{
		return getOpLockInfo(op).enoughMoneyForPurchase;
	}

	public void ReplenishTurns()
	{
		player.turns.Value = playerTurnsMax;
	}

	public void IncrementLevel()
	{
		player.level.Value++;
	}

	public void DecrementLevel()
	{
		player.level.Value--;
	}

	public void Restart()
	{
		StartNewGame();
	}

	/// <summary>
	/// Checks one kind of lack at a time: the level first, then missing items only if the level is
	/// met, then money only if no item is missing. So levelReq 7 at level 5 reports only the level,
	/// while price 500 with 300 rubles reports 200.
	/// </summary>
	bool CheckRequirements(Operation op, bool showWindow, RectTransform view = null)
	{
		var info = new RequirementsInfo
		{
			view = view,
			level = op.levelReq > player.level.Value ? op.levelReq : 0
		};
		if (info.level == 0)
		{
			bool hasItemReq = false;
			if (op.itemReq != null)
			{
				foreach (var id in op.itemReq)
				{
					if (id == null)
						continue;
					
					if (!ownedItem(id).Value)
					{
						if (info.items == null)
						{
							info.items = new List<Operation>();
						}
						if (!gameStatic.reqInfos.ContainsKey(id))
						{
							Debug.LogError("requirement item id: " + id + " was not found in game data");
						}
						else
						{
							info.items.Add(gameStatic.reqInfos[id]);
							hasItemReq = true;
						}
					}
				}
			}

			if (!hasItemReq)
			{
				info.softMoney = (op.priceSoft - player.money.Value);
				if (info.softMoney < 0L)
				{
					info.softMoney = 0;
				}
				info.hardMoney = (op.priceHard - player.hardMoney.Value);
				if (info.hardMoney < 0L)
				{
					info.hardMoney = 0;
				}
			}
		}

		if (info.level > 0 
		    || info.softMoney > 0 || info.hardMoney > 0
		    || info.items != null)
		{
			if (showWindow)
			{
				ShowRestriction(info, op);
			}

			return false;
		}
		return true;
	}

	/// <summary>
	/// Same item check as CheckRequirements, with no level check; the cost is the item's current
	/// speed-up price in gold.
	/// </summary>
	bool CheckSpeedUp(Operation op, bool showWindow, RectTransform view = null)
	{
		var info = new RequirementsInfo();
		bool hasItemReq = false;
		foreach (var id in op.itemReq)
		{
			if (!ownedItem(id).Value)
			{
				if (info.items == null)
				{
					info.items = new List<Operation>();
				}
				if (!gameStatic.reqInfos.ContainsKey(id))
				{
					Debug.LogError("requirement item id: " + id + " was not found in game data");
				}
				else
				{
					info.items.Add(gameStatic.reqInfos[id]);
					hasItemReq = true;
				}
			}
		}
		if (!hasItemReq)
		{
			info.hardMoney = (ItemState(op.id).currentSpeedUpProp - player.hardMoney.Value);
			if (info.hardMoney < 0L)
			{
				info.hardMoney = 0;
			}
		}

		if (info.hardMoney > 0 || info.items != null)
		{
			if (showWindow)
			{
				ShowRestriction(info, op);
			}

			return false;
		}
		return true;
	}

	/// <summary>
	/// Passes the controllers the restriction window needs to offer purchases toward the lacking
	/// item.
	/// </summary>
	public void ShowRestriction(RequirementsInfo info, Operation item = null, MarketItem mItem = null)
	{
		var restrWin = scene.RestrictionWindow();
		restrWin.marketController = Market();
		restrWin.gc = this;
		restrWin.targetItem = item;
		restrWin.targetMarketItem = mItem;
		restrWin.opView = info.view;

		restrWin.Setup(info);

		scene.ShowWindow(restrWin.GetComponent<PopupWindow>());
	}

	public void ShowWindowDelivery(Operation op = null)
	{
		var window = scene.WindowDelivery();
		window.Setup(op);
		scene.ShowWindow(window.GetComponent<PopupWindow>());
	}

	public PopupWindow ShowMovieWindow()
	{
		var movie = scene.MovieWindow();
		scene.ShowWindowInQueue(movie.GetComponent<PopupWindow>());
		return movie.GetComponent<PopupWindow>();
	}

	public void ShowWindowNotice(WindowNotice.NoticeType type)
	{
		var window = scene.WindowNotice();
		window.Init(type);
		scene.ShowWindowInQueue(window.GetComponent<PopupWindow>());
	}

	public void ShowFriendsWindow()
	{
		var window = scene.FriendsWindow();
		scene.ShowWindow(window.GetComponent<PopupWindow>());
	}

	public void ShowWindowReward(int reward, GoldGain gain)
	{
		var window = scene.WindowReward();
		scene.ShowWindow(window.GetComponent<PopupWindow>());
		window.Setup(reward, this, gain);
	}

	/// <summary>
	/// Level 1 gains are exact; at later levels the spread factor scales them, for example 10
	/// becomes anything from 7 to 13.
	/// </summary>
	float TransformResourceDelta(float value)
	{
		if (player.level.Value == 1)
		{
			return value;
		}

		return ((UnityEngine.Random.value - 0.5f) * statGainSpreding / 50f + 1.0f) * value;
	}

	/// <summary>
	/// The exp bonus is applied and truncated first, then the spread, rounded up: 10 exp with bonus
	/// 0.1 gives 11, then 8 to 15. Level 1 skips both steps.
	/// </summary>
	int TransformExperience(int value)
	{
		if (player.level.Value == 1)
		{
			return value;
		}

		value = (int)(value * (player.bonuses.expBonus + 1f));
		return Mathf.CeilToInt(((UnityEngine.Random.value - 0.5f) * expGainSpreding / 50f + 1.0f) * value);
	}

	bool wasLevelUp;

	/// <summary>
	/// Checks requirements, then applies exp, stats, prices, income, purchase and delivery effects,
	/// the turn cost and visual feedback, and finally emits opApplyied.
	/// </summary>
	public bool ApplyOperation(Operation op, RectTransform view = null, bool isEvent = false)
	{
		var mainCanvas = scene.GetComponent<RectTransform>();
		if (!CheckRequirements(op, true, view))
		{
			return false;
		}

		// Static operations (purchases) and random events cost no turn.
		var deductTurn = !op.isStatic && !isEvent;

		var preExp = player.exp.Value;
		player.exp.Value += TransformExperience(op.exp);
		// A level-up happens synchronously inside the exp setter and lowers exp, so a smaller
		// value afterwards means at least one level-up.
		wasLevelUp = player.exp.Value < preExp;

		// Each stat change is a flat amount plus a percentage of the stat's max, spread at random
		// and clamped to 0..max; joy also gets its bonus through AddJoyWithBonuses.
		player.health.Value = Mathf.Clamp(player.health.Value + TransformResourceDelta(op.health + (op.healthPercent / 100f) * player.healthMax.Value), 0 ,player.healthMax.Value);
		AddJoyWithBonuses(TransformResourceDelta(op.joy     + (op.joyPercent / 100f) * player.joyMax.Value));
		player.knowledge.Value = Mathf.Clamp(player.knowledge.Value + TransformResourceDelta(op.knowledge + (op.knowledgePercent / 100f) * player.knowledgeMax.Value), 0 ,player.knowledgeMax.Value);

		if (op.priceSoft != 0)
		{
			player.SpendRubles(op.priceSoft, op.catType, op.name, op.isStatic ? RubleSpend.Static : RubleSpend.Item);
		}
		if (op.priceHard != 0)
		{
			player.SpendGold(op.priceHard, GoldSpend.PremiumItems, op.name, op.catType);
		}

		if (op.incomePercent != 0)
		{
			// Scales with current money: incomePercent -10 with 5000 rubles spends 500, and +10
			// gains 500.
			var gain = op.incomePercent / 100d * player.money.Value;
			if (gain > 0)
			{
				player.GainRubles((long)gain, RubleGain.Event, op.name);
			}
			else
			{
				player.SpendRubles((long)(-gain), ResourceType.Invalid, op.name, RubleSpend.Event);
			}
		}

		if (op.income != 0)
		{
			player.GainRubles(op.income, RubleGain.Job, op.name);
		}

		if (op.isStatic)
		{
			var item = player.items[op.id];
			item.bought.Value = true;

			// Passive income adds a job paying incomePassive every incomePassiveTimeInterval and
			// raises the salary total by that amount.
			if (op.incomePassive > 0)
			{
				var newJob = new JobInfo();
				newJob.daysToPay = op.incomePassiveTimeInterval;
				newJob.payAmmount = op.incomePassive;
				newJob.payInterval = op.incomePassiveTimeInterval;
				player.salary.Value += newJob.payAmmount;
				player.jobs.Add(op.id, newJob);
			}

			if (op.isItem)
			{
				// A purchase does not replace a premium selection in its category; owning the
				// penthouse keeps the gadget selection, and the penthouse itself is always
				// selected.
				var keepSelection = op.catType == ResourceType.Girls && player.selectedItems[op.catType].Value == "girl_premium"
						            || op.catType == ResourceType.Cars && player.selectedItems[op.catType].Value == "vehicles_premium"
						            || op.catType == ResourceType.Gadgets && (player.selectedItems[op.catType].Value == "gadgets_premium" || ownedItem("penthouse").Value);
				if (op.deliveryTime <= 0)
				{
					item.delivered.Value = true;
					if (!keepSelection || op.id == "penthouse")
						player.selectedItems[op.catType].Value = op.id;
				}
				else
				{
					//Объект доставлять
					item.StartDelivery(op, player);
					var disp = player.items[op.id].remainingTime.Subscribe((int val) =>
					{
						player.items[op.id].delivered.Value = val <= 0;
					});
					player.items[op.id].delivered.Subscribe((bool val) =>
					{
						if (val)
						{
							ShowWindowDelivery(op);
							disp.Dispose();
						}
					});
				}
			}
		}

		if (deductTurn)
		{
			player.turns.Value--;
		}

		var main = GameDataUtils.MainResource(op);
		scene.studentView.ShowActionParticles(main);

		// Counts actions per main stat; only Health, Joy and Knowledge have counters.
		if (player.persistent.restoreClicks.ContainsKey(main))
		{
			player.persistent.restoreClicks[main].Value++;
		}

		if (view != null)
		{
			if (view.GetComponent<ItemView>() != null)
			{
				scene.actionsView.PlayParticlesInCell(view);
			}
            else if (view.GetComponent<ActionView>() != null)
            {
    			// Action buttons can be disabled briefly after use, controlled by
    			// enableActionDelay.
    			if (enableActionDelay)
    			    view.GetComponent<ActionView>().DisableTemporary();
            }
		}

		player.opApplyied.OnNext(op);
		return true;
	}

	/// <summary>
	/// Pays the current speed-up price in gold and, for an item on delivery, moves boughtTime back
	/// by the remaining seconds so its countdown reaches zero; stats, exp and turns are untouched.
	/// </summary>
	public bool ApplySpeedUpOperation(Operation op, RectTransform view = null)
	{
		if (!CheckSpeedUp(op, true, view))
		{
			return false;
		}

		var speedUpProp = ItemState(op.id).currentSpeedUpProp;
		if (speedUpProp > 0)
		{
			player.SpendGold(speedUpProp, GoldSpend.SpeedUp, op.name, op.catType);
		}

		if (op.isItem)
		{
			var item = player.items[op.id];
			if (item.bought.Value && !item.delivered.Value)
			{
				var leftTime = 0;
				var disp = item.remainingTime.Subscribe((int val) =>
				{
					leftTime = val;
				});
				disp.Dispose();
				item.boughtTime = item.boughtTime - TimeSpan.FromSeconds(leftTime);
			}
		}

		var main = GameDataUtils.MainResource(op);
		scene.studentView.ShowActionParticles(main);

		if (player.persistent.restoreClicks.ContainsKey(main))
		{
			player.persistent.restoreClicks[main].Value++;
		}

		if (view != null)
		{
			if (view.GetComponent<ItemView>() != null)
			{
				scene.actionsView.PlayParticlesInCell(view);
			}
			else if (view.GetComponent<ActionView>() != null)
			{
				if (enableActionDelay)
					view.GetComponent<ActionView>().DisableTemporary();
			}
		}

		player.opApplyied.OnNext(op);
		return true;
	}

	public bool isPlayerAlive {
		get {
			// Alive while deathDoor is below deathDoorLimit; with limit 6, values 0 to 5 are
			// alive.
			return player.deathDoor.Value < deathDoorLimit;
		}
	}

	/// <summary>
	/// Health is checked first, then joy, then knowledge; the first low stat names the state.
	/// </summary>
	PlayerState pState()
	{
		var cause = PlayerState.Normal;

		if (player.health.Value <= player.healthMax.Value * deathCondition)
			cause = PlayerState.LowHealth;
		else if (player.joy.Value <= player.joyMax.Value * deathCondition)
			cause = PlayerState.LowJoy;
		else if (player.knowledge.Value <= player.knowledgeMax.Value * deathCondition)
			cause = PlayerState.LowKnowledge;
		
		return cause;
	}

	/// <summary>
	/// Each turn spent in a low state raises deathDoor and any normal turn resets it; values from 1
	/// to limit − 1 show the near-death window, and reaching the limit shows the death window.
	/// </summary>
	void SetupDeathConditions()
	{
		if (pState () == PlayerState.Normal)
			player.deathDoor.Value = 0;
		
		var failsDeathDoorCondition = turnsSpent.Select(_ => pState());
		playerConnections.add = failsDeathDoorCondition.Subscribe((PlayerState s) =>
		{
			if (s == PlayerState.Normal)
			{
				player.deathDoor.Value = 0;
			}
			else
			{
				player.deathDoor.Value++;
			}
		});

		playerConnections.add = player.deathDoor.Subscribe((int v) =>
		{
			if (v != 0 && v < deathDoorLimit)
			{
				Action<NearDeathWindow> onMaterialized = w => {
					w.resurect.Subscribe(_ => {
						if (Market().ApplyMarketItem(MarketController.restoreStatsItem))
						{
							w.GetComponent<PopupWindow>().Close();
						}
                    });
				};
				var win = scene.GetWindow<NearDeathWindow>("NearDeath", onMaterialized);
				// Shows the turns left before death: limit 6 with deathDoor 4 shows 2.
				win.Setup(pState (), deathDoorLimit - v);
				scene.ShowWindowInQueue(win.GetComponent<PopupWindow>());
			}
		});

		var realDeath = player.deathDoor
			.Where(v => v >= deathDoorLimit)
			.Select(_ => pState ());

		// Handled one frame later; if the stats have already recovered, LowHealth is reported as
		// the cause.
		playerConnections.add = realDeath.DelayFrame (1).Subscribe((PlayerState cause) =>
		{
			if (cause == PlayerState.Normal)
			{
				Debug.LogWarning("normal plaer state on death");
				cause = PlayerState.LowHealth;
			}

			player.died.OnNext(cause);
			Action<DeathWindow> materialized = delegate(DeathWindow death) 
			{
				death.selected_button.Subscribe(mItem => 
                {
                    Market().ApplyMarketItem(mItem);
                    // Windows close only if, after the market item is applied, deathDoor is below
                    // deathDoorLimit again.
                    if (isPlayerAlive)
					scene.CloseAllWindows();
                });

				// New game button
				death.death_button.Subscribe (_ => {
					StartNewGame();
					scene.CloseAllWindows();
				});
			};
			var death = scene.DeathWindow(materialized);
			death.Setup(cause);
			scene.ShowWindow(death.GetComponent<PopupWindow>());
		});
	}

	// Настроение студента
	void SetupEmotionsConditions()
	{
        // The face is bad when any stat is at or below 20% of its max and good only when all are
        // at least 60%; with maxima of 100, stats 70, 65 and 15 give bad. The maxima are read when
        // a stat changes, not watched.
        player.health.CombineLatest(player.joy, player.knowledge, 
             (health, joy, knowledge) => new {health, joy, knowledge})
        .Subscribe(obj =>
		{
			var emotion = StudentView.Emotions.Normal;
            if (obj.health <= player.healthMax.Value*0.2f || obj.joy <= player.joyMax.Value*0.2f || obj.knowledge <= player.knowledgeMax.Value*0.2f)
            {
                emotion = StudentView.Emotions.Bad;
            }
            else if (obj.health >= player.healthMax.Value*0.6f && obj.joy >= player.joyMax.Value*0.6f && obj.knowledge >= player.knowledgeMax.Value*0.6f)
            {
               emotion = StudentView.Emotions.Good;
            }
			scene.studentView.SetupEmotions(emotion);
		});
	}

	void SetupTurnCounting()
	{
		// Pairs each turns value with the next: 200 then 199 emits 1, while restores (199 then
		// 200) give negatives and are filtered out.
		turnsSpent = player.turns
			.Buffer(2, 1)
			.Select(vals => vals[0] - vals[1])
			.Where(t => t > 0);

		// Stopping the previous coroutine keeps a single turn timer running after each new game.
		if (currentTurnCounting != null)
			StopCoroutine(currentTurnCounting);
		currentTurnCounting = StartCoroutine(CheckTurnsTimer());
	}

	void SetupStatRestorWithTime()
	{
		if (currentStatRestore != null)
			StopCoroutine(currentStatRestore);
		currentStatRestore = StartCoroutine(CheckStatTimer());
	}

	Coroutine currentTurnCounting;
	Coroutine currentStatRestore;
	private IObservable<int> turnsSpent;

	/// <summary>
	/// Grants one turn per full interval since lastTurnTick. When the remote time check succeeds
	/// and an anchor exists, the remote elapsed time decides the count: local 300 s (10 cycles at
	/// 30) against remote 60 s moves lastTurnTick forward by 240 and grants 2 turns.
	/// </summary>
	IEnumerator CheckTurnsTimer()
	{
		while (true)
		{
			var timeDiff = DateTime.Now - player.lastTurnTick;
			double secs = timeDiff.TotalSeconds;
			int cycles = Mathf.FloorToInt ((float)secs / turnRestoreInterval);
			if (cycles > 0)
			{
				var request = new WWW ("http://garraren.com/time.php");

				yield return request;
				if (request.error == null && request.text != null) 
				{
					try
					{
						// The response is parsed as an integer and used in the same seconds unit
						// as turnRestoreInterval.
						var remoteTime = int.Parse (request.text);
						if (player.lastTurnTickServer != 0) 
						{
							var remoteDiff = remoteTime - player.lastTurnTickServer;
							var remoteCycles = remoteDiff / (int)turnRestoreInterval;
							if (remoteCycles != cycles) 
							{
								player.lastTurnTick += TimeSpan.FromSeconds (secs - remoteDiff);
							}
							cycles = remoteCycles;
							if (cycles > 0) 
							{
								player.lastTurnTickServer += (int)turnRestoreInterval * cycles;
							}
						}
						else
						{
							// First contact with the server: set the remote anchor so that it
							// stands as far behind the remote time as lastTurnTick stands behind
							// the local clock, then advance it by the cycles granted, as
							// lastTurnTick advances below.
							player.lastTurnTickServer = -(int)(DateTime.Now - player.lastTurnTick).TotalSeconds + remoteTime;
							player.lastTurnTickServer += (int)turnRestoreInterval * cycles;
						}
					}
					catch (Exception e) 
					{
						Debug.Log (e.Message);
						// Any failure clears the remote anchor, and the local count of cycles is
						// used for this round.
						player.lastTurnTickServer = 0;
					}
				} 
				else
				{
					player.lastTurnTickServer = 0;	
				}

				player.lastTurnTick += TimeSpan.FromSeconds (cycles * turnRestoreInterval);
				var newVal = player.turns.Value + cycles;
				// Turns come back up to playerTurnsMax; turns already above it (a new player's 400)
				// stay as they are.
				if (player.turns.Value < playerTurnsMax)
				{
					player.turns.Value = Math.Min(newVal, playerTurnsMax);
				}
			}
			yield return new WaitForSeconds (0.2f);
		}
	}

	/// <summary>
	/// Every 2.3 s, restores each stat for the time since the last tick; lastStatTick advances even
	/// while the player is dead, so that time is never credited afterward.
	/// </summary>
	IEnumerator CheckStatTimer()
	{
		while (true)
		{
			var prev = player.lastStatTick;
			var now = DateTime.Now;
			var secs = (now - prev).TotalSeconds;
			player.lastStatTick = now;

			if (isPlayerAlive)
			{
				player.health.Value = CalculateStateRestore(
                    player.health.Value, player.healthMax.Value, secs);
				player.joy.Value = CalculateStateRestore(
                    player.joy.Value, player.joyMax.Value, secs);
				player.knowledge.Value = CalculateStateRestore(
                    player.knowledge.Value, player.knowledgeMax.Value, secs);
			}

			yield return new WaitForSeconds (2.3f);
		}
	}

	/// <summary>
	/// Zero stays zero and values at or above the cap stay as they are; otherwise max × seconds /
	/// secsToFillStats is added up to the cap. With max 100 and current 30, 720 s gives 40, and
	/// 7200 s stops at 75. More than 10,000,000 s fills to the full max.
	/// </summary>
	float CalculateStateRestore(float current, float maxValue, double secsPassed)
	{
		if (current == 0) return current; // no # restore
		if (current >= maxValue * maxRestoreMultiplier) return current; // no restore

		if (secsPassed > 10000000)
		{
			return maxValue;
		}
		return Mathf.Min(maxValue * maxRestoreMultiplier, 
                current + maxValue * (float)secsPassed / secsToFillStats);
	}

	void SetupJobsSalariesAndEvents()
	{
		// Runs two frames after each turn spend: pays the salary plus the business bonus (1000
		// with 0.05 pays 1050), lowers the event cooldown and may start a random event.
		turnsSpent.DelayFrame (2).Subscribe ((int t) =>
		{
			long salary = player.salary.Value;
			if (salary > 0)
			{
				player.GainRubles(salary + (long)(salary * player.bonuses.moneyBusinessBonus), RubleGain.Salary, "total");
			}
			player.eventCooldown--;
			// The event chance is 6% up to level 20, 4.5% for levels 21 to 30 and 3% above 30.
			float eventChance = 0.06f;
			if (player.level.Value > 30)
			{
				eventChance = 0.03f;
			}
			else if (player.level.Value > 20)
			{
				eventChance = 0.045f;	
			}
			// No event happens at level 1, on a turn that caused a level-up, or within 4 turn
			// spends of the last event.
			if (player.eventCooldown <= 0 
				&& UnityEngine.Random.value <= eventChance 
				&& player.level.Value > 1
				&& !wasLevelUp)
			{
				player.eventCooldown = 4;
				EventOccured();
			}
			wasLevelUp = false;
		});

		playerConnections.add = player.salary.Select(s => s > 0).Subscribe((bool active) =>
		{
			scene.studentView.salaryControl.gameObject.SetActive(active);
		});
		playerConnections.add = player.salary.Subscribe((val) =>
		{
			scene.studentView.salaryControl.salary = val;
		});
	}

	/// <summary>
	/// Reads the current values directly instead of the lock table: the level is checked against
	/// levelReq and, when levelReqMax is non-zero, against that too, and every required item must
	/// be owned.
	/// </summary>
	bool FastIsAvailable(Operation op)
	{
		if (player.level.Value < op.levelReq 
			|| (op.levelReqMax != 0 
				&& player.level.Value > op.levelReqMax))
		{
			return false;
		}
		foreach (var req in op.itemReq)
		{
			if (!ownedItem(req).Value)
			{
				return false;
			}
		}
		return true;
	}

	List<Operation> availableEvents = new List<Operation>();

	/// <summary>
	/// Picks one available event at random and applies it as an event, which costs no turn, then
	/// queues its window.
	/// </summary>
	void EventOccured()
	{
		availableEvents.Clear();
		foreach (var ev in gameStatic.events)
		{
			if (FastIsAvailable(ev))
			{
				availableEvents.Add(ev);
			}
		}
		if (availableEvents.Count == 0)
			return;

		var eventIdx = UnityEngine.Random.Range(0, availableEvents.Count);
		var occured = availableEvents[eventIdx];
		ApplyOperation(occured, null, true);
		player.eventOccured.OnNext(occured);

		var window = scene.EventWindow();
		window.SetupTo(occured);

		scene.ShowWindowInQueue(window.GetComponent<PopupWindow>());
	}

    public void RestoreCharacter()
    {
		player.health.Value = player.healthMax.Value;
	    player.joy.Value    = player.joyMax.Value;
	    player.knowledge.Value = player.knowledgeMax.Value;
    }

    /// <summary>
    /// Each true value adds the bonus again; LoadSavedPlayer resets bonuses to start from zero.
    /// Owning both the dog and the cat premium gives joyBonus 0.4.
    /// </summary>
    public void InitBonusGain()
	{
		ownedItem("girl_premium").Subscribe((haveIt) => { player.bonuses.expBonus += haveIt ? 0.1f : 0f; });
		ownedItem("gadgets_premium").Subscribe((haveIt) => { player.bonuses.moneyBusinessBonus += haveIt ? 0.05f : 0f; });
		ownedItem("vehicles_premium").Subscribe((haveIt) => { player.bonuses.moneyWorkBonus += haveIt ? 0.05f : 0f; });
		ownedItem("dog_premium").Subscribe((haveIt) => { player.bonuses.joyBonus += haveIt ? 0.2f : 0f; });
		ownedItem("cat_premium").Subscribe((haveIt) => { player.bonuses.joyBonus += haveIt ? 0.2f : 0f; });
	}

	public void InitStatistics()
	{
		// Adds every value money.diff emits to the persistent moneyGain total.
		player.money.diff.Subscribe((long val) => { player.persistent.moneyGain.Value += val; });
	}

	/// <summary>
	/// Only gains get the joy bonus: +10 with bonus 0.2 adds 12, while losses apply unchanged; the
	/// result is clamped to 0..joyMax.
	/// </summary>
	public void AddJoyWithBonuses(float value)
	{
		if (value > 0)
		{
			value = value * (1.0f+player.bonuses.joyBonus);
		}
		player.joy.Value = Mathf.Clamp(player.joy.Value + value, 0, player.joyMax.Value);
	}
}
#pragma warning restore 0660
