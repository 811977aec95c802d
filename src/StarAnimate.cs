/*
 * Repeatedly places a UI star at a random local position and scales it up from zero, restarting
 * with a fresh position each time.
 */
using UnityEngine;
using DG.Tweening;

public class StarAnimate : MonoBehaviour
{
    RectTransform rectTransform;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        rectTransform.anchoredPosition = new Vector2(Random.Range(-75f, 75f),Random.Range(-94f,43f));
        rectTransform.localScale = Vector3.zero;
        // After a random delay of up to one second the star grows to full size; OnComplete calls
        // OnEnable again, so the cycle repeats.
        rectTransform.DOScale(1, 1f).SetDelay(Random.Range(0f, 1f)).SetEase(Ease.Flash).SetLoops(1, LoopType.Yoyo).OnComplete(OnEnable);
    }

    private void OnDisable()
    {
        // Killing the tween stops that OnComplete restart while the star is disabled.
        rectTransform.DOKill();
    }
}
