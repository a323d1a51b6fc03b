// Stand-in for the Prime31 JSON helpers, handing on to System.Text.Json. Decoding gives
// Dictionary<string, object> for objects, List<object> for arrays, string, long (whole numbers),
// double, bool or null.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Prime31
{
    public class JsonArray : List<object> { }

    public static class Json
    {
        public static string encode(object obj) => JsonSerializer.Serialize(obj);

        public static object decode(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json)) return Value(doc.RootElement);
        }

        static object Value(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Value(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(Value).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }

    public static class JsonExtensions
    {
        public static string toJson(this object obj) => Json.encode(obj);
        public static Dictionary<string, object> dictionaryFromJson(this string json) => Json.decode(json) as Dictionary<string, object>;
    }
}
