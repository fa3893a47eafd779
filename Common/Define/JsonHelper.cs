/*
 * A thin wrapper over Json.NET. The JSON text "null" gives default(T), and malformed input throws.
 */
using Newtonsoft.Json;

namespace Common.Define
{
    /// <summary>
    /// Json序列化
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// 反序列化
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
