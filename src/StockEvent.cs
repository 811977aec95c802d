/// <summary>
/// Enumerates two stock events: a stock started, or a stock purchased.
/// </summary>
public enum StockEvent
{
	StockStarted,
	StockPurchased
}
