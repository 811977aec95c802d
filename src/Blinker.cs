/*
 * Pulses an image's scale from 1 up to 1.5 and back over about 0.3 seconds. Calling Blink again
 * stops the running pulse and starts over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Blinker : MonoBehaviour {

	public Image image;

	private Coroutine currentCoroutine;

	public void Blink() {
		if (currentCoroutine != null) {
			StopCoroutine(currentCoroutine);
		}
		currentCoroutine = StartCoroutine(BlinkCoroutine());
	}

	IEnumerator BlinkCoroutine() {
		var timeTotal = 0.15f;
		float scaleMax = 0.5f;
		var time = 0f;
		while (time < timeTotal) {
			time += Time.deltaTime;
			// Linear rise: at time 0.075, half of 0.15, the scale is 0.5 × 0.5 + 1 = 1.25.
			var currScale = scaleMax * time / timeTotal + 1;
			image.GetComponent<RectTransform>().localScale = new Vector3(currScale, currScale, 1);
			yield return null;
		}

		time = 0f;
		while (time < timeTotal) {
			time += Time.deltaTime;
			var currScale = scaleMax * (1 - time / timeTotal) + 1;
			image.GetComponent<RectTransform>().localScale = new Vector3(currScale, currScale, 1);
			yield return null;
		}

		// Needed because the last frame of the falling ramp can pass 0.15 seconds and leave the
		// scale slightly below 1.
		image.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
	}
}
