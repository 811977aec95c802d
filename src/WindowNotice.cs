/*
 * Fills a notice window's title and description with localized text for either the no-internet or
 * the no-ads case.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowNotice : MonoBehaviour {
    
    public Text Title;
    public Text Description;

    public void Init(NoticeType type)
    {
        switch (type)
        {
            case NoticeType.NotInternet:
                Title.text = I18n.Get("no_internet_title").Value;
                Description.text = I18n.Get("no_internet_desc").Value;
                break;
            case NoticeType.NotAdvertising:
                Title.text = I18n.Get("no_ads_title").Value;
                Description.text = I18n.Get("no_ads_desc").Value;
                break;
            // Any other value leaves both texts unchanged.
            default:
                break;
        }
    }

    public enum NoticeType
    {
        NotInternet,
        NotAdvertising
    }
}
