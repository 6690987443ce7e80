using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Common
{
    /// <summary>
    /// JSON读写(Newtonsoft.Json)
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// 对象转JSON字符串
        /// </summary>
        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// JSON字符串转动态对象: a member that the JSON lacks throws RuntimeBinderException when read.
        /// </summary>
        public static dynamic DeserializeObject(string json)
        {
            return JsonConvert.DeserializeObject<ExpandoObject>(json, new ExpandoObjectConverter());
        }

        /// <summary>
        /// JSON字符串转对象
        /// </summary>
        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
