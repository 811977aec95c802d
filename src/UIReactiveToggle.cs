/*
 * Links a Toggle on the same object with selected in both directions; without one, it adds
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class UIReactiveToggle : ReactiveToggle {

	void Awake()
	{
		var toggle = this.gameObject.GetComponent<Toggle>();
		if(toggle)
		{
			selected.Value = toggle.isOn;
			toggle.onValueChanged.AsObservable().Subscribe(s => {
				selected.Value = s;
			});

			selected.Subscribe(s => {
				toggle.isOn = s;
			});		
		}
	}
}
