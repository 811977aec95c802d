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
