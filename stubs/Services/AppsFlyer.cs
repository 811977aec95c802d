// Stand-in for the AppsFlyer SDK: prints what it is told.
using UnityEngine;

public static class AppsFlyer
{
	public static void setAppsFlyerKey(string key)
	{
		Debug.Log("AppsFlyer: key set");
	}

	public static void setAppID(string appId)
	{
		Debug.Log("AppsFlyer: app id " + appId);
	}

	public static void setCollectIMEI(bool shouldCollect)
	{
		Debug.Log("AppsFlyer: collect IMEI " + shouldCollect);
	}

	public static void setCollectAndroidID(bool shouldCollect)
	{
		Debug.Log("AppsFlyer: collect Android ID " + shouldCollect);
	}

	public static void trackAppLaunch()
	{
		Debug.Log("AppsFlyer: app launch");
	}

	/// <summary>
	/// Only logged here; the real SDK sends the event to AppsFlyer.
	/// </summary>
	public static void trackEvent(string eventName, string eventValue)
	{
		Debug.Log("AppsFlyer: event " + eventName + " " + eventValue);
	}
}
