/// <summary>
/// Record pushed by PlayerData.GainGold: amount, source and an optional name.
/// </summary>
public class GoldGainInfo
{
	public long ammount;
	public GoldGain type;
	public string name;
}
