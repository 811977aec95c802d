/*
 * Bridges Unity to a native Android class through static JNI calls and turns its asynchronous
 * replies into coroutine results. Each request follows one pattern: a coroutine clears a response
 * field, calls the native method, then polls every frame until the matching public *Response
 * method stores the reply string. The reply is then parsed as JSON or searched for "error" and
 * "timeout". The parsed profile goes into the player's shared reactive profile property, which
 * Awake, a one-second timer and Logout also read or reset. Awake must run first, since it creates
 * the native class handle that every other call uses.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Advertisements.MiniJSON;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using System;
using System.Linq;
using UniRx;
using UnityEngine.UI;

public class SuspiciousVKWrapper : MonoBehaviour
{
    private UserOrigin userOrigin = UserOrigin.Unknown;

    /// <summary>
    /// Numeric values match the integers UserOriginResponse converts from the native reply: "1"
    /// gives Vk and "0" gives Foreign.
    /// </summary>
    public enum UserOrigin
    {
        Vk = 1,
        Foreign = 0,
        Unknown = -1
    }

    public GameController gameController;

    private AndroidJavaClass tokenActivityClass;

    /// <summary>
    /// Set only by the first Awake; later instances leave it unchanged, and GetVkId treats null as
    /// not ready.
    /// </summary>
    public static SuspiciousVKWrapper instance;

    /// <summary>
    /// Refreshed from the native IsLoggedIn call every time isLoggedIn runs, including once per
    /// second from the timer set up in Awake.
    /// </summary>
    public ReactiveProperty<bool> LoggedIn = new BoolReactiveProperty ();
    /// <summary>
    /// True while CheckUserOriginCo waits and cleared by UserOriginResponse; overlapping checks
    /// share this flag, so one reply releases every waiting coroutine.
    /// </summary>
    private bool waitingForUserOrigin;

    public string link = "http://onelink.to/oligarch";

    /// <summary>
    /// Returns the marker text "wrong VKWrapper" or "wrong profile" instead of an id when the
    /// wrapper or the stored profile is missing, so callers get a string in each case.
    /// </summary>
    public static string GetVkId()
    {
        if (instance == null)
        {
            return "wrong VKWrapper";
        }
        
        var vkProfileInfo = GameController.instance.player.vkData.vkProfileInfo.Value;
        if (vkProfileInfo == null)
        {
            return "wrong profile";
        }

        return vkProfileInfo.vkId;
    }
    
    #region Get

    public void GetProfileInfo ()
    {
        StartCoroutine (GetProfileInfoCo ());
    }

    /// <summary>
    /// Returns the value's ToString text, or an empty string when the key is absent, so a missing
    /// "sex" key falls into the Unknown gender branch.
    /// </summary>
    private string GetSafeKey (Dictionary<string, object> dict, string key)
    {
        if (dict.ContainsKey (key))
            return dict [key].ToString ();
        
        return string.Empty;
    }
    
    /// <summary>
    /// Builds a fresh profile with empty names and zero age, waits for ProfileResponse, reads only
    /// the first element of the "response" array, and publishes the result to the player. The
    /// avatar texture is set later on that same object through its reactive property, so views
    /// bound to it update when the download ends.
    /// </summary>
    public IEnumerator GetProfileInfoCo ()
    {
        var profile = new VKProfileInfo ();
        profile.country = string.Empty;
        profile.age = 0;
        profile.firstName = string.Empty;
        profile.lastName = string.Empty;

        // Cleared before the native call so the wait below cannot end on a reply left over from an
        // earlier request.
        profileResponse = null;
        tokenActivityClass.CallStatic ("GetUserProfile", new object[0]);

        // Polls once per frame with no timeout; the coroutine stays suspended until
        // ProfileResponse runs.
        while (profileResponse == null) {
            yield return null;
        }

        Debug.Log ("VKSDK(C#) GetProfileInfo " + profileResponse);

        Dictionary<string, object> dict = Json.Deserialize (profileResponse) as Dictionary<string, object>;

        Dictionary<string, object> resp = (dict ["response"] as List<object>) [0] as Dictionary<string, object>;

        profile.vkId = GetSafeKey (resp, "id");
        profile.firstName = GetSafeKey (resp, "first_name");
        profile.lastName = GetSafeKey (resp, "last_name");

        var avatarUrl = GetSafeKey (resp, "photo_100");

        // The subscription sets the texture whenever the download completes, which can be after
        // the profile below has been published.
        ObservableWWW.GetWWW (avatarUrl).Subscribe (www => {
            profile.avatarTexture.Value = www.texture;
        });

        var gender = GetSafeKey (resp, "sex");
        switch (gender) {
            case "1":
                profile.gender = VKGender.Female;
                break;
            case "2":
                profile.gender = VKGender.Male;
                break;
            default:
                profile.gender = VKGender.Unknown;
                break;
        }

        // The test searches the raw reply text rather than resp's keys; the title is used only
        // when country is an object that holds it.
        if (profileResponse.Contains ("country")) {
            var country = resp ["country"] as Dictionary<string, object>;
            if (country != null && country.ContainsKey("title")) {
                profile.country = (country ["title"]) as string;
            }
        }

        try {
            if (profileResponse.Contains ("bdate")) {
                // The year is the third dot-separated part: "12.5.1990" gives 1990, so age is the
                // current year minus 1990. A date without the year ("12.5") and parse errors are
                // swallowed and age stays 0.
                var year = resp ["bdate"].ToString ().Split (
                           new char[] { '.' }).ElementAtOrDefault (2);
                profile.age = DateTime.Now.Year - int.Parse (year);
            }
        } catch (Exception) {

        }

        // Storing the profile stops the Awake timer from starting further fetches; Logout resets
        // it to null.
        GameController.instance.player.vkData.vkProfileInfo.Value = profile;

        yield return null;
    }

    /// <summary>
    /// Polls the request each frame and writes the texture only on success, into the profile
    /// already stored on the player, so a profile must be set before this runs.
    /// </summary>
    IEnumerator LoadTexture (string url)
    {
        WWW www = new WWW (url);
        while (!www.isDone) {
            yield return null;
        }

        if (string.IsNullOrEmpty (www.error)) {
            GameController.instance.player.vkData.vkProfileInfo.Value.avatarTexture.Value = www.texture;
        }
    }

    #endregion

    #region Public API  
    /// <summary>
    /// Keeps the first instance as the singleton, survives scene loads, and attaches the current
    /// thread to the JVM before building the native class handle used by all later calls.
    /// </summary>
    public void Awake ()
    {
        if (instance == null) {
            instance = this;
        }    

        DontDestroyOnLoad (gameObject);
        AndroidJNI.AttachCurrentThread ();    

        tokenActivityClass = new AndroidJavaClass ("com.example.vksuspiciousactivity.VkTokenActivity");

        // isLoggedIn is evaluated first in every case, so this also refreshes LoggedIn before
        // deciding whether to fetch at start.
        if (isLoggedIn () || GameController.instance.player.vkData.vkProfileInfo.Value != null) {
            GetProfileInfo ();
        }

        // Timer to update profile if it's not set yet
        Observable.Interval (System.TimeSpan.FromSeconds(1f)).Subscribe (_=> {
            // Each tick queries the native login state; while logged in and no profile is stored,
            // it starts another fetch.
            if (isLoggedIn()) {
                if (GameController.instance.player.vkData.vkProfileInfo.Value == null) {
                    GetProfileInfo();
                }
            }
        });
    }

    /// <summary>
    /// Asks the native side for the profile without waiting; the reply arrives through
    /// ProfileResponse and is parsed only if a GetProfileInfoCo is waiting. LogInResponse schedules
    /// this method by name.
    /// </summary>
    public void GetUserProfile ()
    {
        tokenActivityClass.CallStatic ("GetUserProfile", new object[0]);
    }

    /// <summary>
    /// Reply buffers, one per request kind: null means a request is pending, and each coroutine
    /// resets its own buffer before its native call. A reply always lands in the same field, so
    /// only one request of each kind can be told apart at a time.
    /// </summary>
    string loginResponse;
    string joinGroupResponse;
    string friendListResponse;
    string friendListAppUsersResponse;
    string inviteFriendResponse;
    string profileResponse;

    /// <summary>
    /// On error or timeout, LogInCo ends with a failure and GetUserProfile is retried after 4 s.
    /// Invoke finds it by name, so renaming it breaks the retry.
    /// </summary>
    public void LogInResponse (string response)
    {
        if (response.StartsWith ("error") || response.StartsWith ("timeout")) {
            Invoke ("GetUserProfile", 4f);
        }
        loginResponse = response;
    }

    public void FriendListResponse (string response)
    {
        friendListResponse = response;
    }

    public void FriendListAppUsersResponse (string response)
    {
        friendListAppUsersResponse = response;
    }

    public void JoinGroupResponse (string response)
    {
        joinGroupResponse = response;
    }

    public void InviteFriendResponse (string response)
    {
        inviteFriendResponse = response;
    }

    /// <summary>
    /// Convert.ToInt32 parses the text before the cast; non-numeric text throws here, before
    /// waitingForUserOrigin is cleared.
    /// </summary>
    public void UserOriginResponse (string origin)
    {
        Debug.Log ("VKSDK(C#) SetUserOrigin " + origin);
        userOrigin = (UserOrigin)Convert.ToInt32 (origin);
        waitingForUserOrigin = false;
    }

    public void ProfileResponse (string response)
    {
        Debug.Log ("Get profile response =" + response);
        profileResponse = response;
    }

    /// <summary>
    /// Not a pure query: every call makes a JNI call and writes LoggedIn.
    /// </summary>
    public bool isLoggedIn ()
    {
        LoggedIn.Value = tokenActivityClass.CallStatic<bool>("IsLoggedIn");
        return LoggedIn.Value;
    }

    public void CheckUserOrigin (Action<UserOrigin> callback)
    {
        StartCoroutine (CheckUserOriginCo (callback));
    }

    /// <summary>
    /// The callback runs once, on the first frame after the reply arrives, with the origin stored
    /// at that point.
    /// </summary>
    IEnumerator CheckUserOriginCo (Action<UserOrigin> callback)
    {
        waitingForUserOrigin = true;
        tokenActivityClass.CallStatic ("RequestUserOrigin", new object[0]);
        while (waitingForUserOrigin) {
            yield return null;
        }
        callback (userOrigin);
    }

    public void LogIn (Action<bool> callback)
    {
        StartCoroutine (LogInCo (callback)); 
    }

    /// <summary>
    /// Clears the stored profile before the native logout, so the Awake timer fetches again only
    /// while IsLoggedIn still reports true.
    /// </summary>
    public void Logout ()
    {
        GameController.instance.player.vkData.vkProfileInfo.Value = null;
        tokenActivityClass.CallStatic ("Logout");
    }
    
    /// <summary>
    /// Skips the native login and reports true at once when already logged in.
    /// </summary>
    public IEnumerator LogInCo (Action<bool> callback)
    {
        if (!isLoggedIn ()) {
            loginResponse = null;
            tokenActivityClass.CallStatic ("Login", new object[0]);
            while (loginResponse == null) {
                yield return null;
            }   

            Debug.Log ("LogIn response: " + loginResponse);

            // Success means the reply contains neither "error" nor "timeout". The callback runs
            // before the profile fetch starts.
            var success = !loginResponse.Contains ("error") && !loginResponse.Contains ("timeout");
            callback (success);

            if (success) {
                GetProfileInfo ();
            }

        } else {
            Debug.Log ("VKSDK(C#) User already logged IN");       
            callback (true);
        }

        yield return null;
    }

    public void JoinGroup (string groupId, Action<bool> callback)
    {
        StartCoroutine (JoinGroupCo (groupId, callback));
    }
    
    /// <summary>
    /// Success is any reply containing neither "timeout" nor "error"; the group id goes to the
    /// native JoinGroup call unchanged.
    /// </summary>
    private IEnumerator JoinGroupCo (string groupId, Action<bool> callback)
    {
        joinGroupResponse = null;
        tokenActivityClass.CallStatic ("JoinGroup", new object[]{ groupId });
        while (joinGroupResponse == null) {
            yield return null;
        }   
        if (joinGroupResponse.Contains ("timeout") || joinGroupResponse.Contains ("error")) {
            callback (false);
        } else {
            callback (true);
        }

        yield return null;
    }

    public void PostAchievement (AchievementDescription achievement)
    {

    } 

    public void InviteFriendToGame (FriendInfo friend, Action<bool> callback)
    {
        StartCoroutine (InviteFriendToGameCo (friend, callback));
    }
    
    private IEnumerator InviteFriendToGameCo (FriendInfo friend, Action<bool> callback)
    {
        var invitedFriends = gameController.player.vkData.invitedFriends;
        // Friends already in invitedFriends are skipped without a native call and answered false.
        var alreadyInvited = invitedFriends.Any (id => id == friend.id);
        if (!alreadyInvited) {
            inviteFriendResponse = null;
            tokenActivityClass.CallStatic ("InviteFriend", new object[]{ friend.id });
            while (inviteFriendResponse == null) {
                yield return null;
            }
            if (inviteFriendResponse.Contains ("timeout") || inviteFriendResponse.Contains ("error")) {
                Debug.LogError (inviteFriendResponse);
                callback (false);
            } else {
                invitedFriends.Add (friend.id);
                // The shown count is capped at 5 while the total keeps counting: starting from an
                // empty list and zero total, the sixth successful invite leaves
                // invitedFriendsCount at 5 and totalFriendsInvitedCount at 6.
                gameController.player.vkData.invitedFriendsCount.Value = Mathf.Min (invitedFriends.Count, 5);
                gameController.player.vkData.totalFriendsInvitedCount.Value++;
                callback (true);
            }

            yield return null;
        } else {
            Debug.Log ("Friend " + friend.id + " is already invited;");
            callback (false);
        }
    }

    public void GetFriendList (Action<List<FriendInfo>> callback)
    {
        StartCoroutine (GetFriendListCo (callback));
    }
    
    /// <summary>
    /// One native call produces two replies, all friends and the ids of friends using the app, and
    /// the wait ends only when both have arrived. Friends already using the app or already invited
    /// are dropped; the rest come back in reply order.
    /// </summary>
    private IEnumerator GetFriendListCo (Action<List<FriendInfo>> callback)
    {
        var newFriends = new List<FriendInfo>();
        var invitedFriends = gameController.player.vkData.invitedFriends;

        friendListResponse = null;
        friendListAppUsersResponse = null;
        tokenActivityClass.CallStatic ("GetFriendList", new object[0]);
        while (friendListResponse == null || friendListAppUsersResponse == null) {
            yield return null;
        }

        yield return null;
        Debug.Log ("VKSDK(C#) FRIEND LIST responded " + friendListResponse);
        Debug.Log ("VKSDK(C#) FRIEND LIST app users " + friendListAppUsersResponse);
        
        Dictionary<string, object> dict   = Json.Deserialize (friendListResponse) as Dictionary<string, object>;
        Dictionary<string, object> resp   = dict ["response"] as Dictionary<string, object>;
        List<object> users                = resp ["items"] as List<object>;
        
        Dictionary<string, object> appUsersDict = Json.Deserialize (friendListAppUsersResponse) as Dictionary<string, object>;
        List<object> appUserIds           = appUsersDict ["response"] as List<object>;
        
        var appUsers = new List<string> ();
        
        foreach (object appUser in appUserIds) {
            appUsers.Add (appUser.ToString ());
        }

        foreach (object user in users) {
            var fr = new FriendInfo();
            var userDict = user as Dictionary<string, object>;
            // Ids are compared as text against both lists, so numeric ids in the JSON match the
            // stored string ids.
            bool notNew = appUsers.Any (ID => ID == userDict ["id"].ToString ());
            bool alreadyInvited = invitedFriends.Any (ID => ID == userDict ["id"].ToString ());
            if (!notNew && !alreadyInvited) {
                fr.id           = userDict ["id"].ToString ();
                // first_name, last_name and photo_100 are read directly and must be present, while
                // sex goes through GetSafeKey and may be missing.
                fr.name         = userDict ["first_name"].ToString () + " " + userDict ["last_name"].ToString ();
                fr.photoId      = userDict ["photo_100"].ToString ();
                
                var gender = GetSafeKey (userDict, "sex");
                switch (gender) {
                    case "1":
                        fr.gender = VKGender.Female;
                        break;
                    case "2":
                        fr.gender = VKGender.Male;
                        break;
                    default:
                        fr.gender = VKGender.Unknown;
                        break;
                }

                newFriends.Add (fr);
            }
        }

        yield return null;

        foreach (var fr in newFriends) {
            Debug.Log ("VKSDK(C#) can invite: " + fr.id);
        }

        callback (newFriends);
    }
    #endregion
}
