/*
 * Shows one of two badges on a UI element: a sign image played by a legacy Animation, or a money
 * sign driven by an Animator's "shown" bool. The money sign takes precedence. Its prefab is loaded
 * once into a static field shared by all instances, and the object is only created on first use.
 * Hide plays out the hide state and deactivates both objects after one second, unless a new Show
 * call cancels that first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AlertView : MonoBehaviour {

	public Animator moneyAnimator;
	public Image signImage;
	private static GameObject moneyPrefab;
	bool moneyAlertActive = false;
	bool alertActive = false;
	private Sprite current = null;
	private Coroutine disableCoroutine;
	
	void Awake() {
		if (moneyPrefab == null) {
			// Falls back to the prefab under Prefabs/OLD when the first path yields no GameObject.
			moneyPrefab = Resources.Load("Prefabs/MoneySign") as GameObject ?? Resources.Load("Prefabs/OLD/MoneySign") as GameObject;
		}
	}

	void Start() {
	}

	/// <summary>
	/// ClearDisable comes first so that a pending deactivation cannot switch off the badge just
	/// shown. A plain alert is ignored while either badge is active.
	/// </summary>
	public void ShowAlert() {
		ClearDisable();
		if (alertActive || moneyAlertActive) {
			return;
		}
		var anim = signImage.GetComponent<Animation>();
		signImage.gameObject.SetActive(true);
		anim.Play();
		alertActive = true;
	}
	
	public void ShowMoney() {
		ClearDisable();
		if (moneyAlertActive) {
			return;
		}
		// The money sign replaces a plain alert, so the sign's animation is stopped and its image
		// hidden.
		if (alertActive) {
			var anim = signImage.GetComponent<Animation>();
			anim.Stop();
			signImage.gameObject.SetActive(false);
			alertActive = false;
		}
		if (moneyAnimator == null) {
			var moneySign = Instantiate(moneyPrefab);
			var rect = moneySign.GetComponent<RectTransform>();
			rect.SetParent(GetComponent<RectTransform>(), false);
			rect.SetPos(new Vector2(0, 0));
			moneyAnimator = moneySign.GetComponent<Animator>();
		}
		// Needed because DisableCoroutine may have deactivated the object after an earlier Hide.
		if (!moneyAnimator.gameObject.activeInHierarchy) {
			moneyAnimator.gameObject.SetActive(true);
		}
		moneyAnimator.SetBool("shown", true);
		moneyAlertActive = true;
	}

	private void ClearDisable() {
		if (disableCoroutine != null) {
			StopCoroutine(disableCoroutine);
			disableCoroutine = null;
		}
	}

	public void Hide() {
		if (!moneyAlertActive && !alertActive) {
			return;
		}
		var anim = signImage.GetComponent<Animation>();
		anim.Stop();
		if (moneyAnimator != null) {
			moneyAnimator.SetBool("shown", false);
		}
		moneyAlertActive = false;
		alertActive = false;
		disableCoroutine = StartCoroutine(DisableCoroutine());
	}

	IEnumerator DisableCoroutine() {
		yield return new WaitForSeconds(1);
		if (moneyAnimator != null) {
			moneyAnimator.gameObject.SetActive(false);
		}
		if (signImage != null) {
			signImage.gameObject.SetActive(false);
		}
		disableCoroutine = null;
	}
}
