using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SubTabAlert : MonoBehaviour {
	public Image blinkImage; // ссылка на картинку для мигания

	Coroutine alertCoroutine;

	public bool alert {
		set {
			// Any running pulse is stopped first, so setting alert to true repeatedly never stacks
			// coroutines.
			if (alertCoroutine != null) {
				StopCoroutine(alertCoroutine);
				alertCoroutine = null;
			}

			if (!value) { // если уведомлений нет, то обнуляем
				blinkImage.color = new Color(1, 1, 1, 0);
			}
			else {
				alertCoroutine = StartCoroutine(AlertCoroutine()); // иначе создаем корутину, где реализуеться процесс затухания/появления картинки
			}
		}
	}

	IEnumerator AlertCoroutine() {
		float time = 0;

		while (true) {
			// Alpha swings between 0 and 0.8 around 0.4, one cycle every 2π/5, about 1.26 s.
			blinkImage.color = new Color(1, 1, 1, Mathf.Sin(time * 5) * 0.4f + 0.4f);
			time += Time.deltaTime;
			yield return null;
		}
	}
}
