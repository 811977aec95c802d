/// <summary>
/// Record of one ruble gain: its amount, source kind and name.
/// </summary>
public class RubleGainInfo
{
	public long amount;
	public RubleGain type;
	public string name;
}
