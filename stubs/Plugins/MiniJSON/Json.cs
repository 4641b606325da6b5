// Stand-in for the MiniJSON single-file JSON reader/writer. Parsing is handed to System.Text.Json:
// objects → Dictionary<string,object>, arrays → List<object>, integers → long, other numbers → double,
// strings, bools, null; invalid JSON → null. Writing handles dictionaries, lists, strings, chars, bools,
// numbers (invariant culture) and null; anything else (e.g. enums) is written as its ToString() string.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					return Read(doc.RootElement);
			}
			catch (JsonException) { return null; }
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = Read(p.Value);
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray()) list.Add(Read(item));
					return list;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					string raw = e.GetRawText();
					if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out long l)) return l;
					return e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		public static string Serialize(object obj)
		{
			StringBuilder sb = new StringBuilder();
			Write(sb, obj);
			return sb.ToString();
		}

		static void Write(StringBuilder sb, object value)
		{
			switch (value)
			{
				case null: sb.Append("null"); break;
				case string s: WriteString(sb, s); break;
				case bool b: sb.Append(b ? "true" : "false"); break;
				case char c: WriteString(sb, c.ToString()); break;
				case IDictionary dict:
					sb.Append('{');
					bool first = true;
					foreach (DictionaryEntry entry in dict)
					{
						if (!first) sb.Append(',');
						first = false;
						WriteString(sb, entry.Key.ToString());
						sb.Append(':');
						Write(sb, entry.Value);
					}
					sb.Append('}');
					break;
				case IList list:
					sb.Append('[');
					for (int i = 0; i < list.Count; i++)
					{
						if (i > 0) sb.Append(',');
						Write(sb, list[i]);
					}
					sb.Append(']');
					break;
				case float f: sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); break;
				case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); break;
				case decimal m: sb.Append(m.ToString(CultureInfo.InvariantCulture)); break;
				case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _: case ulong _:
					sb.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
					break;
				default: WriteString(sb, value.ToString()); break;
			}
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}
	}
}
