// Stand-in for MiniJSON shipped with Unity Ads (UnityEngine.Advertisements.MiniJSON): JSON text to dictionaries, lists, strings, numbers and bools, through System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.Advertisements.MiniJSON
{
	public static class Json
	{
		/// <summary>Objects become Dictionary&lt;string,object&gt;, arrays List&lt;object&gt;, integers long, other numbers double; null for invalid text.</summary>
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try {
				return Convert(JsonSerializer.Deserialize<JsonElement>(json));
			} catch (JsonException) {
				return null;
			}
		}

		static object Convert(JsonElement e)
		{
			switch (e.ValueKind) {
				case JsonValueKind.Object:
					var dict = new Dictionary<string, object>();
					foreach (var p in e.EnumerateObject())
						dict[p.Name] = Convert(p.Value);
					return dict;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (var v in e.EnumerateArray())
						list.Add(Convert(v));
					return list;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					long l;
					return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}
}
