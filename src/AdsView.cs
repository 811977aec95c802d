/*
 * Attaches to an AdMob banner and sizes this node's DynamicHeightNode from it. adActive sets the
 * height: the banner height when true, 0 when false. A load sets it true, while a load failure or
 * Hide sets it false. After Hide, later loads are ignored and the banner stays down.
 */
using GoogleMobileAds.Api;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class AdsView : MonoBehaviour {

	private BannerView bannerView;
	private ReactiveProperty<bool> adActive = new ReactiveProperty<bool>(false);
	private bool hidden;

	public void SetBannerView(BannerView view) {
		bannerView = view;
		view.AdLoaded += (object sender, EventArgs args) => {
			if (hidden) {
				return;
			}
			GetComponent<DynamicHeightNode>().height = GetDynamicHeight();
			bannerView.Show();
			adActive.Value = true;
			Debug.Log("AdLoaded");
		};
		view.AdFailedToLoad += (object sender, AdFailedToLoadEventArgs args) => {
			Debug.Log("AdFailedToLoad: " + args.Message);
			adActive.Value = false;
			bannerView.Hide();
		};
		view.AdOpened += (object sender, EventArgs args) => {
			Debug.Log("AdOpened");
		};
		view.AdClosing += (object sender, EventArgs args) => {
			Debug.Log("AdClosing");
		};
		view.AdClosed += (object sender, EventArgs args) => {
			Debug.Log("AdClosed");
		};
		view.AdLeftApplication += (object sender, EventArgs args) => {
			Debug.Log("AdLeftApplication");
		};
		// The subscription fires at once with false, so the node's height is 0 until the first
		// load.
		adActive.Subscribe(act => {
			GetComponent<DynamicHeightNode>().height = act ? GetDynamicHeight() : 0;
		});
	}

	/// <summary>
	/// Requires SetBannerView to have been called first. The banner stays hidden when it loads again.
	/// </summary>
	public void Hide() {
		hidden = true;
		bannerView.Hide();
		adActive.Value = false;
	}

	/// <summary>
	/// Returns a fixed fraction of 1080, chosen from the long side over the short side. 1920x1080
	/// gives 1.78 ≥ 1.5, so 0.1388889 × 1080 = 150; 1024x768 gives 1.33, so 0.15625 × 1080 =
	/// 168.75. The diagonal and dip values only feed the log.
	/// </summary>
	private float GetDynamicHeight() {
		var size = Mathf.Sqrt(Mathf.Pow(Screen.height, 2) + Mathf.Pow(Screen.width, 2)) / Screen.dpi;
		bool adsAboveScreenSize = size >= 6f;
		var dip = Screen.dpi / 160;
		Debug.Log("dip value :" + dip);
		var aspect = 0.15625f;
		var screenAspect = ((float) Screen.height) / Screen.width;
		if (screenAspect < 1f) {
			screenAspect = 1f / screenAspect;
		}
		Debug.Log("realScreenAspect : " + screenAspect);
		if (screenAspect >= 1.5f) {
			aspect = 0.1388889f;
		} else {
			aspect = 0.15625f;
		}
		Debug.Log("aspect chosen: " + aspect);
		var adsHeight = aspect * 1080f;
		Debug.Log("ads height: " + adsHeight);
		Debug.Log("screen size: " + size);
		return adsHeight;
	}
}
