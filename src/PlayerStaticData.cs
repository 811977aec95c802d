using System;
using System.Collections.Generic;
using UniRx;

/// <summary>
/// The part of the player that survives a new game.
/// </summary>
[Serializable]
public class PlayerStaticData
{
	public bool firstTime = true;
	public ReactiveProperty<int> tutorialStep = new ReactiveProperty<int>();
	public bool inappPurchased;
	public ReactiveProperty<bool> goodCustomer = new ReactiveProperty<bool>();
	public DateTime lastShopActivity;
	public Dictionary<ResourceType, ReactiveProperty<int>> restoreClicks;
	// Total rubles gained (GameController.InitStatistics).
	public ReactiveProperty<long> moneyGain = new ReactiveProperty<long>();
	public Dictionary<string, bool> reportedAchievements;
	public LocalyticsData localyticsCachedData;
	public bool appsflyerEventSent;
}
