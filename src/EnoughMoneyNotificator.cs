/*
 * Plays the "enough" trigger on a notice that the first Notify call creates under this transform
 * and later calls reuse; the prefab is loaded once and shared by all instances.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class EnoughMoneyNotificator : MonoBehaviour
{
	private Animator animator = null;
	static GameObject notifyPrefab;

	void Awake()
	{
	}

	public void Notify()
	{
		if (notifyPrefab == null)
		{
			notifyPrefab = Resources.Load<GameObject>("Prefabs/MoneyNotify");
		}
		if (animator == null)
		{
			var notice = Instantiate(notifyPrefab);
			animator = notice.GetComponent<Animator>();
			notice.GetComponent<RectTransform>().SetParent(transform);
			RectTransformUtils.SetPos(notice.GetComponent<RectTransform>(), new Vector2(-50f, 0f));
		}

		animator.SetTrigger("enough");
	}

}
