/*
 * Shows the on or off sprite on the target image whenever selected changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class ReactiveImageToggle : ReactiveToggle {
	public Image target;
	public Sprite on;
	public Sprite off;

	// Use this for initialization
	void Start () {
		this.selected.Subscribe(s => {
			target.sprite = s ? on : off;
		});
	}
}
