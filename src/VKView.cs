using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UnityEngine.EventSystems;
using DG.Tweening;

/// <summary>
/// One row in the friends list. Click events are exposed through clicked.
/// </summary>
public class VKView : MonoBehaviour
{
    public Text friendName;
    public Image friendAvatar;
    public Button button;
    public GameObject dimming;
    public GameObject salaryNode;
    public Text salaryText;
    public Text buttonText;
    public Sprite defaultMale;
    public Sprite defaultFemale;

    public Subject<Unit> clicked;
    
    public ConnectionCollector connections = new ConnectionCollector();

    public enum Types
    {
        Player,
        Friend,
        InviteFriend,
        JoinGroup,
    }

    /// <summary>
    /// Shared by all views and keyed by friend id. It holds a placeholder until the download
    /// finishes.
    /// </summary>
    static Dictionary<string, Sprite> cache = new Dictionary<string, Sprite> ();

    private static int count = 0;

    private string friendId;
    
    public void Click ()
    {
        clicked.OnNext (Unit.Default);
    }
    
    void Awake ()
    {
        button.onClick.AddListener (Click);
        // Created after the listener is added, which works because Click only runs on a press,
        // after Awake.
        clicked = new Subject<Unit> ();
    }

    public void SetupFriend (FriendInfo info)
    {
        string avatarId = info.id;
        friendId = avatarId;

        friendName.text = info.name;
        
        if (!cache.ContainsKey (avatarId)) {
            // Any gender other than Male gets the female default.
            Sprite sprite = info.gender == VKGender.Male ? defaultMale : defaultFemale;
            friendAvatar.sprite = sprite;//default
            // The placeholder is cached before the download, so a second setup for the same id
            // starts no second request; a failed download drops it, so a later setup tries again.
            cache.Add (avatarId, sprite);
            ObservableWWW.GetWWW (info.photoId).Subscribe ((www) => {
                CreateSprite (avatarId, www.texture);
                www.Dispose ();
            }, (error) => cache.Remove (avatarId));
        } else {
            friendAvatar.sprite = cache [avatarId];
        }
    }

    IEnumerator LoadTexture (FriendInfo info)
    {
        WWW www = new WWW (info.photoId);
        while (!www.isDone) {
            yield return null;
        }
        
        if (string.IsNullOrEmpty (www.error)) {
            CreateSprite (info.id, www.texture);
        }
    }

    private void CreateSprite (string avatarId, Texture2D tex2D)
    {
        ++count;
        // The sprite is replaced only for ids already cached and only when the download produced a
        // texture; the view shows it only while it is still set up for that friend and not destroyed.
        if (cache.ContainsKey (avatarId) && tex2D != null) {
            // A pivot of Vector2.one puts the pivot at the top-right corner.
            Sprite sprite = Sprite.Create (tex2D, new Rect (0, 0, tex2D.width, tex2D.height), Vector2.one);
            if (this != null && friendId == avatarId) {
                friendAvatar.sprite = sprite;
            }
            cache [avatarId] = sprite;
        }
    }
}
