// Stand-in for AdMob (GoogleMobileAds.Api): requests fill unless a test sets InterstitialAd.testFailsToLoad; a banner loads and shows (and loads again every BannerView.testRefreshFrames frames when a test sets it), an interstitial loads, opens and closes, events on later frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		internal readonly List<string> keywords = new List<string>();

		public class Builder
		{
			readonly AdRequest request = new AdRequest();

			public Builder AddTestDevice(string deviceId)
			{
				return this;
			}

			public Builder AddKeyword(string keyword)
			{
				request.keywords.Add(keyword);
				return this;
			}

			public AdRequest Build()
			{
				return request;
			}
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class AdSize
	{
		public static readonly AdSize SmartBanner = new AdSize();
	}

	public enum AdPosition
	{
		Bottom
	}

	public class BannerView
	{
		public event EventHandler<EventArgs> AdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
		public event EventHandler<EventArgs> AdOpened;
		public event EventHandler<EventArgs> AdClosing;
		public event EventHandler<EventArgs> AdClosed;
		public event EventHandler<EventArgs> AdLeftApplication;

		readonly string adUnitId;
		readonly AdPosition position;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			this.adUnitId = adUnitId;
			this.position = position;
		}

		/// <summary>A test sets it: the banner loads again (AdMob's refresh) that many frames after each load.</summary>
		public static int testRefreshFrames;

		public void LoadAd(AdRequest request)
		{
			Debug.Log("AdMob: banner " + adUnitId + " loading, keywords " + string.Join(",", request.keywords));
			Later.Run(Loaded);
		}

		void Loaded()
		{
			AdLoaded?.Invoke(this, EventArgs.Empty);
			if (testRefreshFrames > 0)
				Later.Run(Loaded, testRefreshFrames);
		}

		public void Show()
		{
			Debug.Log("AdMob: banner shown at " + position);
		}

		public void Hide()
		{
			Debug.Log("AdMob: banner hidden");
		}
	}

	public class InterstitialAd
	{
		public event EventHandler<EventArgs> AdOpened;
		public event EventHandler<EventArgs> AdClosed;
		public event EventHandler<EventArgs> AdLeftApplication;
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;

		/// <summary>A test sets it: every interstitial request fails to load (no fill).</summary>
		public static bool testFailsToLoad;

		readonly string adUnitId;
		bool loaded;
		bool destroyed;

		public InterstitialAd(string adUnitId)
		{
			this.adUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request)
		{
			Debug.Log("AdMob: interstitial " + adUnitId + " loading");
			if (testFailsToLoad)
				Later.Run(() => AdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" }));
			else
				Later.Run(() => loaded = !destroyed);
		}

		public bool IsLoaded()
		{
			return loaded;
		}

		/// <summary>Opens the loaded ad; the user closes it without clicking. An interstitial shows once.</summary>
		public void Show()
		{
			if (!loaded) return;
			loaded = false;
			Debug.Log("AdMob: interstitial shown");
			Later.Run(() => AdOpened?.Invoke(this, EventArgs.Empty));
			Later.Run(() => AdClosed?.Invoke(this, EventArgs.Empty), 2);
		}

		public void Destroy()
		{
			destroyed = true;
			loaded = false;
		}
	}
}
