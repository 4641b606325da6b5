// Stand-in for SimpleJSON as bundled with the EMPSDK (namespace SimpleJSON_EMPSDK): parse a message, read
// members by key, as int or as string. Parsing is handed to System.Text.Json; a missing key reads as null / 0.
using System.Globalization;
using System.Text.Json.Nodes;

namespace SimpleJSON_EMPSDK
{
	public class JSONNode
	{
		readonly JsonNode _node;

		internal JSONNode(JsonNode node) { _node = node; }

		public JSONNode this[string key] => new JSONNode(_node is JsonObject o && o.TryGetPropertyValue(key, out JsonNode v) ? v : null);

		public string Value => _node == null ? null : _node is JsonValue v && v.TryGetValue(out string s) ? s : _node.ToJsonString();

		public int AsInt => int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : 0;

		public static implicit operator string(JSONNode node) => node?.Value;
	}

	public static class JSON
	{
		public static JSONNode Parse(string json) => new JSONNode(JsonNode.Parse(json));
	}
}
