/*
 * Fills a two-button prompt with localized strings on Awake and hides its own GameObject when the
 * later button is clicked.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class DSSDKQuation : MonoBehaviour
{
	public Text text;
	public Text yesText;
	public Text laterText;
	public Button yes;
	public Button later;
	private void Awake()
	{
		later.onClick.AddListener(() =>
		{
			Close();
		});
		yesText.text = I18n.Get("dssdkYes").Value;
		laterText.text = I18n.Get("dssdkLater").Value;
		text.text = I18n.Get("dssdkQuastion").Value;
	}

	public void Close()
	{
		// Deactivates rather than destroys, so the prompt can be shown again.
		gameObject.SetActive(false);
	}
}
