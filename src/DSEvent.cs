/// <summary>
/// Named payload of the events pushed on PlayerData.dcEvent.
/// </summary>
public class DSEvent
{
	public string name;
}
