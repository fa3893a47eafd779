/*
 * Client side of the signed API. Each request carries staffid, timestamp and nonce headers and,
 * when signed, a signature from SignExtension.Sign. GetFilter is the main path: it sorts the URL's
 * query parameters and, unless the call is public or unsigned, first makes a separate request to
 * the GetToken endpoint for the staff member's token. It then signs the sorted key-value text and
 * deserializes the JSON reply. Responses are read as UTF-8 text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Common.API;
using Model;
using Newtonsoft.Json;

namespace Common.Client
{
    /// <summary>
    /// 接口客户端：发送请求，按过滤器的规则签名
    /// </summary>
    public static class RequestHelper
    {
        /// <summary>
        /// GET请求，返回响应文本
        /// </summary>
        public static string RequestGet(string url)
        {
            // A plain request with no headers. GetResponse throws WebException on error statuses,
            // and the exception propagates.
            return Read((HttpWebRequest)WebRequest.Create(url));
        }

        /// <summary>
        /// 向接口取该工号的签名Token
        /// </summary>
        public static string GetSignToken(int staffId)
        {
            // The token request carries the staff headers but no signature, because its data is
            // null.
            HttpWebRequest request = CreateRequest(WebSettingsConfig.ApiUrl + "api/GetToken/GetToken?staffId=" + staffId, staffId, null, null);
            ResultObj<Token> result = JsonConvert.DeserializeObject<ResultObj<Token>>(Read(request));
            // A reply without a body yields an empty token, which then signs the same as no token
            // at all.
            return result.body == null ? "" : result.body.SignToken.ToString();
        }

        /// <summary>
        /// 参数按键排序，返回查询字符串与待签名的数据（键值依次拼接）
        /// </summary>
        public static Tuple<string, string> GetQueryString(Dictionary<string, string> parames)
        {
            // SortedDictionary orders keys with the default culture-aware string comparer, not
            // ordinal order, and the verifying side has to use the same order. For example,
            // {b:"2", a:"1"} gives the query "a=1&b=2" and the data "a1b2".
            IDictionary<string, string> sortedParams = new SortedDictionary<string, string>(parames);
            string query = string.Join("&", sortedParams.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value)));
            // The data uses raw values, not URL-encoded ones, and skips the empty key. That key
            // comes from a bare query item with no '=', which still appears in the query.
            string data = string.Concat(sortedParams.Where(p => !string.IsNullOrEmpty(p.Key)).Select(p => p.Key + p.Value));
            return Tuple.Create(query, data);
        }

        /// <summary>
        /// 发送签名的GET请求并把响应反序列化为T；isPub为true时以空Token签名（公共接口）
        /// </summary>
        public static T GetFilter<T>(string url, int staffId, bool sign = true, bool isPub = false)
        {
            Uri uri = new Uri(url);
            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
            // A null key is mapped to the empty key. A key repeated in the URL arrives as one
            // entry with its values joined by commas.
            Tuple<string, string> queryString = GetQueryString(query.AllKeys.ToDictionary(k => k ?? "", k => query[k]));
            // Only signed, non-public calls fetch a token. Public calls sign with an empty token,
            // and unsigned calls send no signature.
            string token = isPub || !sign ? "" : GetSignToken(staffId);
            // The URL is rebuilt from its path and the sorted, re-encoded query, and any fragment
            // is dropped. This way the parameters sent are the ones that were signed.
            HttpWebRequest request = CreateRequest(uri.GetLeftPart(UriPartial.Path) + "?" + queryString.Item1, staffId, token, sign ? queryString.Item2 : null);
            return JsonConvert.DeserializeObject<T>(Read(request));
        }

        /// <summary>
        /// 创建带staffid、timestamp、nonce头的请求，data不为null时加signature头
        /// </summary>
        private static HttpWebRequest CreateRequest(string url, int staffId, string token, string data)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // The timestamp is Unix time in milliseconds, measured in UTC. The nonce is a GUID as
            // 32 hex digits without dashes.
            string timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString();
            string nonce = Guid.NewGuid().ToString("N");
            request.Headers.Add("staffid", staffId.ToString());
            request.Headers.Add("timestamp", timestamp);
            request.Headers.Add("nonce", nonce);
            if (data != null)
            {
                request.Headers.Add("signature", SignExtension.Sign(timestamp, nonce, staffId, token, data));
            }
            return request;
        }

        /// <summary>
        /// Disposes both the response and the reader. Error statuses surface as WebException from
        /// GetResponse.
        /// </summary>
        private static string Read(HttpWebRequest request)
        {
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
