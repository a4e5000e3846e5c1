using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Plugins
{
    /// <summary>
    /// JSON to and from plain collections: objects are Dictionary&lt;string, object&gt;, arrays
    /// List&lt;object&gt;, integers long, other numbers double, true/false bool, null null and
    /// everything else (dates included) string. Invalid JSON, or JSON of the other kind, throws
    /// JsonReaderException.
    /// </summary>
    public static class JsonExtensions
    {
        private static readonly JsonLoadSettings LoadSettings = new JsonLoadSettings();

        public static string toJson(this Dictionary<string, object> obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static Dictionary<string, object> dictionaryFromJson(this string json)
        {
            return (Dictionary<string, object>)ToPlain(Parse(json, JTokenType.Object));
        }

        public static List<object> listFromJson(this string json)
        {
            return (List<object>)ToPlain(Parse(json, JTokenType.Array));
        }

        private static JToken Parse(string json, JTokenType type)
        {
            JToken token;
            // Strings that look like dates stay strings.
            using (var reader = new JsonTextReader(new System.IO.StringReader(json ?? string.Empty)) { DateParseHandling = DateParseHandling.None })
            {
                token = JToken.ReadFrom(reader, LoadSettings);
            }

            if (token.Type != type)
            {
                throw new JsonReaderException(string.Format("Expected a JSON {0}, found {1}.", type, token.Type));
            }
            return token;
        }

        private static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
                case JTokenType.Array:
                    return token.Select(ToPlain).ToList();
                default:
                    // Integers are read as long (BigInteger past its range), other numbers as
                    // double; strings, bools and null come as they are.
                    return ((JValue)token).Value;
            }
        }
    }
}
