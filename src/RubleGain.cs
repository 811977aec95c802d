/// <summary>
/// Enumerates the four sources a ruble gain can be tagged with.
/// </summary>
public enum RubleGain
{
	Gold,
	Job,
	Salary,
	Event
}
