/*
 * Animates an Image's fill with Utils.EaseIn over about half a second, starting from the fill it
 * had when the value was set. Setting fillAmount stops any running animation and starts a new one,
 * so only the latest target is followed. barImg is found in Start, so the property can't be used
 * before Start has run.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ProgressBar : MonoBehaviour
{
	Image barImg;
	public float fillAmount {
		get { return barImg.fillAmount; }
		set {
			if (currentCoroutine != null) StopCoroutine(currentCoroutine);
			currentCoroutine = StartCoroutine(SetProgressBar(value));
		}
	}

    Coroutine currentCoroutine;

    // Use this for initialization
    void Start()
    {
		barImg = GetComponent<Image>();
    }

	IEnumerator SetProgressBar(float amount)
	{
		float prevFill = barImg.fillAmount;
		float timeTotal = 0.5f;
		float time = timeTotal;
		while (time > 0) {
			yield return null;
			time -= Time.deltaTime;
			barImg.fillAmount = Utils.EaseIn(amount, prevFill, time / timeTotal);
		}
	}
}
