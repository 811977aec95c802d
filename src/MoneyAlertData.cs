using System.Collections.Generic;
using UniRx;

/// <summary>
/// "Enough money to buy something" flags per main tab that sells static items; SceneController
/// subscribes to every entry right after construction.
/// </summary>
public class MoneyAlertData
{
	public Dictionary<ResourceType, ReactiveProperty<bool>> catData = new Dictionary<ResourceType, ReactiveProperty<bool>>();

	public MoneyAlertData()
	{
		var cats = new[] { ResourceType.Business, ResourceType.Money, ResourceType.Clothes, ResourceType.Girls,
			ResourceType.Gadgets, ResourceType.Cars, ResourceType.PremiumShop };
		foreach (var cat in cats)
		{
			catData[cat] = new ReactiveProperty<bool>();
		}
	}
}
