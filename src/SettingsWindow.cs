/*
 * Exposes the settings popup's buttons as click streams and offers a sound toggle that is saved in
 * PlayerPrefs. The streams and soundOn are assigned in Awake, so other code must subscribe after
 * Awake. Each of the four buttons also closes the popup.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class SettingsWindow : MonoBehaviour
{
	public IObservable<Unit> showTutorial;
	public IObservable<Unit> startNewGame;
	public IObservable<Unit> liderboards;
	public IObservable<Unit> achievements;
	public ReactiveProperty<bool> soundOn;
	
	public Button newGameButton;
	public Button showTutorialButton;
	public Button showLiderboardsButton;
	
	public Button showAchievements;
	public ReactiveToggle soundOnToggle;

	private void Awake()
	{
		// Sound is on when no preference has been saved; the preference is stored as 1 or 0.
		var soundEnabled = true;
		if (PlayerPrefs.HasKey("sound")) {
			soundEnabled = PlayerPrefs.GetInt("sound") == 1;
		}

		this.soundOnToggle.selected.Value = soundEnabled;
		// Each change is written and saved at once, so the setting lasts across sessions.
		this.soundOnToggle.selected.Subscribe(x => {
			PlayerPrefs.SetInt("sound", x ? 1 : 0);
			PlayerPrefs.Save();
		});
		// soundOn is the toggle's own property, so changes from either side are shared.
		this.soundOn = this.soundOnToggle.selected;

		this.showTutorial = this.showTutorialButton.onClick.AsObservable();
		this.startNewGame = this.newGameButton.onClick.AsObservable();

		this.liderboards = this.showLiderboardsButton.onClick.AsObservable();
		this.achievements = this.showAchievements.onClick.AsObservable();

		this.showTutorial.Subscribe(_ => {
			this.GetComponent<PopupWindow>().Close();
		});
		this.startNewGame.Subscribe(_ => {
			this.GetComponent<PopupWindow>().Close();
		});
		this.liderboards.Subscribe(_ => {
			this.GetComponent<PopupWindow>().Close();
		});
		this.achievements.Subscribe(_ => {
			this.GetComponent<PopupWindow>().Close();
		});		
	}
}
