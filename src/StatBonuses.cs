/*
 * Four serializable float bonuses: experience, business money, work money and joy.
 */
using System;

[Serializable]
public class StatBonuses
{
	public float expBonus;
	public float moneyBusinessBonus;
	public float moneyWorkBonus;
	public float joyBonus;
}
