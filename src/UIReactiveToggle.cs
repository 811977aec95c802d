using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class UIReactiveToggle : ReactiveToggle {

	void Awake()
	{
		var t = this.gameObject.GetComponent<Toggle>();
		if(t)
		{
			selected.Value = t.isOn;
			t.onValueChanged.AsObservable().Subscribe(s => {
				selected.Value = s;
			});

			// No endless echo: Toggle and ReactiveProperty each notify only on an actual change.
			selected.Subscribe(s => {
				t.isOn = s;
			});		
		}
	}
}
