using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Warning while a stat stays near zero: the cause, the turns left before death and an offer to
/// restore the stats. resurect emits the offer's taps.
/// </summary>
public class NearDeathWindow : MonoBehaviour
{
	public IObservable<Unit> resurect;

	public Text top_text;
	public Text turnsText;
	public MarketView restoreView;
	public Button resurectButton;

	void Awake()
	{
		resurect = resurectButton.OnClickAsObservable();
	}

	public void Setup(PlayerState cause, int turnsLeft)
	{
		switch (cause) {
		case PlayerState.LowHealth:
			top_text.text = I18n.Get("heart_broke").Value;
			break;
		case PlayerState.LowJoy:
			top_text.text = I18n.Get("depression_die").Value;
			break;
		case PlayerState.LowKnowledge:
			top_text.text = I18n.Get("eliminated").Value;
			break;
		}
		turnsText.text = turnsLeft.ToString();
		restoreView.Init(MarketController.restoreStatsItem, 0);
	}
}
