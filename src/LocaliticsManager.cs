/*
 * Reports game analytics to Localytics. Awake configures the SDK and opens its session. Init binds
 * the persisted LocalyticsData and subscribes to player, tutorial, ads, market and stock streams.
 * Each handler either tags an event at once through the SendEvent overloads, adds to the
 * cached-event tree that FlushEvents sends later, updates per-session counters, or sets a bucketed
 * custom dimension. CheckSession runs from Init and on resume, and starts a new game session after
 * a long pause, a level drop or when none exists, sending end-of-session summaries first. Revenue
 * is converted to rubles in a coroutine before it is tagged and added to the running total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DSSDK;
using SimpleJSON;
using UniRx;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using LocalyticsUnity;

public class LocaliticsManager : MonoBehaviour
{
    /// <summary>
    /// Used both as the SDK session timeout and by CheckSession's own pause test: 300 seconds, five
    /// minutes.
    /// </summary>
    private static float timeoutSecs = 300;
    private PlayerData player;
    /// <summary>
    /// Lives in player.persistent, so session counters, flags and cached totals are saved with the
    /// player. It stays null until Init runs, and OnPause(true) reads it, so Init has to come
    /// first.
    /// </summary>
    private LocalyticsData data;

    public AdsManager ads;
    public InappController inApps;
    public MarketController market;
    private TutorialPlayer tutorialPlayer;
    public static string mainCurrency = "RUB";
    /// <summary>
    /// Upper bounds for the session-number dimension. Each bucket runs from the previous bound plus
    /// one, so session 7 gives "6-10" and anything above 200 gives "200+".
    /// </summary>
    private static List<int> sessionDimList = new List<int>() { 0, 5, 10, 25, 50, 100, 200 };
    /// <summary>
    /// Upper bounds for the total-revenue dimension. A total of 60 lands in "50-100", and above
    /// 3000 gives "3000+".
    /// </summary>
    private static List<float> totalCashList = new List<float>() { 1, 10, 50, 100, 150, 250, 500, 1000, 2000, 3000 };
    /// <summary>
    /// Collects every subscription made in Init so that a repeated Init can drop the old ones with
    /// DisconnectAll before it subscribes again.
    /// </summary>
    private ConnectionCollector connections = new ConnectionCollector();

    private void Awake()
    {
        Debug.Log("Localytics Initialization!");
        // If registration throws, Awake returns here, so no session is opened and none of the
        // session handlers below are attached.
        try {
            Localytics.RegisterForMessagingEvents();
            Localytics.RegisterForAnalyticsEvents();
            Localytics.SessionTimeoutInterval = (long)timeoutSecs;
        }
        catch (Exception e) {
            Debug.LogError("Localytics AUth error " + e.Message);
            return;
        }
        Localytics.PushDisabled = false;
        try {
            Localytics.TestModeEnabled = false;
            Debug.Log("Localytics Initialization Finished");
            Localytics.OnLocalyticsSessionWillOpen += delegate(bool isFirst, bool isUpgrade, bool isResume) {
                Debug.Log(String.Format("LocalyticsSessionWillOpen isFirst: {0} isUpgrade: {1} isResume: {2}", isFirst, isUpgrade, isResume));
            };
            // The installSend flag is kept in the persisted data, so Install is tagged once per
            // saved profile rather than on every launch.
            Localytics.OnLocalyticsSessionDidOpen += delegate(bool isFirst, bool isUpgrade, bool isResume) {
                Debug.Log(String.Format("LocalyticsSessionDidOpen isFirst: {0} isUpgrade: {1} isResume: {2}", isFirst, isUpgrade, isResume));
                if (!this.data.installSend) {
                    this.SendEvent(LocaliticsEventType.Install, new Dictionary<string, string>(), 0);
                    this.data.installSend = true;
                }
            };
            Localytics.OnLocalyticsSessionWillClose += delegate {
                Debug.Log("LocalyticsSessionWillClose");
            };
            Localytics.OpenSession();
            Debug.Log("Localytics awake finished!");
        }
        catch (Exception e) {
            Debug.LogError("Localytics mega error " + e.Message);
        }
    }

    /// <summary>
    /// Closes the current game session with summary events and opens a new one. Cached totals are
    /// flushed first, so they go out under the old session number before sessionNum is incremented.
    /// </summary>
    private void IncrementSession()
    {
        Debug.Log("Localytics session incrementation");
        this.FlushEvents();
        if (this.data.session != null) {
            LocalyticsSessionInfo session = this.data.session;
            // Length runs from the session start to the last pause, not to now. For example, a
            // start at 10:00:00 and a pause at 10:12:30 give "12.50".
            double lengthMinutes = (this.data.session.lastPauseTime - this.data.session.start).TotalSeconds / 60.0;
            Dictionary<string, string> endProps = this.LevelAndSession(this.data.sessionNum.Value, this.player.level.Value);
            // The session's recorded level is compared with the current one, and the dev summary
            // with currency flows is only sent when the level has not fallen below it.
            bool levelNotDropped = this.data.session.playerLevel <= this.player.level.Value;
            // A saved session without a click map gets zeroed counts for the four categories, so
            // the lookups below do not throw.
            if (session.catActionClicks == null) {
                Debug.LogError("localytics session corrupted");
                session.catActionClicks = new Dictionary<ResourceType, int>();
                this.data.session.catActionClicks[ResourceType.Joy] = 0;
                this.data.session.catActionClicks[ResourceType.Health] = 0;
                this.data.session.catActionClicks[ResourceType.Knowledge] = 0;
                this.data.session.catActionClicks[ResourceType.Money] = 0;
            }
            endProps["Ruble"] = this.player.money.Value.ToString();
            endProps["Gold"] = this.player.hardMoney.Value.ToString();
            endProps["Joy"] = session.catActionClicks[ResourceType.Joy].ToString();
            endProps["Knowledge"] = session.catActionClicks[ResourceType.Knowledge].ToString();
            endProps["Health"] = session.catActionClicks[ResourceType.Health].ToString();
            endProps["Money"] = session.catActionClicks[ResourceType.Money].ToString();
            endProps["Session length"] = string.Format("{0:0.00}", lengthMinutes);
            int totalClicks = session.catActionClicks[ResourceType.Joy] + session.catActionClicks[ResourceType.Health] + session.catActionClicks[ResourceType.Knowledge] + session.catActionClicks[ResourceType.Money];
            endProps["Total"] = totalClicks.ToString();
            this.SendEvent(LocaliticsEventType.SessionEnd, endProps, 0);
            if (levelNotDropped) {
                Dictionary<string, string> devProps = this.LevelAndSession(this.data.sessionNum.Value, this.player.level.Value);
                // Net change over the session, while the plus and minus keys carry the gross
                // flows. Money of 1500 against a rubleStart of 1000 gives "500".
                devProps["Ruble total"] = (this.player.money.Value - session.rubleStart).ToString();
                devProps["Gold total"] = (this.player.hardMoney.Value - session.goldStart).ToString();
                devProps["Ruble+"] = session.rublePlus.ToString();
                devProps["Ruble-"] = session.rubleMinus.ToString();
                devProps["Gold+"] = session.goldPlus.ToString();
                devProps["Gold-"] = session.goldMinus.ToString();
                this.SendEvent(LocaliticsEventType.SessionEndDev, devProps, 0);
            }
        }
        // Snapshots the starting balances and level. The next end summary uses them, and so does
        // CheckSession's level-drop test.
        this.data.session = new LocalyticsSessionInfo();
        this.data.session.start = DateTime.Now;
        this.data.session.lastPauseTime = this.data.session.start;
        this.data.session.goldStart = this.player.hardMoney.Value;
        this.data.session.rubleStart = this.player.money.Value;
        this.data.session.playerLevel = this.player.level.Value;
        this.data.session.catActionClicks = new Dictionary<ResourceType, int>();
        this.data.session.catActionClicks[ResourceType.Joy] = 0;
        this.data.session.catActionClicks[ResourceType.Health] = 0;
        this.data.session.catActionClicks[ResourceType.Knowledge] = 0;
        this.data.session.catActionClicks[ResourceType.Money] = 0;
        // Incrementing the reactive counter also fires the SessionNumber dimension subscription
        // once Init has made it. The start event then carries the new number.
        this.data.sessionNum.Value++;
        Dictionary<string, string> startProps = this.LevelAndSession(this.data.sessionNum.Value, this.player.level.Value);
        startProps["Loading time"] = string.Format("{0:0.00}", GameController.loadingTime);
        // Cleared after reporting, so only the first session after a load reports a real loading
        // time and later ones send "0.00".
        GameController.loadingTime = 0.0;
        this.SendEvent(LocaliticsEventType.SessionStart, startProps, 0);
    }

    /// <summary>
    /// Maps each event type to the tag name sent to Localytics. Types not in the switch get an
    /// empty name.
    /// </summary>
    private static string EventName(LocaliticsEventType type)
    {
        switch (type) {
            case LocaliticsEventType.Ads:
                return "Advertisment";
            case LocaliticsEventType.Death:
                return "Death";
            case LocaliticsEventType.Events:
                return "Events";
            case LocaliticsEventType.GoldDec:
                return "Gold dec";
            case LocaliticsEventType.GoldInc:
                return "Gold inc";
            case LocaliticsEventType.Install:
                return "install";
            case LocaliticsEventType.Revenue:
                return "Revenue";
            case LocaliticsEventType.RubDec:
                return "Rub dec";
            case LocaliticsEventType.RubInc:
                return "Rub inc";
            case LocaliticsEventType.SessionEnd:
                return "Session end";
            case LocaliticsEventType.SessionEndDev:
                return "Session end dev";
            case LocaliticsEventType.SessionStart:
                return "Session start";
            case LocaliticsEventType.LevelUp:
                return "Level up";
            case LocaliticsEventType.ErrorReport:
                return "Error";
            case LocaliticsEventType.Tutorial:
                return "Tutorial";
            case LocaliticsEventType.Sales:
                return "Sales";
            case LocaliticsEventType.DC:
                return "DC";
        }
        return string.Empty;
    }

    /// <summary>
    /// Pausing only stamps the time. On resume, CheckSession decides from that stamp whether a new
    /// session begins. Only the resume branch checks that data is set.
    /// </summary>
    public void OnPause(bool pause)
    {
        if (pause) {
            this.data.session.lastPauseTime = DateTime.Now;
        }
        else if (this.data != null) {
            this.CheckSession();
        }
    }

    /// <summary>
    /// Quitting is handled as a pause, so the stored pause time serves as the session's end when
    /// the next launch closes it.
    /// </summary>
    public void OnQuit()
    {
        this.OnPause(true);
    }

    private void CheckSession()
    {
        // Starts a new session in three cases: there is no session yet, the level has dropped, or
        // the pause lasted too long. A pause at 10:00 with a resume at 10:06 is 360 s, which is
        // over 300, so a new session starts; a resume at 10:04 continues the old one.
        if (this.data.session == null || this.player.level.Value < this.data.session.playerLevel ||
            (DateTime.Now - this.data.session.lastPauseTime).TotalSeconds > timeoutSecs) {
            // Failures are logged and not rethrown, so Init and the resume path carry on.
            try {
                this.IncrementSession();
            }
            catch (Exception e) {
                Debug.LogError("localytics increment session exception: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Must run after GameController has its player and scene. The order below matters: data is
    /// bound before any handler reads it, and CheckSession runs before the handlers that write to
    /// data.session, so a session exists when they fire.
    /// </summary>
    public void Init()
    {
        connections.DisconnectAll();
        this.player = GameController.instance.player;
        this.tutorialPlayer = GameController.instance.scene.tutorial;
        if (this.player.persistent.localyticsCachedData == null) {
            this.player.persistent.localyticsCachedData = new LocalyticsData();
        }
        this.data = this.player.persistent.localyticsCachedData;
        
        connections.add = player.level.Subscribe(level => {
            // Groups levels by five. Level 7 gives 7 - 6 % 5 = 6, so "6-10"; level 5 gives 5 - 4 %
            // 5 = 1, so "1-5".
            int rangeStart = level - (level - 1) % 5;
            string range = string.Format("{0}-{1}", rangeStart, rangeStart + 4);
            this.SetCustomDim(CustomDimensions.Level, range);
        });

        // Press-type tutorial steps are filtered out; every other step is tagged right away.
        connections.add = this.tutorialPlayer.TutorialStepEvent.Where(e => e.type != TutorialTask.Type.Press).Subscribe(task => {
            this.SendTutorialEvent(task.StepName(), task.stepNum, task.tutorialName);
        });

        connections.add = this.data.sessionNum.Subscribe(session => {
            string range = null;
            int previous = 0;
            // Takes the first bound at or above the session number, with the previous bound plus
            // one as the low end. Session 30 passes 0, 5, 10 and 25 and stops at 50, which gives
            // "26-50".
            foreach (int sessionDim in sessionDimList) {
                if (session <= sessionDim) {
                    range = string.Format("{0}-{1}", previous + 1, sessionDim);
                    break;
                }
                previous = sessionDim;
            }
            if (range == null) {
                range = sessionDimList.Last<int>().ToString() + "+";
            }
            this.SetCustomDim(CustomDimensions.SessionNumber, range);
        });

        connections.add = this.data.paymentCount.Subscribe(count => {
            string range = null;
            // Counts up to 10 are reported exactly, for example 3 gives "3". Higher counts are
            // grouped by tens up to "31+".
            if (count <= 10) {
                range = count.ToString();
            }
            else if (count <= 20) {
                range = "11-20";
            }
            else if (count <= 30) {
                range = "21-30";
            }
            else {
                range = "31+";
            }
            if (range == null) return;
            this.SetCustomDim(CustomDimensions.PaymentCount, range);
        });
        
        connections.add = this.player.vkData.totalFriendsInvitedCount.Subscribe(count => {
            string range = null;
            // Zero or negative counts report "0"; otherwise counts fall into widening buckets up
            // to "101+".
            if (count <= 0) {
                range = "0";
            }
            else if (count == 1) {
                range = "1";
            }
            else if (count <= 5) {
                range = "2-5";
            }
            else if (count <= 10) {
                range = "6-10";
            }
            else if (count <= 25) {
                range = "11-25";
            }
            else if (count <= 50) {
                range = "26-50";
            }
            else if (count <= 100) {
                range = "51-100";
            }
            else {
                range = "101+";
            }
            this.SetCustomDim(CustomDimensions.NumberOfInvitedFriends, range);
        });
        
        
        connections.add = GameController.instance.player.vkData.vkProfileInfo.Subscribe(profile => {
            string gender = string.Empty;
            // A missing profile or an unknown gender gives "Unknown". The listed ids get
            // "Developer" instead of their gender, and that same value is also stored as the
            // Gender profile attribute below.
            if (profile == null || profile.gender == VKGender.Unknown) {
                gender = "Unknown";
            }
            else {
                switch (profile.vkId) {
                    case "100000001":
                    case "100000002":
                    case "100000003":
                    case "100000004":
                    case "100000005":
                    case "100000006":
                        gender = "Developer";
                        break;
                    default:
                        gender = profile.gender.ToString();
                        break;
                }
            }
            this.SetCustomDim(CustomDimensions.Gender, gender);
            // Age and name attributes are set only when a profile exists; a null profile only
            // updates the Gender dimension.
            if (profile != null) {
                int age = profile.age;
                string range = null;
                // Bounds are inclusive: 18 gives "11-18" and 56 gives "36-56", while 57 gives
                // "56+".
                if (age <= 10) {
                    range = "1-10";
                }
                else if (age <= 18) {
                    range = "11-18";
                }
                else if (age <= 35) {
                    range = "19-35";
                }
                else if (age <= 56) {
                    range = "36-56";
                }
                else {
                    range = "56+";
                }
                this.SetCustomDim(CustomDimensions.Age, range);
                this.SetProfileAtribute(ProfileAttributes.Age, profile.age.ToString());
                this.SetProfileAtribute(ProfileAttributes.FirstName, profile.firstName);
                this.SetProfileAtribute(ProfileAttributes.LastName, profile.lastName);
                this.SetProfileAtribute(ProfileAttributes.Gender, gender);
                this.SetProfileAtribute(ProfileAttributes.VkId, profile.vkId.ToString());
            }
        });
        
        connections.add = this.data.totalCash.Subscribe(total => {
            float previous = 0.0f;
            string range = null;
            // Same walk as the session buckets, but the low end is the previous bound itself. A
            // total of 60 gives "50-100", and a total of 0.5 gives "0-1".
            foreach (float totalCash in totalCashList) {
                if (total <= totalCash) {
                    range = string.Format("{0}-{1}", previous, totalCash);
                    break;
                }
                previous = totalCash;
            }
            if (range == null) {
                range = totalCashList.Last<float>().ToString() + "+";
            }
            this.SetCustomDim(CustomDimensions.GetCash, range);
        });

        connections.add = this.player.statusdssdk.Subscribe(status => {
            Debug.Log("statusdssdk" + (status == DSInitType.Success));
            this.SetCustomDim(CustomDimensions.DC, status == DSInitType.Success ? "YES" : "NO");
            Debug.Log("statusdssdk status finish");
        });

        // Called here so that a session exists, even on first run when data.session is null,
        // before the handlers below update its counters.
        this.CheckSession();
        // On each level change, cached totals are flushed and the session's recorded level moves
        // up, so the level-drop test in CheckSession compares against the latest level.
        connections.add = this.player.level.SubscribeUpdates(level => {
            this.FlushEvents();
            this.data.session.playerLevel = level;
        });
        connections.add = this.player.marketItemApplied.Subscribe(item => {
            // Only gold purchases count as payments. Empty price or currency text falls back to
            // fixed values. Revenue is passed with a 0.7 multiplier, so a 100 RUB price records
            // 70.
            if (item.action == MarketAction.BuyGold) {
                this.data.paymentCount.Value++;
                SkuItem infoItem = this.inApps.InfoItem(item.id);
                float price = infoItem.priceText.Value == string.Empty ? 100.11f : float.Parse(infoItem.priceText.Value);
                string currency = infoItem.currencyId.Value == string.Empty ? "UAH" : infoItem.currencyId.Value;
                // The store purchase id, or a placeholder text, travels as the Aux property of the
                // Revenue event.
                string purchaseId = item.skuItem.lastPurchase != null ? item.skuItem.lastPurchase.definition.id : "lastPurchase was not set";
                this.ConvertAndCollectCashStat(LocaliticsManager.RevenueType.InApp, price, currency, item.name, 0.7f, purchaseId, item.id);
            }
        });
        // Store error messages are tagged at once as Error events with the base level and session
        // properties.
        connections.add = market.inapp.error.Subscribe(val => {
            Dictionary<string, string> dictionary = this.LevelAndSession();
            dictionary["message"] = val;
            this.SendEvent(LocaliticsEventType.ErrorReport, dictionary, 0);
        });
        connections.add = this.player.opApplyied.Subscribe(op => {
            // Static ops are not counted. A category missing from the map is logged and starts at
            // 1.
            if (!op.isStatic) {
                if (!this.data.session.catActionClicks.ContainsKey(op.catType)) {
                    Debug.LogError("session cat error on cat: " + op.catType);
                    this.data.session.catActionClicks[op.catType] = 1;
                }
                else {
                    this.data.session.catActionClicks[op.catType]++;
                }
            }
        });
        // Tags LevelUp with the level from the update itself rather than re-reading player.level.
        connections.add = this.player.level.SubscribeUpdates(level => {
            Dictionary<string, string> dictionary = this.LevelAndSession(this.data.sessionNum.Value, level);
            this.SendEvent(LocaliticsEventType.LevelUp, dictionary, 0);
        });
        connections.add = this.player.eventOccured.Subscribe(op => {
            // Each game event is cached with a value of 1 under "Good" or "Bad". Repeats of the
            // same name add up and go out on flush under the "Count" key.
            this.CacheEvent(LocaliticsEventType.Events, GameDataUtils.IsPositive(op) ? "Good" : "Bad", op.name, 1.0);
        });
        // Item2 splits the video stream: true is reported as "rewarded video" and false as "int
        // video" in the next handler. Started is never tagged, and only Finished adds a fixed
        // ruble revenue.
        connections.add = ads.videoShow.Where(res => res.Item2).Subscribe(result => {
            string status = string.Empty;
            switch (result.Item1) {
                case ShowResult.Failed:
                    status = "Fail";
                    break;
                case ShowResult.Finished:
                    status = "Finished";
                    break;
                case ShowResult.Skipped:
                    status = "Skipped";
                    break;
                case ShowResult.Started:
                    status = "Started";
                    break;
            }
            if (result.Item1 != ShowResult.Started) {
                this.SendAdsEvent("rewarded video", status, "UnityAds");
            }
            if (result.Item1 == ShowResult.Finished) {
                this.ConvertAndCollectCashStat(RevenueType.UnityAdsVideo, 0.45736334f, mainCurrency, string.Empty);
            }
        });
        connections.add = ads.videoShow.Where(res => !res.Item2).Subscribe(result => {
            string status = string.Empty;
            if (result.Item1 == ShowResult.Failed) {
                status = "Fail";
            }
            else if (result.Item1 == ShowResult.Finished) {
                status = "Finished";
            }
            else if (result.Item1 == ShowResult.Skipped) {
                status = "Skipped";
            }
            else if (result.Item1 == ShowResult.Started) {
                status = "Started";
            }
            if (result.Item1 != ShowResult.Started) {
                this.SendAdsEvent("int video", status, "UnityAds");
            }
            if (result.Item1 == ShowResult.Finished) {
                this.ConvertAndCollectCashStat(RevenueType.UnityAdsVideo, 0.87f, mainCurrency, string.Empty);
            }
        });
        // For AdMob interstitials only a click produces revenue; closes and failures are tagged
        // without any.
        connections.add = ads.admobResult.Subscribe(result => {
            string status = string.Empty;
            if (result == AdsManager.AdmobInterstitialResult.Clicked) {
                status = "Clicked";
            }
            else if (result == AdsManager.AdmobInterstitialResult.NonClicked) {
                status = "Closed";
            }
            else if (result == AdsManager.AdmobInterstitialResult.Failed) {
                status = "Fail";
            }
            else if (result == AdsManager.AdmobInterstitialResult.Started) {
                status = "Started";
            }
            if (result != AdsManager.AdmobInterstitialResult.Started) {
                this.SendAdsEvent("int image", status, "AdMob");
            }
            if (result == AdsManager.AdmobInterstitialResult.Clicked) {
                this.ConvertAndCollectCashStat(RevenueType.Admob, 1.15f, mainCurrency, string.Empty);
            }
        });
        // Offerwall gold is turned into rubles at a fixed rate, so 40 gold gives 5.
        connections.add = ads.offerWallGoldGain.Subscribe(amount => {
            float rate = 0.125f;
            this.ConvertAndCollectCashStat(RevenueType.Offerwall, amount * rate, mainCurrency, string.Empty);
        });
     
        // Gold-bought rubles are tagged at once with the current level. All other ruble gains are
        // cached and summed per level, category and name until the next flush.
        connections.add = this.player.rubleGain.Subscribe(e => {
            this.data.session.rublePlus += e.amount;
            string type = string.Empty;
            switch (e.type) {
                case RubleGain.Gold:
                    type = "By gold";
                    break;
                case RubleGain.Job:
                    type = "Job";
                    break;
                case RubleGain.Salary:
                    type = "Business";
                    break;
                case RubleGain.Event:
                    type = "Events";
                    break;
            }
            if (type == "By gold") {
                this.SendEvent(LocaliticsEventType.RubInc, this.player.level.Value, type, e.name, e.amount, 0, null, null);
            }
            else {
                this.CacheEvent(LocaliticsEventType.RubInc, type, e.name, e.amount);
            }
        });
        
        // Spending on actions is cached and summed. Spending on items and events is tagged
        // immediately.
        connections.add = this.player.rubleSpent.Subscribe(e => {
            this.data.session.rubleMinus += e.amount;
            string type = string.Empty;
            bool cache = false;
            switch (e.type) {
                case RubleSpend.Action:
                    type = CatToName(e.cat);
                    cache = true;
                    break;
                case RubleSpend.Item:
                    type = CatToName(e.cat);
                    break;
                case RubleSpend.Event:
                    type = "Events";
                    break;
            }
            if (cache) {
                this.CacheEvent(LocaliticsEventType.RubDec, type, e.name, e.amount);
            }
            else {
                this.SendEvent(LocaliticsEventType.RubDec, type, e.name, e.amount, 0, null, null);
            }
        });
        
        connections.add = this.player.goldGain.Subscribe(e => {
            this.data.session.goldPlus += e.ammount;
            string type = string.Empty;
            string eventName = e.name;
            switch (e.type) {
                case GoldGain.InApp:
                    type = "Inapp";
                    break;
                case GoldGain.Offerwall:
                    type = "Offerwall";
                    break;
                case GoldGain.VideoAds:
                    type = "Advertisment";
                    break;
                case GoldGain.Free:
                    type = "Free";
                    break;
                case GoldGain.InviteFriend:
                    type = "VK";
                    eventName = "Invite";
                    break;
                case GoldGain.VKJoinGroup:
                    type = "VK";
                    eventName = "JoinGroup";
                    break;
                case GoldGain.VKLogin:
                    type = "VK";
                    eventName = "Login";
                    break;
                case GoldGain.Ds:
                    type = "dc";
                    break;
            }
            // These name-based overrides run after the switch, so they take precedence over the
            // gain type.
            if (e.name == "tutorial") {
                type = "tutorial";
                eventName = tutorialPlayer.GetCurrentTutorialStepName();
            }
            if (e.name != null && e.name.StartsWith("stock")) {
                type = "sales";
            }
            this.SendEvent(LocaliticsEventType.GoldInc, type, eventName, e.ammount, 0, null, null);
        });
        connections.add = GameController.instance.stockController.stockEvent.Subscribe(e => {
            Dictionary<string, string> dictionary = this.LevelAndSession(this.data.sessionNum.Value, this.player.level.Value);
            // Item2 is shown one-based, so index 0 is reported as "Sale1".
            dictionary.Add("Name", "Sale" + (e.Item2 + 1));
            dictionary.Add("Status", e.Item1 == StockEvent.StockPurchased ? "Purchase" : "Drop");
            this.SendEvent(LocaliticsEventType.Sales, dictionary, 0);
        });
        connections.add = this.player.goldSpent.Subscribe(e => {
            this.data.session.goldMinus += e.ammount;
            string type = string.Empty;
            switch (e.type) {
                case GoldSpend.PremiumItems:
                    type = "Premium";
                    break;
                case GoldSpend.Stats:
                    type = "Stats";
                    break;
                case GoldSpend.Death:
                    type = "Resurect";
                    break;
                case GoldSpend.Rubles:
                    type = "Rubles";
                    break;
                case GoldSpend.BuyNowWithCat:
                    type = CatToName(e.cat);
                    break;
                case GoldSpend.SpeedUp:
                    type = CatToName(e.cat);
                    break;
            }
            // Goes in through the include parameter, so it is merged into the GoldDec properties
            // next to the base keys.
            Dictionary<string, string> dictionary = new Dictionary<string, string>() {
                ["Action Type"] = e.type == GoldSpend.SpeedUp ? "SpeedUp" : "Buy"
            };
            this.SendEvent(LocaliticsEventType.GoldDec, type, e.name, e.ammount, 0, null, dictionary);
        });
        connections.add = player.dcEvent.Subscribe(e => {
            var dictionary = LevelAndSession(data.sessionNum.Value, player.level.Value);
            dictionary["Offer"] = e.name;
            SendEvent(LocaliticsEventType.DC, dictionary);
            Debug.Log("dcEvent finish");
        });
        connections.add = player.died.Subscribe(reason => {
            string cause = string.Empty;
            // Death states not listed leave Reason empty.
            switch (reason) {
                case PlayerState.LowHealth:
                    cause = "Health";
                    break;
                case PlayerState.LowJoy:
                    cause = "Joy";
                    break;
                case PlayerState.LowKnowledge:
                    cause = "Knowledge";
                    break;
            }
            Dictionary<string, string> dictionary = LevelAndSession(data.sessionNum.Value, player.level.Value);
            dictionary["Reason"] = cause;
            SendEvent(LocaliticsEventType.Death, dictionary);
        });
    }

    /// <summary>
    /// Starts the coroutine on this MonoBehaviour so callers can fire and forget. The conversion
    /// and tagging happen later, after any web request finishes.
    /// </summary>
    private void ConvertAndCollectCashStat(RevenueType type, float amount, string currency, string offerName = "", float debuff = 1f, string aux = null, string itemId = null)
    {
        StartCoroutine(this.ConvertAndCollectCashStatCoroutine(type, amount, currency, offerName, debuff, aux, itemId));
    }

    private IEnumerator ConvertAndCollectCashStatCoroutine(RevenueType type, float amount, string currency, string offerName = "", float debuff = 1f, string aux = null, string itemId = null)
    {
        float rubRevenue = amount;
        // Only non-RUB amounts make a web request. If it fails, the amount stays in its original
        // units but is still recorded below.
        if (currency != "RUB") {
            WWW www = new WWW(MakeCurrenciesRequest(currency));
            yield return www;
	        if (string.IsNullOrEmpty(www.error)) {
		        JSONNode jsonResult = JSON.Parse(www.text);
                float usdFromRub = jsonResult["quotes"]["USDRUB"].AsFloat;
                float usdFromCurr = jsonResult["quotes"]["USD" + currency].AsFloat;
                // Both quotes are per US dollar, so the amount goes through dollars to reach
                // rubles. For example, 100 UAH with USDUAH 40 and USDRUB 90 gives 100 / 40 * 90 =
                // 225 RUB. A missing quote parses as 0 and leaves the amount unconverted, as a
                // failed request does.
                if (usdFromCurr > 0 && usdFromRub > 0) {
                    rubRevenue = rubRevenue / usdFromCurr * usdFromRub;
                }
            }
            else {
                Debug.LogError("currency convertion failed");
            }
        }
        // The multiplier is applied after conversion, so it scales the ruble value.
        rubRevenue *= debuff;
        string cat = "inapp";
        if (type > RevenueType.InApp) {
            cat = "advertisment";
            yield break;
        }
        string offer = offerName;
        if (type == RevenueType.Admob) {
            offer = "Admob";
        }
        else if (type == RevenueType.Offerwall) {
            offer = "Offerwall";
        }
        else if (type == RevenueType.Ogury) {
            offer = "Ogury";
        }
        else if (type == RevenueType.UnityAdsVideo) {
            offer = "Unityads";
        }
        // For in-app revenue the lifetime value is passed in hundredths of a ruble, so 70.5
        // becomes 7050.
        long ltv = 0;
        if (type == RevenueType.InApp) {
            ltv = (long)(rubRevenue * 100);
        }
        Dictionary<string, string> include = new Dictionary<string, string>();
        if (cat == "advertisment") {
            include["Type"] = "No detail";
        }
        else {
            // Item ids starting with "stock" are reported as Sales and all others as Shop.
            include["Type"] = itemId.StartsWith("stock") ? "Sales" : "Shop";
        }
        this.SendEvent(LocaliticsEventType.Revenue, cat, offer, rubRevenue, ltv, aux, include);
        // Adding to the reactive total also fires the GetCash dimension handler set up in Init.
        this.data.totalCash.Value += rubRevenue;
        if (!GameController.isReleaseBuild) {
            Debug.Log("result rub revenue: " + rubRevenue + " for offer: " + offer);
        }
    }

    /// <summary>
    /// Builds the quote request for RUB and the given currency. The response's "quotes" entries are
    /// read in the coroutine above.
    /// </summary>
    private string MakeCurrenciesRequest(string currency)
    {
        string url = string.Format("http://apilayer.net/api/live?access_key=YOUR_APILAYER_ACCESS_KEY&currencies=RUB,{0}", currency);
        Debug.Log("currency request for " + currency);
        return url;
    }

    /// <summary>
    /// The enum value is cast to the dimension slot number, so the order of CustomDimensions
    /// decides which slot each value goes to.
    /// </summary>
    private void SetCustomDim(CustomDimensions index, string value)
    {
        if (!GameController.isReleaseBuild) {
            Debug.Log("Localytics setting custom dim: " + index.ToString() + " value: " + value);
        }
        Localytics.SetCustomDimension((int)index, value);
    }

    private void SetProfileAtribute(ProfileAttributes attribute, string value)
    {
        if (!GameController.isReleaseBuild) {
            Debug.Log(string.Concat("Localytics setting profile attribute: ", attribute.ToString(), " value: ", value));
        }
        // Profile attributes are logged in non-release builds but only sent outside the editor.
        if (!Application.isEditor) {
            Localytics.SetProfileAttribute(attribute.ToString(), value, Localytics.ProfileScope.Application);
        }
    }

    /// <summary>
    /// Several premium categories share the name "Premium", and any category not listed is reported
    /// as "Invalid".
    /// </summary>
    private static string CatToName(ResourceType cat)
    {
        switch (cat) {
            case ResourceType.Cars:
                return "Cars";
            case ResourceType.Clothes:
                return "Clothes";
            case ResourceType.Doge:
                return "Premium";
            case ResourceType.Gadgets:
                return "Gadgets";
            case ResourceType.Girls:
                return "Girls";
            case ResourceType.Health:
                return "Health";
            case ResourceType.Joy:
                return "Joy";
            case ResourceType.Knowledge:
                return "Knowledge";
            case ResourceType.Money:
                return "Money";
            case ResourceType.PremiumShop:
                return "Premium";
            case ResourceType.PussyCat:
                return "Premium";
            default:
                return "Invalid";
        }
    }

    private Dictionary<string, string> LevelAndSession()
    {
        return this.LevelAndSession(this.data.sessionNum.Value, this.player.level.Value);
    }

    /// <summary>
    /// Base properties that almost every event starts from; the callers then add their own keys on
    /// top.
    /// </summary>
    private Dictionary<string, string> LevelAndSession(int sNum, int level)
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        dictionary["Session num"] = sNum.ToString();
        dictionary["Level"] = level.ToString();
        dictionary["Vk Id"] = SuspiciousVKWrapper.GetVkId();
        return dictionary;
    }

    public void SendAdsEvent(string cat, string status, string provider)
    {
        Dictionary<string, string> dictionary = this.LevelAndSession(this.data.sessionNum.Value, this.player.level.Value);
        dictionary["Category"] = cat;
        dictionary["Status"] = status;
        // Loading is "Fail" only for a failed show; every other status counts as "Loaded".
        dictionary["Loading"] = ((status != "Fail") ? "Loaded" : "Fail");
        dictionary["Provider name"] = provider;
        this.SendEvent(LocaliticsEventType.Ads, dictionary, 0);
    }

    public void SendEvent(LocaliticsEventType type, string cat, string name, double value, long clv = 0, string aux = null, Dictionary<string, string> include = null)
    {
        this.SendEvent(type, this.player.level.Value, cat, name, value, clv, aux, include);
    }

    /// <summary>
    /// Property order matters. Include entries can overwrite Category and Name, Aux comes after
    /// them, and the value key is written last. Ruble, Gold, Count or Revenue is chosen from the
    /// event type.
    /// </summary>
    public void SendEvent(LocaliticsEventType type, int level, string cat, string name, double value, long clv = 0, string aux = null, Dictionary<string, string> include = null)
    {
        Dictionary<string, string> dictionary = this.LevelAndSession(this.data.sessionNum.Value, level);
        dictionary["Category"] = cat;
        dictionary["Name"] = name;
        if (include != null) {
            foreach (KeyValuePair<string, string> item in include) {
                dictionary[item.Key] = item.Value;
            }
        }
        if (aux != null) {
            dictionary["Aux"] = aux;
        }
        string key = string.Empty;
        if (type == LocaliticsEventType.Ads || type == LocaliticsEventType.RubDec || type == LocaliticsEventType.RubInc) {
            key = "Ruble";
        }
        else if (type == LocaliticsEventType.GoldDec || type == LocaliticsEventType.GoldInc) {
            key = "Gold";
        }
        else if (type == LocaliticsEventType.Events) {
            key = "Count";
        }
        else if (type == LocaliticsEventType.Revenue) {
            key = "Revenue";
        }
        dictionary[key] = value.ToString();
        if (type == LocaliticsEventType.GoldDec || type == LocaliticsEventType.Ads) {
            // The current market rate is added only to GoldDec and Ads events.
            dictionary["Koef"] = MarketController.currentRate.ToString();
        }
        this.SendEvent(type, dictionary, clv);
    }

    /// <summary>
    /// Accumulates values in a tree keyed by type, then level, category and name. Two Job gains of
    /// 200 and 300 at level 4 end up as one 500 entry, which goes out as a single RubInc on flush.
    /// </summary>
    public void CacheEvent(LocaliticsEventType type, string cat, string name, double value)
    {
        Dictionary<string, double> names =
            Utils.TryGetOrNew(
                Utils.TryGetOrNew(
                    Utils.TryGetOrNew(this.data.cachedEvents, type),
                    this.player.level.Value),
                cat);
        if (names.ContainsKey(name)) {
            names[name] += value;
        }
        else {
            names[name] = value;
        }
    }

    public void SendTutorialEvent(string stepName, string stepNum, string tutorialName)
    {
        Dictionary<string, string> dictionary = this.LevelAndSession();
        dictionary["Step name"] = stepName;
        dictionary["Step num"] = stepNum;
        dictionary["Tutorial name"] = tutorialName;
        this.SendEvent(LocaliticsEventType.Tutorial, dictionary, 0);
    }

    /// <summary>
    /// The only place that calls TagEvent. Non-release builds also log the name, lifetime value and
    /// every property.
    /// </summary>
    private void SendEvent(LocaliticsEventType type, Dictionary<string, string> props, long ltv = 0)
    {
        if (!GameController.isReleaseBuild) {
            string message = "sending event: " + EventName(type) + " " +
                          (ltv > 0 ? "ltv:" + ltv + " " : string.Empty);
            foreach (KeyValuePair<string, string> prop in props) {
                message += prop.Key + ":" + prop.Value + " ";
            }
            Debug.Log(message);
        }
        Localytics.TagEvent(EventName(type), props, ltv);
    }

    /// <summary>
    /// Each leaf goes out through the level overload, so every total keeps the level it was cached
    /// under. The whole tree is cleared only after everything has been sent.
    /// </summary>
    private void FlushEvents()
    {
        foreach (KeyValuePair<LocaliticsEventType, Dictionary<int, Dictionary<string, Dictionary<string, double>>>> byType in this.data.cachedEvents) {
            foreach (KeyValuePair<int, Dictionary<string, Dictionary<string, double>>> byLevel in byType.Value) {
                foreach (KeyValuePair<string, Dictionary<string, double>> byCategory in byLevel.Value) {
                    foreach (KeyValuePair<string, double> byName in byCategory.Value) {
                        Debug.Log(string.Format("flush events {0} {1} {2} {3} {4}", byType.Key, byLevel.Key, byCategory.Key, byName.Key, byName.Value));
                        SendEvent(byType.Key, byLevel.Key, byCategory.Key, byName.Key, byName.Value, 0, null, null);
                    }
                }
            }
        }
        this.data.cachedEvents.Clear();
    }

    /// <summary>
    /// Order is significant, because SetCustomDimension receives each member's integer value as the
    /// slot index.
    /// </summary>
    private enum CustomDimensions
    {
        Level,
        SessionNumber,
        PaymentCount,
        GetCash,
        Age,
        Gender,
        NumberOfInvitedFriends,
        DC
    }

    /// <summary>
    /// Member names are sent as the attribute keys through ToString, so renaming one changes the
    /// key sent.
    /// </summary>
    private enum ProfileAttributes
    {
        FirstName,
        LastName,
        Age,
        Gender,
        VkId
    }

    /// <summary>
    /// InApp must stay first, because the revenue coroutine treats every type greater than InApp as
    /// advertising.
    /// </summary>
    private enum RevenueType
    {
        InApp,
        Admob,
        Ogury,
        Offerwall,
        UnityAdsVideo
    }
}
