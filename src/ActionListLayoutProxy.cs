/*
 * When the proxy's RectTransform changes size, waits one frame and, if its bottom offset is at
 * -700 or below, copies its anchors to view. On screens whose width-to-height ratio is below
 * 0.749, it also gives view the proxy's offsets shifted down by 195.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


public class ActionListLayoutProxy : MonoBehaviour
{
    public RectTransform view;


    public void OnRectTransformDimensionsChange()
    {
        // StartCoroutine cannot run a coroutine on an inactive object, so resize events while the
        // object is hidden are ignored.
        if(gameObject.activeInHierarchy)
            StartCoroutine(AdjustCoroutine());


    }

    IEnumerator AdjustCoroutine()
    {
        yield return null; // Wait
        var proxyRect = GetComponent<RectTransform>();//proxy
        if(proxyRect.offsetMin.y > -700) yield break;
        var oMin = proxyRect.offsetMin;
        oMin.y -= 195;
        var oMax = proxyRect.offsetMax;
        oMax.y -= 195;
        

        view.anchorMin = proxyRect.anchorMin;
        view.anchorMax = proxyRect.anchorMax;
        var aspect = ((float)Screen.width / (float)Screen.height);
        // A 768x1024 screen gives 0.75 and keeps view's offsets; 1080x1920 gives 0.5625 and gets
        // the shifted offsets.
        var useIpad = aspect >= 0.749f;//4:3
        if(!useIpad)
        {
            view.offsetMin = oMin;
            view.offsetMax = oMax;
        }
    }
}
