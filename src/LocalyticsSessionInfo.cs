/*
 * Serializable session snapshot: times, level, clicks per category, starting ruble and gold
 * balances, and their gains and losses.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class LocalyticsSessionInfo
{
	public DateTime start;
	public DateTime lastPauseTime;
	public int playerLevel;
	public Dictionary<ResourceType, int> catActionClicks;
	public long rubleStart;
	public long goldStart;
	public long rublePlus;
	public long rubleMinus;
	public long goldPlus;
	public long goldMinus;
}
