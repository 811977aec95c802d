/*
 * Holds the player's reactive state. The constructor takes the stat maxima from catalogue level 1,
 * or 100 each, and fills every stat to its maximum. Construction and deserialization both end in
 * CreateUnsaved, which rebuilds the clock, alert flags, lock table and event subjects. The Gain
 * and Spend methods change a balance first and then push a record on the matching subject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UniRx;

/// <summary>
/// Everything about the player that is saved (PersistentData, BinaryFormatter). A new instance is a
/// complete new player; events and the operation locks are not saved and are made again on load.
/// </summary>
[Serializable]
public class PlayerData
{
	// Stat maxima when the catalogue's level 1 is not at hand.
	const float defaultStatMax = 100;

	public PlayerStaticData persistent = new PlayerStaticData();
	/// <summary>
	/// Each ItemData's timer fields are NonSerialized, so after a load every entry needs
	/// ItemData.Init again before remainingTime is used.
	/// </summary>
	public Dictionary<string, ItemData> items = new Dictionary<string, ItemData>();
	public StatBonuses bonuses = new StatBonuses();
	// Consecutive turns spent with a stat near zero.
	[OptionalField]
	public ReactiveProperty<int> deathDoor = new ReactiveProperty<int>();
	// The clock behind ItemData.remainingTime, set by GameController every 0.2 s.
	[NonSerialized]
	public ReactiveProperty<DateTime> gameTime;

	public ReactiveProperty<bool> stockActive = new ReactiveProperty<bool>(false);
	public ReactiveProperty<DateTime> stockTimer = new ReactiveProperty<DateTime>();
	public ReactiveProperty<int> stockCurrent = new ReactiveProperty<int>(0);
	public ReactiveProperty<bool> stockPurchased = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> stockFirstRun = new ReactiveProperty<bool>(true);
	public ReactiveProperty<int> rateUsNotifyCount = new ReactiveProperty<int>();

	public ReactiveProperty<int> level = new ReactiveProperty<int>(1);
	public ReactiveProperty<int> exp = new ReactiveProperty<int>();
	/// <summary>
	/// The stats and their maxima get their values in the constructor, not here.
	/// </summary>
	public ReactiveProperty<float> health;
	public ReactiveProperty<float> joy;
	public ReactiveProperty<float> knowledge;
	public ReactiveProperty<float> healthMax;
	public ReactiveProperty<float> joyMax;
	public ReactiveProperty<float> knowledgeMax;
	public MoneyProperty money = new MoneyProperty();
	public ReactiveProperty<long> hardMoney = new ReactiveProperty<long>();

	/// <summary>
	/// A new player starts with the full GameController.playerTurnsMax.
	/// </summary>
	public ReactiveProperty<int> turns = new ReactiveProperty<int>(GameController.playerTurnsMax);
	/// <summary>
	/// Creation time for a new player. A loaded save keeps its stored value, because
	/// BinaryFormatter runs no field initializers.
	/// </summary>
	public DateTime lastTurnTick = DateTime.Now;
	public int lastTurnTickServer;
	public DateTime lastStatTick;
	public int eventCooldown;

	public ReactiveProperty<long> salary = new ReactiveProperty<long>();
	public Dictionary<string, JobInfo> jobs = new Dictionary<string, JobInfo>();
	public Dictionary<ResourceType, ReactiveProperty<string>> selectedItems = new Dictionary<ResourceType, ReactiveProperty<string>>();

	public AlertData alerts = new AlertData();
	/// <summary>
	/// Rebuilt by CreateUnsaved, so each load starts with every money alert flag false.
	/// </summary>
	[NonSerialized]
	public MoneyAlertData moneyAlerts;
	// Operation -> OperationLockInfo.
	[NonSerialized]
	public Hashtable operationLock;

	public ReactiveProperty<DateTime> lastAdsVideoWindowUse = new ReactiveProperty<DateTime>();
	public ReactiveProperty<DateTime> lastAdsVideoUse = new ReactiveProperty<DateTime>();
	public VKData vkData = new VKData();
	public ReactiveProperty<long> dssdkBonusGold = new ReactiveProperty<long>();
	[NonSerialized]
	public ReactiveProperty<DSSDK.DSInitType> statusdssdk;

	/// <summary>
	/// None of these subjects is saved: each new or loaded instance has fresh ones, and subscribers
	/// must subscribe again.
	/// </summary>
	[NonSerialized] public Subject<Operation> eventOccured;
	[NonSerialized] public Subject<Operation> opApplyied;
	[NonSerialized] public Subject<RubleGainInfo> rubleGain;
	[NonSerialized] public Subject<RubleSpendInfo> rubleSpent;
	[NonSerialized] public Subject<GoldGainInfo> goldGain;
	[NonSerialized] public Subject<GoldSpendInfo> goldSpent;
	[NonSerialized] public Subject<MarketItem> marketItemApplied;
	[NonSerialized] public Subject<PlayerState> died;
	[NonSerialized] public Subject<DSEvent> dcEvent;

	public PlayerData()
	{
		// Stays null when GameController or its catalogue is not ready, which selects
		// defaultStatMax.
		LevelDescritor first = null;
		var gc = GameController.instance;
		// Lets a PlayerData be built before GameController or its catalogue exists.
		if (gc != null && gc.gameStatic != null && gc.gameStatic.levels != null)
		{
			// A missing level 1 leaves first null, so every maximum becomes 100.
			gc.gameStatic.levels.TryGetValue(1, out first);
		}
		healthMax = new ReactiveProperty<float>(first != null ? first.healthMax : defaultStatMax);
		joyMax = new ReactiveProperty<float>(first != null ? first.joyMax : defaultStatMax);
		knowledgeMax = new ReactiveProperty<float>(first != null ? first.knowledgeMax : defaultStatMax);
		// Stats start full: if level 1 has healthMax 120, health starts at 120.
		health = new ReactiveProperty<float>(healthMax.Value);
		joy = new ReactiveProperty<float>(joyMax.Value);
		knowledge = new ReactiveProperty<float>(knowledgeMax.Value);

		// Gives the unsaved members their first values; a loaded save reaches CreateUnsaved
		// through OnDeserialized instead.
		CreateUnsaved();
	}

	/// <summary>
	/// BinaryFormatter runs neither this constructor nor the field initializers. This hook
	/// therefore fills fields that older saves lack and rebuilds everything NonSerialized.
	/// </summary>
	[OnDeserialized]
	void OnDeserialized(StreamingContext context)
	{
		// deathDoor is an OptionalField, so a save without it leaves it null here.
		if (deathDoor == null)
		{
			deathDoor = new ReactiveProperty<int>();
		}
		// A save from before VK has none.
		if (vkData == null)
		{
			vkData = new VKData();
		}
		// Deserialization leaves every NonSerialized member null until this call.
		CreateUnsaved();
	}

	void CreateUnsaved()
	{
		// Starts at the moment of creation or load.
		gameTime = new ReactiveProperty<DateTime>(DateTime.Now);
		moneyAlerts = new MoneyAlertData();
		operationLock = new Hashtable();
		statusdssdk = new ReactiveProperty<DSSDK.DSInitType>();
		eventOccured = new Subject<Operation>();
		opApplyied = new Subject<Operation>();
		rubleGain = new Subject<RubleGainInfo>();
		rubleSpent = new Subject<RubleSpendInfo>();
		goldGain = new Subject<GoldGainInfo>();
		goldSpent = new Subject<GoldSpendInfo>();
		marketItemApplied = new Subject<MarketItem>();
		died = new Subject<PlayerState>();
		dcEvent = new Subject<DSEvent>();
	}

	// Every caller passes 0 as the third argument; it is not used.
	public void GainGold(long amount, GoldGain type, long unused = 0, string name = null)
	{
		// The balance changes before the event, so goldGain subscribers read the new hardMoney.
		hardMoney.Value += amount;
		goldGain.OnNext(new GoldGainInfo { ammount = amount, type = type, name = name });
	}

	public void SpendGold(long amount, GoldSpend type, string name, ResourceType cat)
	{
		// Subtracts without a check, so any test for enough gold belongs to the caller.
		hardMoney.Value -= amount;
		goldSpent.OnNext(new GoldSpendInfo { ammount = amount, type = type, name = name, cat = cat });
	}

	public void GainRubles(long amount, RubleGain type, string name)
	{
		// money is a MoneyProperty, so this rise also comes out of money.diff.
		money.Value += amount;
		rubleGain.OnNext(new RubleGainInfo { amount = amount, type = type, name = name });
	}

	public void SpendRubles(long amount, ResourceType cat, string name, RubleSpend type)
	{
		// A decrease, which money.diff leaves out.
		money.Value -= amount;
		rubleSpent.OnNext(new RubleSpendInfo { amount = amount, type = type, name = name, cat = cat });
	}
}
