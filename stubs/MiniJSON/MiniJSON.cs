// Stands in for MiniJSON (old Hashtable edition) and GameAnalytics' GA_MiniJSON: jsonDecode/JsonEncode handing on to System.Text.Json.
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

public class MiniJSON {
	public static object jsonDecode(string json) {
		try {
			using (JsonDocument doc = JsonDocument.Parse(json)) return Convert(doc.RootElement);
		} catch (JsonException) {
			return null;
		}
	}

	static object Convert(JsonElement e) {
		switch (e.ValueKind) {
			case JsonValueKind.Object:
				Hashtable h = new Hashtable();
				foreach (JsonProperty p in e.EnumerateObject()) h[p.Name] = Convert(p.Value);
				return h;
			case JsonValueKind.Array:
				ArrayList a = new ArrayList();
				foreach (JsonElement x in e.EnumerateArray()) a.Add(Convert(x));
				return a;
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.Number: return e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
		}
	}

	public static string jsonEncode(object json) {
		MemoryStream ms = new MemoryStream();
		using (Utf8JsonWriter w = new Utf8JsonWriter(ms)) Write(w, json);
		return Encoding.UTF8.GetString(ms.ToArray());
	}

	static void Write(Utf8JsonWriter w, object o) {
		if (o == null) w.WriteNullValue();
		else if (o is string) w.WriteStringValue((string)o);
		else if (o is bool) w.WriteBooleanValue((bool)o);
		else if (o is IDictionary) {
			w.WriteStartObject();
			foreach (DictionaryEntry d in (IDictionary)o) {
				w.WritePropertyName(d.Key.ToString());
				Write(w, d.Value);
			}
			w.WriteEndObject();
		} else if (o is IEnumerable) {
			w.WriteStartArray();
			foreach (object x in (IEnumerable)o) Write(w, x);
			w.WriteEndArray();
		} else if (o is char) w.WriteStringValue(o.ToString());
		else w.WriteNumberValue(System.Convert.ToDouble(o, CultureInfo.InvariantCulture));
	}
}

public class GA_MiniJSON {
	public static string JsonEncode(object json) {
		return MiniJSON.jsonEncode(json);
	}
}
