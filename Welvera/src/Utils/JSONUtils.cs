using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Welvera.Utils
{
    /// <summary>
    /// JSON text to objects and back, and typed reads of single fields.
    /// </summary>
    public static class JSONUtils
    {
        public static T decode<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string encode(object o)
        {
            return JsonConvert.SerializeObject(o);
        }

        /// <summary>
        /// Null when the key is absent.
        /// </summary>
        public static string getString(JObject o, string key)
        {
            JToken value = o[key];
            return value == null ? null : (string)value;
        }

        /// <summary>
        /// 0 when the key is absent; numbers may come as JSON numbers or as text.
        /// </summary>
        public static long getLong(JObject o, string key)
        {
            JToken value = o[key];
            return value == null || value.Type == JTokenType.Null ? 0 : Convert.ToInt64((string)value);
        }

        /// <summary>
        /// False when the key is absent; accepts true/false and the texts "true", "1".
        /// </summary>
        public static bool getBool(JObject o, string key)
        {
            JToken value = o[key];
            if (value == null || value.Type == JTokenType.Null)
            {
                return false;
            }
            string text = ((string)value).ToLower();
            return text == "true" || text == "1";
        }
    }
}
