/*
 * Boot scene controller that sets screen orientation and starts a progress-bar coroutine. It then
 * loads either scene 2 or scene 1 asynchronously, depending on the screen aspect ratio. The bar
 * moves through a fixed first 30% during setup frames, and then follows scene loading.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UniRx;
using System;
using DG.Tweening;
using System.Collections.Generic;

public class GameInitializer : MonoBehaviour
{
    AsyncOperation loading;

    public Image loadingBar;

    public static DateTime startTime;
    public static GameData loadedGameData;
    public static PlayerData loadedPlayerData;
    float progress;
    float totalInitProgress = 0.3f;

    
    IEnumerator Start()
    {
        try
        {
            startTime = DateTime.Now;
            Screen.autorotateToPortrait = true;
            Screen.autorotateToPortraitUpsideDown = true;
            Screen.orientation = ScreenOrientation.AutoRotation;
            StartCoroutine(ProgressCoroutine());
        }
        catch (Exception ex)
        {
            Debug.LogError("ERROR 1 " + ex.Message);
        }
        yield return null;

        progress = totalInitProgress / 2f;
        yield return null;

        progress = totalInitProgress;
        yield return null;
        float aspect = (float)Screen.width / Screen.height;
        // Aspect is width over height; 768×1024 gives 0.75, which selects scene 2, while 1080×1920
        // gives 0.5625, which selects scene 1.
        bool useIpad = aspect >= 0.749f; //3:4
        Debug.Log("aspect = " + aspect + " useIpad = " + useIpad);
        try
        {
            loading = SceneManager.LoadSceneAsync(useIpad ? 2 : 1);
            loading.allowSceneActivation = true;
            Input.multiTouchEnabled = false;
            // When loading completes, both this coroutine and the progress coroutine are stopped.
            loading.AsAsyncOperationObservable().DoOnCompleted(StopAllCoroutines).Subscribe();
        }
        catch (Exception ex)
        {
            Debug.LogError("Eror2 " + ex.Message);
            throw;
        }

    }

    void KickThisScene()
    {
        StopAllCoroutines();
        SceneManager.UnloadScene(0);
    }

    IEnumerator ProgressCoroutine()
    {
        while(progress < 1f)
        {
            loadingBar.fillAmount = progress;
            if (loading != null)
                progress = loading.progress * (1 - totalInitProgress) + totalInitProgress;
            yield return null;
        }
    }
}
