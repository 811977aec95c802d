/*
 * Animates a LayoutElement's minHeight toward a target at a constant rate of changeSpeed units per
 * second; setting height stops any running animation and starts again from the current height.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DynamicHeightNode : MonoBehaviour
{
	public float changeSpeed = 150f;

	private LayoutElement element;
	private Coroutine sizeCoroutine;

	private void Awake()
	{
		element = GetComponent<LayoutElement>();
	}

	public float height
	{
		get { return element.minHeight; }
		set
		{
			if (sizeCoroutine != null)
			{
				StopCoroutine(sizeCoroutine);
			}
			sizeCoroutine = StartCoroutine(setSize(value));
		}
	}

	IEnumerator setSize(float newSize)
	{
		float startHeight = element.minHeight;
		// Duration is distance over speed, e.g. going from 100 to 400 at 150 per second takes 2
		// seconds.
		float totalTime = Mathf.Abs(startHeight - newSize) / changeSpeed;
		float timeLeft = totalTime;

		// When the target equals the current height, totalTime is 0 and the loop is skipped, so
		// the division below never runs.
		while (timeLeft > 0f)
		{
			// Clamping at zero makes the last step land exactly on newSize.
			timeLeft = Mathf.Max(timeLeft - Time.deltaTime, 0f);
			element.minHeight = Mathf.Lerp(startHeight, newSize, 1f - timeLeft / totalTime);

			yield return null;
		}
	}
}
