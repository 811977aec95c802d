/// <summary>
/// Condition of the player; NearDeathWindow picks its message by the Low value.
/// </summary>
public enum PlayerState
{
	Normal,
	LowHealth,
	LowJoy,
	LowKnowledge
}
