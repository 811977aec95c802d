/*
 * Drives the game's ads. Start initializes Unity Ads and the Fyber offer wall, keeps a bottom
 * AdMob banner in step with the player's goodCustomer flag, and starts an endless coroutine that
 * alternates AdMob interstitials with Unity Ads videos. Outcomes are published through the UniRx
 * subjects videoShow, admobResult and offerWallGoldGain for other code to subscribe to. Update
 * counts the idle time since the last touch or mouse press, and both interstitial paths wait for 5
 * idle seconds before showing. Offer wall currency is credited to the player when a coin-delta
 * request succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GoogleMobileAds.Api;
using UnityEngine.Advertisements;
using SponsorPay;

public class AdsManager : MonoBehaviour {

	public GameObject bottomAdsNode;
	public GameController gc;
	[NonSerialized]public SponsorPayPlugin fyber;
	public Text fyberText;

	/// <summary>
	/// Carries the Unity Ads result with a flag that is true for the rewarded video from
	/// ShowAdsMovie and false for the periodic interstitial video.
	/// </summary>
	public Subject<Tuple<ShowResult, bool>> videoShow = new Subject<Tuple<ShowResult, bool>>();
	public enum OguryResult {
		Shown,
		NotFound
	}
	public Subject<OguryResult> oguryAction = new Subject<OguryResult>();
	public enum AdmobInterstitialResult {
		Clicked,
		NonClicked,
		Failed,
		Started
	}
	/// <summary>
	/// Started is sent just before Show, Clicked when the ad leaves the app, NonClicked on a close
	/// without a click, and Failed on a load failure while the network is reachable.
	/// </summary>
	public Subject<AdmobInterstitialResult> admobResult = new Subject<AdmobInterstitialResult>();

	/// <summary>
	/// Emits each positive coin delta after it has been credited to the player.
	/// </summary>
	public Subject<long> offerWallGoldGain = new Subject<long>();
	
	/// <summary>
	/// Seconds without touch or left mouse input; Update resets it to 0 on every frame with input.
	/// </summary>
	private float clickTimeout;
	private string adUnitId = "YOUR_ADMOB_AD_UNIT_ID";
	private string unityAdsId = "YOUR_UNITY_ADS_GAME_ID";
	private string fyberAppId = "YOUR_FYBER_APP_ID";
	private string fyberSecurityToken = "YOUR_FYBER_SECURITY_TOKEN";

	private BannerView bannerView;
	private InterstitialAd interstitial;
	/// <summary>
	/// Set by the AdLeftApplication handler so that the later AdClosed does not also report
	/// NonClicked.
	/// </summary>
	private bool interstitialWasClicked;

	/// <summary>
	/// True from Advertisement.Show until its result callback runs; ShowInterstitialUnityAds polls
	/// it to know when the video ended.
	/// </summary>
	private bool showingVideoAds;
	/// <summary>
	/// Round counter of ShowInterstitial, which picks the ad type for each round.
	/// </summary>
	private int i;

	private bool sendAdmobError = true;
	private bool sendFail = true;
	
	#region ads
	/// <summary>
	/// Used for both the banner and the interstitial; non-release builds register test devices so
	/// AdMob serves test ads to them.
	/// </summary>
	AdRequest ComposeRequest() {
		if (!GameController.isReleaseBuild) {
			return new AdRequest.Builder()
				.AddTestDevice("SIMULATOR")
				.AddTestDevice("TEST_DEVICE_ID_1")
				.AddTestDevice("TEST_DEVICE_ID_2")
				.AddTestDevice("TEST_DEVICE_ID_3")
				.AddTestDevice("TEST_DEVICE_ID_4")
				.AddTestDevice("TEST_DEVICE_ID_5")
				.AddTestDevice("TEST_DEVICE_ID_6")
				.AddKeyword ("game")
				.Build();
		}
		return new AdRequest.Builder()
			.AddKeyword ("game")
			.Build();
	}

	/// <summary>
	/// Unity Ads starts in test mode outside release builds. Fyber handlers are attached before the
	/// first interstitial attempt, the banner and the periodic loop begin.
	/// </summary>
	void Start () {
		
		Advertisement.Initialize(unityAdsId, !GameController.isReleaseBuild);
		
		fyber = SponsorPayPluginMonoBehaviour.PluginInstance;
		Debug.Log("fyber start :" + fyber.Start(fyberAppId, null, fyberSecurityToken));
		fyber.OnNativeExceptionReceived += (string message) =>
		{
			Debug.LogError("fyber failed: " + message);
			if (fyberText != null)
				fyberText.text += "fyber failed: " + message + "\n";
		};
		// After the offer wall returns a result, a coin-delta request is sent; its answer arrives
		// in OnSuccessfulCurrencyRequestReceived or OnDeltaOfCoinsRequestFailed.
		fyber.OnOfferWallResultReceived += delegate(string message) {
			fyber.RequestNewCoins();
			if (fyberText != null)
				fyberText.text += "fyber OfferWallResult: " + message + "\n";
			Debug.Log("fyber OnOfferWallResultReceived: " + message);
		};
		fyber.OnSuccessfulCurrencyRequestReceived += delegate(SuccessfulCurrencyResponse cur) {
			var text = "fyber OnSuccessfulCurrencyRequestReceived : " + cur.CurrencyName + " " + cur.DeltaOfCoins;
			Debug.Log(text);
			if (fyberText != null) {
				fyberText.text += text + "\n";
			}
			// Only positive deltas are credited and published; a zero or negative delta is just
			// logged.
			if (cur.DeltaOfCoins > 0) {
				gc.player.GainGold((long) cur.DeltaOfCoins, GoldGain.Offerwall);
				offerWallGoldGain.OnNext((long) cur.DeltaOfCoins);
			}
		};
		fyber.OnDeltaOfCoinsRequestFailed += delegate (RequestError error) {
			var text="fyber OnDeltaOfCoinsRequestFailed : " + error.Type + " " + error.Code + " " + error.Message;
			if(fyberText != null) {
				fyberText.text += text + "\n";
			}
			Debug.Log(text);
		};
		if (!GameController.isReleaseBuild) {
			fyber.EnableLogging(true);
		}
		
		StartCoroutine(ShowInterstitialBanner());
		ShowBottomBanner();
		StartCoroutine(ShowInterstitial());
	}

	void Update() {
		if (Input.touchCount > 0 || Input.GetMouseButton(0)) {
			clickTimeout = 0;
		} else {
			clickTimeout += Time.deltaTime;
		}
	}

	/// <summary>
	/// On resume (pauseStatus false) new coins are requested, so any pending offer wall currency is
	/// credited through the success handler.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus == false) {
			if (fyber != null) {
				fyber.RequestNewCoins();
			}
		}
	}

	/// <summary>
	/// Runs only for players who are not good customers. It waits out the tutorial, requests an
	/// interstitial, waits for it to load and for 5 seconds without input, then shows the ad and
	/// returns once it has opened, closed or left the app; a failed load returns at once.
	/// </summary>
	IEnumerator ShowInterstitialBanner() {
		if (!gc.player.persistent.goodCustomer.Value) {
			yield return new WaitForSeconds(1);
			while (gc.scene.tutorial.IsTutorialActive) {
				yield return null;
			}
			CreateAdmobRequest();
			// Ends when the load fails, because the failure handler nulls the field, or when the
			// ad is loaded and the player has been idle for 5 seconds. Example: loaded, last touch
			// 2 seconds ago, so about 3 more idle seconds are needed.
			while (interstitial != null && (!interstitial.IsLoaded() || clickTimeout < 5)) {
				yield return 0;
			}
			if (interstitial != null) {
				interstitialWasClicked = false;
				bool shown = false;
				// Any of these three events sets shown, which ends the wait after Show.
				interstitial.AdLeftApplication += (object sender, EventArgs args) => {
					shown = true;
					Debug.Log("interstitial left app");
					admobResult.OnNext(AdmobInterstitialResult.Clicked);
					interstitialWasClicked = true;
				};
				interstitial.AdOpened += (sender, args) => {
					shown = true;
				};
				interstitial.AdClosed += (object sender, EventArgs args) => {
					shown = true;
					Debug.Log("interstitial closed");
					if (!interstitialWasClicked) {
						admobResult.OnNext(AdmobInterstitialResult.NonClicked);
					}
				};
				admobResult.OnNext(AdmobInterstitialResult.Started);
				interstitial.Show();
				sendAdmobError = true;
				Debug.Log("iter banner shown");
				while (!shown) {
					yield return 0;
				}
			}
		}
	}

	/// <summary>
	/// The subscription also runs at once with the current value, so a non-good customer gets the
	/// banner right away. The banner is created once; when the flag turns true it is hidden through
	/// AdsView.
	/// </summary>
	public void ShowBottomBanner() {
		gc.player.persistent.goodCustomer.Subscribe(good => {
			if (!good) {
				if (bannerView == null) {
					bannerView = new BannerView(adUnitId, AdSize.SmartBanner, AdPosition.Bottom);
					AdRequest request = ComposeRequest();
					bannerView.LoadAd(request);
					bottomAdsNode.GetComponent<AdsView> ().SetBannerView (bannerView);
				}
			} else {
				if (bannerView != null) {
					bottomAdsNode.GetComponent<AdsView> ().Hide ();
				}
			}
		});
	}

	/// <summary>
	/// The previous interstitial is destroyed before it is replaced. On load failure the field is
	/// cleared, which ends the show loop's wait. Failed is reported only when the network is
	/// reachable.
	/// </summary>
	private void CreateAdmobRequest() {
		if (interstitial != null) {
			interstitial.Destroy();
		}
		AdRequest request = ComposeRequest();
		interstitial = new InterstitialAd(adUnitId);
		interstitial.LoadAd(request);
		interstitial.AdFailedToLoad += (sender, args) => {
			Debug.Log ("admob error: " + args.Message);
			interstitial = null;
			if (Application.internetReachability != NetworkReachability.NotReachable) {
				admobResult.OnNext(AdmobInterstitialResult.Failed);
			}
			sendAdmobError = false;
		};
	}

	/// <summary>
	/// onFinish runs only for ShowResult.Finished, not for Skipped or Failed, while every result is
	/// published on videoShow with the flag true. If the zone is not ready, reachability decides
	/// between the no-ads notice and the no-internet notice.
	/// </summary>
	public void ShowAdsMovie(Action onFinish) {
		string ad = "rewardedVideoZone";
		if (Advertisement.isReady(ad)) {
			Advertisement.Show(ad, new ShowOptions {
				resultCallback = result => {
					sendFail = true;
					videoShow.OnNext(Tuple.Create(result, true));
					if (result == ShowResult.Finished) {
						onFinish();
					}
				}
			});
		} else {
			if (Application.internetReachability != NetworkReachability.NotReachable) {
				gc.ShowWindowNotice(WindowNotice.NoticeType.NotAdvertising);
			} else {
				gc.ShowWindowNotice(WindowNotice.NoticeType.NotInternet);
			}
		}
	}

	public void TestFyber() {
		fyber.LaunchOfferWall("test currency");
	}
	
	public void TryAppInstallBoard() {
		fyber.LaunchOfferWall("золотые монеты");
	}
	
	/// <summary>
	/// Reports Failed once up front when the network is reachable but the zone is not ready. It
	/// then waits for the zone and 5 idle seconds, emits Started, shows the video and polls once a
	/// second until the callback clears showingVideoAds.
	/// </summary>
	IEnumerator ShowInterstitialUnityAds() {
		if (!gc.player.persistent.goodCustomer.Value) {
			while (gc.scene.tutorial.IsTutorialActive) {
				yield return null;
			}
			if (Application.internetReachability != NetworkReachability.NotReachable && !Advertisement.isReady("defaultVideoAndPictureZone")) {
				videoShow.OnNext(Tuple.Create(ShowResult.Failed, false));
			}
			while (!Advertisement.isReady("defaultVideoAndPictureZone") || clickTimeout < 5) {
				yield return 0;
			}
			showingVideoAds = true;
			videoShow.OnNext(Tuple.Create(ShowResult.Started, false));
			var options = new ShowOptions {
				resultCallback = result => {
					showingVideoAds = false;
					videoShow.OnNext(Tuple.Create(result, false));
				}
			};
			Advertisement.Show("defaultVideoAndPictureZone", options);
			while (showingVideoAds) {
				yield return new WaitForSeconds(1);
			}
		}
	}

	/// <summary>
	/// Each round waits 40 seconds, then waits while the tutorial is active, shows an ad and pauses
	/// 120 seconds. Rounds with i divisible by 3 use AdMob, the rest Unity Ads: i = 0 AdMob, 1 and
	/// 2 Unity Ads, 3 AdMob. The aids window opens on rounds 0, 5, 10 and so on.
	/// </summary>
	IEnumerator ShowInterstitial () {
		while (true) {
			if (gc.player.level.Value >= 0) {
				for (i = 0; ; i++) {
					yield return new WaitForSeconds(40);
					while (GameController.instance.scene.tutorial.gameObject.activeSelf) {
						yield return new WaitForSeconds(1);
					}
					// The break returns to the outer while, which starts a new for loop with i
					// back at 0 and another 40-second wait before the next check.
					if (gc.player.stockPurchased.Value || gc.player.persistent.goodCustomer.Value)
						break;
					if (i % 3 == 0) {
						yield return StartCoroutine (ShowInterstitialBanner());
					} else {
						yield return StartCoroutine (ShowInterstitialUnityAds ());
					}
					if (i % 5 == 0 && !gc.player.persistent.goodCustomer.Value) {
						gc.ShowAidsWindow();
					}
					yield return new WaitForSeconds (120);
				}
			} else {
				yield return new WaitForSeconds(1);
			}
		}
	}
	#endregion
}
