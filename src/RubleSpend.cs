/// <summary>
/// Enumerates the four kinds a ruble spend can be tagged with.
/// </summary>
public enum RubleSpend
{
	Action,
	Item,
	Event,
	Static
}
