using System;
using System.Collections.Generic;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BrineLia.Common.Helper
{
    public static class JsonConvertHelper
    {
        public static string ConvertToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Untyped read: a JSON string literal gives a CLR string, an object a JObject.
        /// </summary>
        public static object ConvertFromJson(this string json)
        {
            return JsonConvert.DeserializeObject(json);
        }

        public static dynamic ConvertFromJsonToExpandoObject(string json)
        {
            return JsonConvert.DeserializeObject<ExpandoObject>(json, new ExpandoObjectConverter());
        }

        /// <summary>
        /// Keys are matched case-insensitively.
        /// </summary>
        public static IDictionary<string, dynamic> ConvertFromJsonToDynamicDict(string json)
        {
            var dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            return dictionary == null ? null : new Dictionary<string, dynamic>(dictionary, StringComparer.OrdinalIgnoreCase);
        }
    }
}
