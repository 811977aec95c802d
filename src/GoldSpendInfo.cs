/// <summary>
/// Record pushed by PlayerData.SpendGold: amount, reason, name and category charged.
/// </summary>
public class GoldSpendInfo
{
	public long ammount;
	public GoldSpend type;
	public string name;
	public ResourceType cat;
}
