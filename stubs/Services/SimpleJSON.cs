// Stand-in for SimpleJSON (namespace SimpleJSON): JSON.Parse and node lookup by key through System.Text.Json; a missing key gives a node whose AsFloat is 0.
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
	public class JSONNode
	{
		readonly JsonElement element;

		internal JSONNode(JsonElement element)
		{
			this.element = element;
		}

		public JSONNode this[string key]
		{
			get {
				JsonElement child;
				return new JSONNode(element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out child) ? child : default(JsonElement));
			}
		}

		public float AsFloat
		{
			get {
				float f;
				if (element.ValueKind == JsonValueKind.Number)
					return element.GetSingle();
				if (element.ValueKind == JsonValueKind.String && float.TryParse(element.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
					return f;
				return 0;
			}
		}
	}

	public static class JSON
	{
		public static JSONNode Parse(string json)
		{
			return new JSONNode(JsonSerializer.Deserialize<JsonElement>(json));
		}
	}
}
