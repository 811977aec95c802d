using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// Texts of the catalogue (GameData.ruI18n / enI18n) by key; English unless the system language is
/// Russian.
/// </summary>
public static class I18n
{
	public static bool useEn { get; private set; }

	static Dictionary<string, string> texts;
	static Dictionary<string, ReactiveProperty<string>> cache = new Dictionary<string, ReactiveProperty<string>>();

	public static void Load(GameData gd)
	{
		useEn = Application.systemLanguage != SystemLanguage.Russian;
		texts = useEn ? gd.enI18n : gd.ruI18n;
		foreach (var pair in cache)
		{
			pair.Value.Value = Text(pair.Key);
		}
	}

	/// <summary>
	/// The text for key, or the key itself when there is none.
	/// </summary>
	public static ReactiveProperty<string> Get(string key)
	{
		if (key == null)
			return new ReactiveProperty<string>(null);
		ReactiveProperty<string> prop;
		if (!cache.TryGetValue(key, out prop))
		{
			prop = new ReactiveProperty<string>(Text(key));
			cache[key] = prop;
		}
		return prop;
	}

	static string Text(string key)
	{
		string text;
		if (texts != null && texts.TryGetValue(key, out text))
			return text;
		return key;
	}
}
