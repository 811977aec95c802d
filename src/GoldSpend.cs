/// <summary>
/// Reasons for spending gold, sent as GoldSpendInfo.type by PlayerData.SpendGold.
/// </summary>
public enum GoldSpend
{
	PremiumItems,
	Stats,
	Death,
	Rubles,
	BuyNowWithCat,
	SpeedUp
}
