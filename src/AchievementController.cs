/*
 * Waits until the player reaches level 3, then starts Google Play Games, signs the user in and
 * wires reactive tracking that unlocks achievements and reports the player's level to a
 * leaderboard. Each time gc.reactivePlayer emits a player, SetupTracking drops the earlier
 * subscriptions held in tracking. It then builds one boolean stream per achievement not yet stored
 * in reportedAchievements, using SetupForPlayer and its level, money, restore-click or
 * category-ownership sources. When a stream turns true, Unlock reports full progress and stores
 * the id on success, so later rebuilds skip it. ShowLiderboards and ShowAchievements sign in on
 * demand before opening the platform UI.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

class AchievementController : MonoBehaviour {

    public GameController gc;
    /// <summary>
    /// Collects the subscriptions made in SetupTracking and SetupForPlayer through add;
    /// DisconnectAll is called at the start of each rebuild, so a new player's streams do not stack
    /// on the previous ones.
    /// </summary>
    ConnectionCollector tracking = new ConnectionCollector();
    static string levelLeaderBoardId = "LEADERBOARD_ID_PLACEHOLDER";
    #region Awake

    private void Awake()
    {
    }
#endregion

#region StartCoroutine
    /// <summary>
    /// Unity runs this as a coroutine: it polls the level once a second, waits 5 seconds more,
    /// configures the platform, then waits 3 seconds before checking sign-in.
    /// </summary>
    private IEnumerator Start()
    {
        Debug.Log("AchievementController: start");
        // If the level is already 3 or higher, the loop is skipped and setup goes straight to the
        // 5-second wait.
        while(gc.player.level.Value<3)
        {
            yield return new WaitForSeconds(1);
        }
        yield return new WaitForSeconds(5);
        // InitializeInstance must come before Activate, which makes Play Games the backend behind
        // the Social calls used in the rest of the class.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
        yield return new WaitForSeconds(3);
        Debug.Log("PGP social login");
        // If sign-in fails, nothing is set up here and this method does not retry; tracking then
        // waits for a later successful sign-in elsewhere.
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate(success =>
            {
                Debug.Log("AchievementController: social response: " + success);
                #region Handle Braches
                if (success)
                {
                    // Tracking is set up from this success callback, or below when already signed in.
                    SetupTracking();
                }
                #endregion
            });
        }
        else
        {
            SetupTracking();
        }
    }

#endregion



#region SetupTracking
    private void SetupTracking()
    {
        Debug.Log("AchievementController: tracking setup called");
        
        // Every emitted player triggers a full rebuild of the achievement and leaderboard
        // subscriptions for that player.
        gc.reactivePlayer.Subscribe(player =>
        {
            try
            {
                // Creates the dictionary before the lookups below and the writes in Unlock, which
                // both assume it exists.
                if (player.persistent.reportedAchievements == null)
                {
                    player.persistent.reportedAchievements = new Dictionary<string, bool>();
                };
                tracking.DisconnectAll();
                for (int i = 0; i < gc.gameStatic.achievements.Count; i++)
                {
                    var ach = gc.gameStatic.achievements[i];
                    // Achievements already stored as reported get no stream, so they are not
                    // unlocked again.
                    if (gc.player.persistent.reportedAchievements.ContainsKey(ach.id)) continue;
                    SetupForPlayer(player, ach);
                }

                // A ReactiveProperty sends its current value on subscribe, so the level is
                // reported right away and then again on every change.
                tracking.add = player.level.Subscribe(level =>
                {
                    ReportLiderboard(levelLeaderBoardId, level);
                });

            }
            catch (Exception ex)
            {
                // An exception abandons the rest of this rebuild, while the subscriptions added
                // before it stay active.
                Debug.LogError("AchievementController: initialization error: " + ex.Message);

            }
        });

        
    }
#endregion

#region Here Setup For Player

    /// <summary>
    /// Maps the property to whether it has reached val; for example, a value of 1000 against val
    /// 1000 gives true, and 999 gives false.
    /// </summary>
    private IObservable<bool> More(ReactiveProperty<int> prop, int val)
    {
        return prop.Select(v => v >= val);
    }

    private IObservable<bool> More(ReactiveProperty<long> prop, long val)
    {
        return prop.Select(v => v >= val);
    }

    private void SetupForPlayer(PlayerData player, AchievementDescription achievement)
    {
        IObservable<bool> achieved = null;
        int value = achievement.value;
        // A type not listed here leaves achieved null, so building the subscription below throws,
        // and SetupTracking's handler logs the exception.
        switch (achievement.type)
        {
            case AchievementType.Level:
            {
                int level = achievement.value;
                achieved = player.level.Select(l => l >= level);
                break;
            }
            case AchievementType.MoneyGain:
            {
                achieved = More(player.persistent.moneyGain, value);
                break;
            }
            case AchievementType.HealthRestore:
            {
                achieved = More(player.persistent.restoreClicks[ResourceType.Health], value);
                break;
            }
            case AchievementType.JoyRestore:
            {
                achieved = More(player.persistent.restoreClicks[ResourceType.Joy], value);
                break;
            }
            case AchievementType.KnowledgeRestore:
            {
                achieved = More(player.persistent.restoreClicks[ResourceType.Knowledge], value);
                break;
            }
            case AchievementType.AllInCategory:
            {
                achieved = allBought(achievement.valueCat);
                break;
            }
            case AchievementType.EachCategoryItem:
            {
                // Each of these four categories must have at least one owned item in its last
                // subcategory.
                var cats = new ResourceType[]{ 
                    ResourceType.Girls, 
                    ResourceType.Cars, 
                    ResourceType.Gadgets, 
                    ResourceType.Clothes } ;
                // CombineLatestValuesAreAllTrue emits only after every category stream has
                // emitted, and is true only when all latest values are true.
                achieved = cats.Select(atLeastOneBought).CombineLatestValuesAreAllTrue();
                break;
            }
        }
        // DistinctUntilChanged makes Unlock run once per change from false to true; for example,
        // levels 5, 6 and 7 against a threshold of 5 give a single unlock.
        tracking.add = achieved.DistinctUntilChanged().Subscribe(val =>
        {
            if (val) Unlock(achievement);
        });
    }

    /// <summary>
    /// Looks only at the operations of the last subcategory, combining their ownership streams from
    /// gc.ownedItem; the result is true when any one of them is owned.
    /// </summary>
    private IObservable<bool> atLeastOneBought(ResourceType cat)
    {
        var cMain = gc.FindCategory(cat);
        var lastSub = cMain.subcategories.Last();
        var ops = lastSub.operations;
        var wasBought = ops.Select(op => gc.ownedItem(op.id));
        return wasBought.CombineLatest().Select(l => l.Any(val => val));
    }
    /// <summary>
    /// Same source as atLeastOneBought, but the result is true only when every operation in the
    /// last subcategory is owned.
    /// </summary>
    private IObservable<bool> allBought(ResourceType cat)
    {
        var cMain = gc.FindCategory(cat);
        var lastSub = cMain.subcategories.Last();
        var ops = lastSub.operations;
        var wasBought = ops.Select(op => gc.ownedItem(op.id));
        return wasBought.CombineLatestValuesAreAllTrue();
    }

    #endregion

    #region Unlock Achievement

     private void Unlock(AchievementDescription achievement)
     {
        Debug.Log("PGP unlock called for achievement: " + achievement.name);
        // Progress 100.0 is a full unlock. The id is stored only on success, and stored ids are
        // skipped on later rebuilds, so a failed report is made again on the next one.
        Social.ReportProgress(achievement.id, 100.0, success =>
        {
            Debug.Log("PGP achievement success: " + achievement.name);
            if (success)
                gc.player.persistent.reportedAchievements[achievement.id] = true;
        });
     }
#endregion

#region ShowLiderboards
     /// <summary>
     /// The result of the report is only logged; a failed score report is not retried, and the next
     /// level change sends a new one.
     /// </summary>
     private void ReportLiderboard(string board, int value)
     {
        Debug.Log("PGP score report: " + board + " value: " + value);
        Social.ReportScore(value, board, success =>
        {
            Debug.Log("PGP score success: " + board + " value: " + value);
        });
     }
#endregion

#region ButtonClick
    /// <summary>
    /// Signs in first when needed; a failed sign-in silently does nothing, and exceptions from
    /// opening the UI are logged instead of reaching the caller.
    /// </summary>
    public void ShowLiderboards()
    {
        Debug.Log("AchievementController: liderboards");
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate(success =>
            {
                Debug.Log("AchievementController: auth on demand response" + success);
                #region Handle Braches
                if (success)
                {
                    try
                    {
                        PlayGamesPlatform.Instance.ShowLeaderboardUI(levelLeaderBoardId);
                    }
                    catch (Exception ex)
                    {
                        Debug.Log("AchievementController: liderboard show exception catch: " + ex.Message);
                    }
                }
                #endregion
            });
        }
        else
        {
            try
            {
                PlayGamesPlatform.Instance.ShowLeaderboardUI(levelLeaderBoardId);
            }
            catch (Exception ex)
            {
                Debug.Log("AchievementController: liderboard show exception catch: " + ex.Message);
            }
        }
    }
    /// <summary>
    /// Same sign-in-then-show flow as ShowLiderboards, but opens the achievements list.
    /// </summary>
    public void ShowAchievements()
    {
        Debug.Log("AchievementController: achievements show");
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate(success =>
            {
                Debug.Log("AchievementController: auth on demand response " + success);
                #region Handle Braches
                if (success)
                {
                    try
                    {
                        PlayGamesPlatform.Instance.ShowAchievementsUI();
                    }
                    catch (Exception ex)
                    {
                        Debug.Log("AchievementController: liderboard show exception catch: " + ex.Message);
                    }
                }
                #endregion
            });
        }
        else
        {
            try
            {
                PlayGamesPlatform.Instance.ShowAchievementsUI();
            }
            catch (Exception ex)
            {
                Debug.Log("AchievementController: liderboard show exception catch: " + ex.Message);
            }
        }
    }
    #endregion
}
