/// <summary>
/// Record of one ruble spend: amount, kind, name and resource category.
/// </summary>
public class RubleSpendInfo
{
	public long amount;
	public RubleSpend type;
	public string name;
	public ResourceType cat;
}
