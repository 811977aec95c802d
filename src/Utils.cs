using System;
using System.Collections.Generic;
using Prinovio;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
    
#region Connections disposition

public class ConnectionCollector
{
    List<IDisposable> connections = new List<IDisposable>();

    /// <summary>
    /// Write-only, so `collector.add = x` registers a connection exactly like Add.
    /// </summary>
    public IDisposable add { 
        set
        { 
            Add(value);
        } 
    }

    public void Add(IDisposable connection)
    {
        connections.Add(connection);
    }

    public void DisconnectAll()
    {
        foreach (var connection in connections)
            connection.Dispose();
        // Cleared after disposing so a second call does not dispose the same connections again.
        connections.Clear();
    }
}

#endregion

public class FriendInfo
{
    public string id;
    public string name;
    public string photoId;
    public VKGender gender;
}

[Serializable]
public class VKProfileInfo
{
    public string firstName;
    public string lastName;
    public int age;
    public VKGender gender;

    public string country;
    public string town;

    public string vkId;

    /// <summary>
    /// Left out of serialization; only the profile fields are stored.
    /// </summary>
    [NonSerialized]
    public ReactiveProperty<Texture2D> avatarTexture = new ReactiveProperty<Texture2D>();
}

public static class Utils
{
    /// <summary>
    /// Groups of three digits separated by spaces, e.g. 1234567 gives "1 234 567".
    /// </summary>
    public static string GetNumberRepresentation(long n)
    {
        return n.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture).Replace(',', ' ');
    }

    /// <summary>
    /// Numbers of more than `digits` digits are cut by `group` digits per step with K, M, B, T,
    /// keeping one decimal below 10; with (3, 3): 999 gives "999", 1234 "1.2K", 999999 "999K",
    /// 1234567 "1.2M".
    /// </summary>
    public static string GetNumberRepresentation(long n, int digits, int group)
    {
        var limit = Math.Pow(10, digits);
        if (Math.Abs((double)n) < limit) {
            return GetNumberRepresentation(n);
        }
        var suffixes = new[] { "K", "M", "B", "T" };
        var value = (double)n;
        var step = -1;
        while (Math.Abs(value) >= limit && step < suffixes.Length - 1) {
            value /= Math.Pow(10, group);
            step++;
        }
        var shown = Math.Abs(value) < 10 ? Math.Truncate(value * 10) / 10 : Math.Truncate(value);
        return shown.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + suffixes[step];
    }

    /// <summary>
    /// Turns the layout components under root on or off (the stand-in has only LayoutElement).
    /// </summary>
    public static void SetEnableForLayouts(RectTransform root, bool enable)
    {
        foreach (var layout in root.GetComponentsInChildren<LayoutElement>(true)) {
            layout.enabled = enable;
        }
    }

    /// <summary>
    /// Quadratic ease from `from` to `to`; t is clamped to 0..1.
    /// </summary>
    public static float EaseIn(float from, float to, float t)
    {
        t = Mathf.Clamp(t, 0, 1);
        return from + (to - from) * t * t;
    }

    public static float EaseOut(float from, float to, float t)
    {
        t = Mathf.Clamp(t, 0, 1);
        return from + (to - from) * (1 - (1 - t) * (1 - t));
    }

    public static TValue TryGetOrNew<TKey, TValue>(IDictionary<TKey, TValue> d, TKey k) where TValue : new()
    {
        TValue value;
        if (!d.TryGetValue(k, out value)) {
            value = new TValue();
            d[k] = value;
        }
        return value;
    }
}

public static class RectTransformUtils
{
    public static void SetPos(this RectTransform rt, Vector2 p)
    {
        rt.anchoredPosition = p;
    }

    public static void SetLocalPosToZero(this RectTransform rt)
    {
        rt.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Stretches rt over its parent.
    /// </summary>
    public static void FillTransform(this RectTransform rt)
    {
        rt.anchorMin = new Vector2(0, 0);
        rt.anchorMax = new Vector2(1, 1);
        rt.offsetMin = new Vector2(0, 0);
        rt.offsetMax = new Vector2(0, 0);
    }
}

public static class ReactiveUtils
{
    /// <summary>
    /// Skips the value emitted on subscription and reacts to later changes only.
    /// </summary>
    public static IDisposable SubscribeUpdates<T>(this IObservable<T> source, Action<T> onNext)
    {
        return source.Skip(1).Subscribe(onNext);
    }
}

public static class GameObjectUtils
{
    public static T GetOrAddComponent<T>(this GameObject go) where T : Component
    {
        var component = go.GetComponent<T>();
        return component != null ? component : go.AddComponent<T>();
    }
}
