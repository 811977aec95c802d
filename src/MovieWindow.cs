using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offers a rewarded video: watching it to the end gives 5 gold and starts the 5-minute ads lock,
/// as the market's video item does.
/// </summary>
public class MovieWindow : MonoBehaviour
{
	public Button watchButton;
	public Button closeButton;

	void Awake()
	{
		watchButton.OnClickAsObservable().Subscribe(_ => {
			GetComponent<PopupWindow>().Close();
			var gc = GameController.instance;
			gc.ads.ShowAdsMovie(delegate() {
				gc.ShowWindowReward(5, GoldGain.VideoAds);
				gc.player.lastAdsVideoUse.Value = DateTime.Now;
			});
		});
		closeButton.OnClickAsObservable().Subscribe(_ => GetComponent<PopupWindow>().Close());
	}
}
