using System.Collections;
using UniRx;
using UnityEngine;

/// <summary>
/// A window shown and closed by SceneController; dimmed, modal and fragile set how its dim layer
/// behaves.
/// </summary>
public class PopupWindow : MonoBehaviour
{
	public bool dimmed = true;
	public bool modal = true;
	public bool fragile = false;

	public bool forbidClosing = false;

	[HideInInspector]
	public SceneController scene;
	[HideInInspector]
	public bool shown;

	public Subject<Unit> shownEvent = new Subject<Unit>();
	public Subject<Unit> closeEvent = new Subject<Unit>();
	public Subject<Unit> hideEvent = new Subject<Unit>();

	private Coroutine scaleCoroutine;

	public void RunShowAnimation()
	{
		Animate(0.8f, 1f, 0.3f);
	}

	public void RunHideAnimation()
	{
		Animate(1f, 0.8f, 0.2f);
	}

	/// <summary>
	/// Works also for a window that was never shown: SceneController then only logs.
	/// </summary>
	public void Close()
	{
		if (forbidClosing) {
			return;
		}
		var sceneController = scene != null ? scene : GameController.instance.scene;
		sceneController.CloseWindow(this);
	}

	void Animate(float from, float to, float duration)
	{
		if (scaleCoroutine != null) {
			StopCoroutine(scaleCoroutine);
			scaleCoroutine = null;
		}
		if (!gameObject.activeInHierarchy) {
			SetScale(to);
			return;
		}
		scaleCoroutine = StartCoroutine(ScaleCoroutine(from, to, duration));
	}

	IEnumerator ScaleCoroutine(float from, float to, float duration)
	{
		float time = 0;
		SetScale(from);
		while (time < duration) {
			yield return null;
			time += Time.deltaTime;
			SetScale(Utils.EaseOut(from, to, time / duration));
		}
		scaleCoroutine = null;
	}

	void SetScale(float s)
	{
		transform.localScale = new Vector3(s, s, 1);
	}
}
