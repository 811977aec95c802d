/*
 * Drives the death popup. Awake wires the reborn button to emit the market's resurrect item
 * through selected_button, exposes the death button's clicks as death_button, and plays the
 * attached AudioSource each time the PopupWindow reports it was shown. Setup picks the headline
 * text and picture from the stat that ran out; any other PlayerState leaves both as they were.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class DeathWindow : MonoBehaviour
{
    public IObservable<Unit> death_button;
    public Subject<MarketItem> selected_button = new Subject<MarketItem>();
    public Text top_text;

    public Image img;
	public MarketView resurectView;

    void Awake()
    {
        var rebornButton = transform.Find("ButtonsPanel").Find("RebornButton").GetComponent<Button>();
        var item = MarketController.resurectItem;
        resurectView.Init(item, 0);
        // The item is read once here, so clicks emit the item held by
        // MarketController.resurectItem at Awake time, even if that field is reassigned later.
        rebornButton.onClick.AsObservable().Subscribe(_ => selected_button.OnNext(item));

        var DeathButton = transform.Find("ButtonsPanel").Find("DeathButton").GetComponent<Button>();
        death_button = DeathButton.OnClickAsObservable();

        GetComponent<PopupWindow>().shownEvent.Subscribe(_ => GetComponent<AudioSource>().Play());
    }


    void Start()
    {
		resurectView.Init(MarketController.resurectItem, 0);
    }


    public void Setup(PlayerState type)
    {
        switch (type)
        {
            case PlayerState.LowHealth:
                top_text.text = I18n.Get("heart_broke").Value;
                img.sprite = Resources.Load<Sprite>("Textures/Window/ambulance");
                break;
            case PlayerState.LowJoy:
                top_text.text = I18n.Get("depression_die").Value;
                img.sprite = Resources.Load<Sprite>("Textures/Window/sorrow");
                break;
            case PlayerState.LowKnowledge:
                top_text.text = I18n.Get("eliminated").Value;
                img.sprite = Resources.Load<Sprite>("Textures/Window/studies");
                break;
        }
    }
}
