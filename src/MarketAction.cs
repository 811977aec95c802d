// Starts at 1: an empty MarketItem (the fallback of MarketController.FindItemWithPredicate) must not
// count as BuyGold, which needs a store item.
public enum MarketAction
{
	BuyGold = 1,
	BuyMoney,
	BuyNow,
	GiveGold,
	AdsMovie,
	AppBoardInstall,
	RestoreCharacter,
	ResurectCharacter
}
