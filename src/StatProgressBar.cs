/*
 * Animates a fill bar toward a new value. On a gain, a light overlay covers the gained span and
 * fades in, then the bar eases up to it. On a loss, the bar drops at once while a dark overlay
 * covers the lost span, fades in and then shrinks away.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
	 
public class StatProgressBar : MonoBehaviour
{
	public UnityEngine.UI.Image	barImg;
	public UnityEngine.UI.Image lightImg;
	public UnityEngine.UI.Image darkImg;
	public float	progressStep = 0.005f;
	
	Coroutine		currentCoroutine;
	
	public float fillAmount { //UI.Image barImg
		get {
			return barImg.fillAmount;
		}
		// A new value stops any running animation, so the next one starts from wherever the bar
		// was left part-way.
		set {
			if (currentCoroutine != null) {
				StopCoroutine(currentCoroutine);
			}
			currentCoroutine = StartCoroutine(SetProgressBar(value));
		}
	}

	IEnumerator SetProgressBar(float amount) {
		float prevFill = barImg.fillAmount;
		

		bool positive = amount > prevFill;
		float timeTotal = 0.5f;
		float blinkTime = 0.15f;
		float time = 0;

		lightImg.gameObject.SetActive(positive);
		darkImg.gameObject.SetActive(!positive);
		RectTransform rect = null;;
		if (positive) {
			rect = lightImg.GetComponent<RectTransform>();
			// The overlay's anchors span the changed segment; for example, going from 0.3 to 0.7
			// covers 0.3 to 0.7 of the bar's width.
			rect.anchorMin = new Vector2(prevFill, 0);
			rect.anchorMax = new Vector2(amount, 1);
		} else {
			rect = darkImg.GetComponent<RectTransform>();
			rect.anchorMin = new Vector2(amount, 0);
			rect.anchorMax = new Vector2(prevFill, 1);
			darkImg.fillAmount = 1;
		}


		while (time < blinkTime) {
			time += Time.deltaTime;

			if (positive) {
				var prev = lightImg.color;
				prev.a = time / blinkTime;
				lightImg.color = prev;
			} else {
				var prev = darkImg.color;
				prev.a = time / blinkTime;
				darkImg.color = prev;
			}

			yield return null;
		}


		if (positive) {
			// The first 0.15 s fade the overlay in, and the remaining 0.35 s run the ease.
			while (time - blinkTime < timeTotal - blinkTime) {
				time += Time.deltaTime;
				barImg.fillAmount = Utils.EaseOut(prevFill, amount, (time - blinkTime) / (timeTotal - blinkTime));
				yield return null;
			}

			barImg.fillAmount = amount;
		} else {
			barImg.fillAmount = amount;

			while (time - blinkTime < timeTotal - blinkTime) {
				time += Time.deltaTime;
				darkImg.fillAmount = Utils.EaseIn(1, 0, (time - blinkTime) / (timeTotal - blinkTime));
				yield return null;
			}

			darkImg.fillAmount = 0;
		}
		      
		lightImg.gameObject.SetActive(false);
		darkImg.gameObject.SetActive(false);
	}
}
