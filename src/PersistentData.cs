using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Keeps objects in files under Application.persistentDataPath, one per key, with BinaryFormatter.
/// </summary>
public static class PersistentData
{
	static string PathFor(string key)
	{
		return Path.Combine(Application.persistentDataPath, key + ".sav");
	}

	public static void Save<T>(T value, string key)
	{
		using (var file = File.Create(PathFor(key)))
		{
			new BinaryFormatter().Serialize(file, value);
		}
	}

	/// <summary>
	/// Null when nothing is stored under the key or the stored data cannot be read.
	/// </summary>
	public static T Load<T>(string key) where T : class
	{
		var path = PathFor(key);
		if (!File.Exists(path))
			return null;
		try
		{
			using (var file = File.OpenRead(path))
			{
				return new BinaryFormatter().Deserialize(file) as T;
			}
		}
		catch (Exception e)
		{
			Debug.LogError("load error for " + key + ": " + e.Message);
			return null;
		}
	}
}
