/*
 * Value key pairing a main category with a sub-tab index; == and Equals compare both fields, which
 * AlertData.subData lookups rely on.
 */
using System;

[Serializable]
public struct NavInfo
{
	public ResourceType mainType;
	public int subIndex;

	public NavInfo(ResourceType main, int sub = 0)
	{
		mainType = main;
		subIndex = sub;
	}

	public override bool Equals(object obj)
	{
		return obj is NavInfo && this == (NavInfo)obj;
	}

	public override int GetHashCode()
	{
		// E.g. enum value 2 with subIndex 3 hashes to 65.
		return (int)mainType * 31 + subIndex;
	}

	public static bool operator ==(NavInfo a, NavInfo b)
	{
		return a.mainType == b.mainType && a.subIndex == b.subIndex;
	}

	public static bool operator !=(NavInfo a, NavInfo b)
	{
		return !(a == b);
	}
}
