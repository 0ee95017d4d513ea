// Stand-in for the SimpleJson source library, which no registry here serves: only the members
// that the app calls, handing the parsing on to System.Text.Json. Objects become JsonObject
// dictionaries, arrays lists, strings strings, numbers long or double, true/false bool, null null.
// It also holds the System.Json namespace that two app files name in a using directive and use
// nothing from; a namespace with no type in it is not seen by other assemblies, hence the placeholder.
using System.Collections.Generic;
using System.Text.Json;

namespace System.Json
{
	internal static class Placeholder { }
}

namespace SimpleJson
{
	public class JsonObject : Dictionary<string, object>
	{
	}

	public static class SimpleJson
	{
		public static object DeserializeObject(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
				return Convert(doc.RootElement);
		}

		static object Convert(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var o = new JsonObject();
					foreach (JsonProperty p in e.EnumerateObject())
						o[p.Name] = Convert(p.Value);
					return o;
				case JsonValueKind.Array:
					var a = new List<object>();
					foreach (JsonElement item in e.EnumerateArray())
						a.Add(Convert(item));
					return a;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
