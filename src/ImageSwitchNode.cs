/*
 * Shows a named icon on a UI image and crossfades from the previous sprite to the new one. Lookup
 * uses the icon set when `folderName` is empty, and the main sprite set otherwise.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ImageSwitchNode : MonoBehaviour {

	public Image imageNode;
	public Image imagePrev;

	public Sprite defaultImage;
	public string folderName;
    public static Sprite transparent;

	public string lastImg;
	public string img 
    {
		get {
			return lastImg;
		}
		set {
            lastImg = value;
            Sprite sprite = transparent;
			// A null or empty name shows `defaultImage`; a name with no matching sprite shows the
			// transparent sprite.
			if (value != null && value.Length > 0) {
                if (folderName == null || folderName.Length == 0)
                    sprite = IconsProvider.Instance.Get(value, true);
                else
                    sprite = IconsProvider.Instance.Get(value, false);
                if (sprite == null)
                    sprite = transparent;
			} else
				sprite = defaultImage;
			this.sprite = sprite;
		}
	}

	public float secsToSwitch = 1f;
	public Sprite sprite {
		// Stops any fade in progress so two fades never run at once; a `secsToSwitch` of 0 or less
		// swaps instantly.
		set {
			if (changeC != null)
				StopCoroutine (changeC);
			changeC = null;
			if (secsToSwitch <= 0) {
				imageNode.sprite = value;
				imagePrev.sprite = value;
			} else {
				imagePrev.sprite = imageNode.sprite;
				imageNode.sprite = value;
				changeC = StartCoroutine (ChangeCoroutine ());
			}
		}
	}

    void Awake()
    {
        // Relies on `IconsProvider.Instance` already being set by its own `Awake`.
        if (transparent == null)
            transparent = IconsProvider.Instance.Get("transparent", true);
    }

	Coroutine changeC = null;

	IEnumerator ChangeCoroutine() {
		float secs = secsToSwitch;
		float secCurr = 0;

		Color c = new Color (1, 1, 1);
		// The new image fades in as the old one fades out; with 1 second, at 0.25 s the new alpha
		// is 0.25 and the old alpha is 0.75.
		while (secCurr < secs) {
			secCurr += Time.deltaTime;

			c.a = secCurr / secs;
			imageNode.color = c;
			c.a = 1 - secCurr / secs;
			imagePrev.color = c;
			yield return null;
		}
		changeC = null;
	}
}
