/*
 * Shows and hides the market's scroll panel and resets the scroll to the top each time. It can
 * also slide the panel sideways by driving currDist, whose setter turns the value into a
 * horizontal offset.
 */
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MarketContentView : MonoBehaviour {

	public RectTransform content;
	public ScrollRect scroll;
	public bool filled = false;

	private float currDist_;
	private void StopCoroutines() {
		StopAllCoroutines();
	}
	public void Show() {
		StopCoroutines();
		gameObject.SetActive(true);
		scroll.verticalNormalizedPosition = 1f;
	}

	public void Hide() {
		scroll.verticalNormalizedPosition = 1f;
		StopCoroutines();
		gameObject.SetActive(false);
	}

	float currDist {
		get {
			return currDist_;
		}
		set {
			currDist_ = value;
			// Both edges get the same offset, so the panel moves without stretching. A currDist of
			// 0 shifts it 1080 units right, and 1 leaves it in place.
			Vector2 offset = new Vector2((1 - currDist_) * 1080, 0);
			GetComponent<RectTransform>().offsetMin = offset;
			GetComponent<RectTransform>().offsetMax = offset;
		}
	}

	IEnumerator GoToCoroutine(float dist) {
		bool positive = dist > currDist;
		// Each frame moves the value by 2 units per second toward dist. The loop can overshoot, so
		// the last line snaps it exactly onto dist.
		while (positive ? currDist <= dist : currDist >= dist) {
			var step = Time.deltaTime * 2;
			currDist += positive ? step : -step;
			yield return null;
		}
		currDist = dist;
	}

}
