// Stand-in for the game's servers, written for this project: small helpers over System.Text.Json
// for reading request bodies leniently (the client sends ids as numbers or as strings) and for
// printing replies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// Reading and printing of JSON bodies.
    /// </summary>
    public static class Json
    {
        static readonly JsonSerializerOptions PrintOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            WriteIndented = false,
        };

        /// <summary>
        /// Parses a body; anything that is not JSON gives null.
        /// </summary>
        public static JsonNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            try
            {
                return JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Print(JsonNode node)
        {
            return node == null ? "null" : node.ToJsonString(PrintOptions);
        }

        static JsonNode Field(JsonNode obj, string name)
        {
            JsonObject o = obj as JsonObject;
            if (o == null)
            {
                return null;
            }
            JsonNode value;
            return o.TryGetPropertyValue(name, out value) ? value : null;
        }

        public static bool Has(JsonNode obj, string name)
        {
            return Field(obj, name) != null;
        }

        /// <summary>
        /// An unsigned number given as a JSON number or as a numeric string.
        /// </summary>
        public static ulong? U64(JsonNode obj, string name)
        {
            return ToU64(Field(obj, name));
        }

        public static ulong? ToU64(JsonNode node)
        {
            JsonValue v = node as JsonValue;
            if (v == null)
            {
                return null;
            }
            switch (v.GetValueKind())
            {
                case JsonValueKind.Number:
                {
                    ulong u;
                    if (v.TryGetValue(out u)) return u;
                    long l;
                    if (v.TryGetValue(out l)) return l < 0 ? (ulong?)null : (ulong)l;
                    int i;
                    if (v.TryGetValue(out i)) return i < 0 ? (ulong?)null : (ulong)i;
                    double d;
                    if (v.TryGetValue(out d) && d >= 0) return (ulong)d;
                    return null;
                }
                case JsonValueKind.String:
                {
                    ulong u;
                    return ulong.TryParse(v.GetValue<string>(), NumberStyles.Integer, CultureInfo.InvariantCulture, out u) ? u : (ulong?)null;
                }
            }
            return null;
        }

        public static int? I32(JsonNode obj, string name)
        {
            JsonValue v = Field(obj, name) as JsonValue;
            if (v == null)
            {
                return null;
            }
            switch (v.GetValueKind())
            {
                case JsonValueKind.Number:
                {
                    int i;
                    if (v.TryGetValue(out i)) return i;
                    double d;
                    if (v.TryGetValue(out d)) return (int)d;
                    return null;
                }
                case JsonValueKind.String:
                {
                    int i;
                    return int.TryParse(v.GetValue<string>(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : (int?)null;
                }
            }
            return null;
        }

        public static double? F64(JsonNode obj, string name)
        {
            JsonValue v = Field(obj, name) as JsonValue;
            if (v == null)
            {
                return null;
            }
            double d;
            if (v.GetValueKind() == JsonValueKind.Number && v.TryGetValue(out d))
            {
                return d;
            }
            if (v.GetValueKind() == JsonValueKind.String &&
                double.TryParse(v.GetValue<string>(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return d;
            }
            return null;
        }

        /// <summary>
        /// A string field; a number is given back as its text.
        /// </summary>
        public static string Str(JsonNode obj, string name)
        {
            JsonValue v = Field(obj, name) as JsonValue;
            if (v == null)
            {
                return null;
            }
            if (v.GetValueKind() == JsonValueKind.String)
            {
                return v.GetValue<string>();
            }
            if (v.GetValueKind() == JsonValueKind.Number)
            {
                return v.ToJsonString();
            }
            return null;
        }

        public static bool? Bool(JsonNode obj, string name)
        {
            JsonValue v = Field(obj, name) as JsonValue;
            if (v == null)
            {
                return null;
            }
            switch (v.GetValueKind())
            {
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Number: return v.ToJsonString() != "0";
                case JsonValueKind.String:
                {
                    string s = v.GetValue<string>();
                    return s == "true" || s == "1";
                }
            }
            return null;
        }

        public static JsonArray Arr(JsonNode obj, string name)
        {
            return Field(obj, name) as JsonArray;
        }

        public static JsonObject Obj(JsonNode obj, string name)
        {
            return Field(obj, name) as JsonObject;
        }

        /// <summary>
        /// The unsigned numbers of an array, skipping entries that are not numbers.
        /// </summary>
        public static List<ulong> U64List(JsonArray array)
        {
            List<ulong> values = new List<ulong>();
            if (array == null)
            {
                return values;
            }
            foreach (JsonNode node in array)
            {
                ulong? value = ToU64(node);
                if (value.HasValue)
                {
                    values.Add(value.Value);
                }
            }
            return values;
        }

        /// <summary>
        /// Quest state and mail extended_info travel as JSON text with every double quote replaced
        /// by '!' (the client turns them back).
        /// </summary>
        public static string ToUglyText(JsonNode node)
        {
            return Print(node).Replace('"', '!');
        }

        public static JsonNode FromUglyText(string text)
        {
            return text == null ? null : Parse(text.Replace('!', '"'));
        }
    }
}
