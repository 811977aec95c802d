// Stand-in for Localytics (LocalyticsUnity): takes sessions, dimensions, attributes and events, keeps the event names and prints everything; never throws.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LocalyticsUnity
{
	public static class Localytics
	{
		public enum ProfileScope
		{
			Application
		}

		public static event Action<bool, bool, bool> OnLocalyticsSessionWillOpen;
		public static event Action<bool, bool, bool> OnLocalyticsSessionDidOpen;
		public static event Action OnLocalyticsSessionWillClose;

		public static long SessionTimeoutInterval;
		public static bool PushDisabled;
		public static bool TestModeEnabled;

		/// <summary>Names of the events tagged so far, oldest first.</summary>
		public static readonly List<string> taggedEvents = new List<string>();

		static bool opened;

		// A new start of the app (Engine.Reset) has no listeners yet.
		internal static void Forget()
		{
			OnLocalyticsSessionWillOpen = null;
			OnLocalyticsSessionDidOpen = null;
			OnLocalyticsSessionWillClose = null;
		}

		public static void RegisterForMessagingEvents()
		{
		}

		public static void RegisterForAnalyticsEvents()
		{
		}

		/// <summary>The SDK reports the opened session later, from its own thread (two frame events here).</summary>
		public static void OpenSession()
		{
			var isFirst = !opened;
			opened = true;
			Debug.Log("Localytics: open session");
			Later.Run(() => {
				OnLocalyticsSessionWillOpen?.Invoke(isFirst, false, !isFirst);
				OnLocalyticsSessionDidOpen?.Invoke(isFirst, false, !isFirst);
			}, 2);
		}

		public static void SetCustomDimension(int dimension, string value)
		{
			Debug.Log("Localytics: dimension " + dimension + " = " + value);
		}

		public static void SetProfileAttribute(string attributeName, string attributeValue, ProfileScope scope)
		{
			Debug.Log("Localytics: profile " + scope + " " + attributeName + " = " + attributeValue);
		}

		public static void TagEvent(string eventName, Dictionary<string, string> attributes, long customerValueIncrease)
		{
			taggedEvents.Add(eventName);
			var attrs = attributes == null ? "" : string.Join(" ", attributes.Select(a => a.Key + ":" + a.Value));
			Debug.Log("Localytics: event " + eventName + " " + attrs + (customerValueIncrease != 0 ? " value:" + customerValueIncrease : ""));
		}
	}
}
