/*
 * Wraps a JSON string as a UTF-8 application/json HTTP response, with the status left at the
 * HttpResponseMessage default of 200 OK.
 */
using System.Net.Http;
using System.Text;

namespace Common.API
{
    /// <summary>
    /// Http响应扩展
    /// </summary>
    public static class HttpExtension
    {
        /// <summary>
        /// 把json字符串包装为application/json响应
        /// </summary>
        public static HttpResponseMessage toJson(this string json)
        {
            return new HttpResponseMessage { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        }
    }
}
