// JSON text to and from the framework's values (objects are xdic, arrays object[], dates yyyy-MM-dd HH:mm:ss), over Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace g
{
    public static class xjson
    {
        /// <summary>
        /// These settings are used only by to_string. to_object sets the same date and number
        /// options on its own reader.
        /// </summary>
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            DateFormatString = "yyyy-MM-dd HH:mm:ss",
            DateParseHandling = DateParseHandling.None,
            FloatParseHandling = FloatParseHandling.Decimal
        };

        public static string to_string(object value)
        {
            return JsonConvert.SerializeObject(value, settings);
        }

        /// <summary>
        /// Blank text and malformed JSON both give null, so a null result cannot tell a JSON null
        /// from a parse failure.
        /// </summary>
        public static object to_object(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            try
            {
                using (JsonTextReader lr_reader = new JsonTextReader(new StringReader(json)))
                {
                    // Date-like strings stay strings, and numbers with a fraction become decimal,
                    // so 0.1 comes back exactly rather than as a binary double.
                    lr_reader.DateParseHandling = DateParseHandling.None;
                    lr_reader.FloatParseHandling = FloatParseHandling.Decimal;
                    return ToValue(JToken.ReadFrom(lr_reader));
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string encode_string(string text)
        {
            string ls_json = JsonConvert.ToString(text ?? string.Empty);
            // This strips the quotes that JsonConvert.ToString adds and leaves the escaped body,
            // ready to place inside a JSON string. For example, a"b becomes a\"b.
            return ls_json.Substring(1, ls_json.Length - 2);
        }

        /// <summary>
        /// Tokens are mapped recursively: objects become xdic, arrays become object[], and null
        /// becomes null. Other values come back as JValue.Value holds them, such as string, bool,
        /// decimal and long for integers.
        /// </summary>
        static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    xdic ld_row = new xdic();
                    foreach (JProperty lp_item in ((JObject)token).Properties())
                        ld_row[lp_item.Name] = ToValue(lp_item.Value);
                    return ld_row;
                case JTokenType.Array:
                    List<object> ll_items = new List<object>();
                    foreach (JToken lt_item in (JArray)token) ll_items.Add(ToValue(lt_item));
                    return ll_items.ToArray();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
