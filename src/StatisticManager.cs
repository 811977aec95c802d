/*
 * Starts analytics at launch. It configures the attribution SDK and reports the app launch. Then,
 * each time the player changes, it initialises the analytics manager and reports the first
 * purchase of the work_1 item only once.
 */
using UnityEngine;

using System;
using UniRx;


public class StatisticManager : MonoBehaviour {

    public GameController gc;
    public LocaliticsManager localytics;

    void Start() {

        // Each step has its own try block, so a failing call is only logged and the later steps
        // still run.
        try {
            AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
            AppsFlyer.setAppID("YOUR_APP_ID");
            AppsFlyer.setCollectIMEI(false);
            AppsFlyer.setCollectAndroidID(false);
        } catch (Exception e) {
            Debug.LogError("AppsFlyer errorStatisticManager.cs.17-20: " + e.Message);
        }

        try {
            AppsFlyer.trackAppLaunch();
        } catch (Exception e) {
            Debug.LogError("AF track lounch error StatisticManager.cs.32: " + e.Message);
        }

        gc.reactivePlayer.Subscribe(p => {
            try {
                localytics.Init();
            } catch (Exception e) {
                Debug.LogError("Localytics init error: " + e.Message);
            }

            try {
                if (!gc.player.persistent.appsflyerEventSent) {
                    gc.ownedItem("work_1").Subscribe(val => {
                        // The flag is checked again here because the item stream may emit true
                        // more than once.
                        if (val && !gc.player.persistent.appsflyerEventSent) {
                            Debug.Log("sending appslyer event");
                            gc.player.persistent.appsflyerEventSent = true;
                            AppsFlyer.trackEvent("work_1", "bought");
                        }
                    });
                }
            } catch (Exception e) {
                Debug.LogError("Event AF error StatisticManager.cs 64: " + e.Message);
            }

        });
    }   
}
