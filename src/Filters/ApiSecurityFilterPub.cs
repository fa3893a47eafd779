/*
 * Applies the same header, timestamp, nonce and signature checks as ApiSecurityFilter to every
 * decorated action. It has no GetToken exception and never looks up a cached per-staff Token. A
 * failure sets actionContext.Response to a serialized ResultObj<Token> and stops further checks.
 * The checks run in this order: completeness, timestamp and nonce, HTTP method, then signature.
 */
using Common.API;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Caching;
using System.Web.Http.Filters;
using System.Web.Http.Controllers;
using System.Text;
using System.IO;
using System.Collections.Specialized;

namespace obdalia.Filters
{
    /// <summary>
    /// API接口公共安全验证-Action特性
    /// 包括：头部信息验证
    /// </summary>
    public class ApiSecurityFilterPub : ActionFilterAttribute
    {
        /// <summary>
        /// Action执行之前事件
        /// </summary>
        /// <param name="actionContext"></param>
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            ResultObj<Token> _Result = null;

            HttpRequestMessage request = actionContext.Request;

            #region 获取头部数据

            var method = request.Method.Method;
            string staffIDRequest = string.Empty; //工号Id
            string timestampRequest = string.Empty;//请求时间
            string nonceRequest = string.Empty;//随机戳
            string signatureRequest = string.Empty;//签名
            int staffId = 0;
            //HTTP请求参数
            if (request.Headers.Contains("staffid"))
            {
                // Headers are URL-decoded and only their first value is kept. An absent header
                // stays empty.
                staffIDRequest = HttpUtility.UrlDecode(request.Headers.GetValues("staffid").FirstOrDefault());
            }
            if (request.Headers.Contains("timestamp"))
            {
                timestampRequest = HttpUtility.UrlDecode(request.Headers.GetValues("timestamp").FirstOrDefault());
            }
            if (request.Headers.Contains("nonce"))
            {
                nonceRequest = HttpUtility.UrlDecode(request.Headers.GetValues("nonce").FirstOrDefault());
            }
            if (request.Headers.Contains("signature"))
            {
                signatureRequest = HttpUtility.UrlDecode(request.Headers.GetValues("signature").FirstOrDefault());
            }


            #endregion
            #region 参数不完整
            // Every decorated action needs all four headers, and staffid must parse as Int32. A
            // failed parse leaves staffId at 0.
            if (string.IsNullOrEmpty(staffIDRequest) || !Int32.TryParse(staffIDRequest, out staffId) || String.IsNullOrEmpty(timestampRequest) || String.IsNullOrEmpty(nonceRequest) || String.IsNullOrEmpty(signatureRequest))
            {
                _Result = new ResultObj<Token>()
                {
                    statusCode = (int)StatusCodeEnum.Client_BadRequest,
                    info = StatusCodeEnum.Client_BadRequest.GetEnumText(),
                    body = null
                };

                actionContext.Response = Newtonsoft.Json.JsonConvert.SerializeObject(_Result).toJson();
                base.OnActionExecuting(actionContext);
            }
            else
            {
                #endregion
                #region 校验随机数
                double timestampLng = 0;
                // Milliseconds since the Unix epoch in UTC, compared with the client timestamp in
                // the same unit.
                double timestampNow = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                bool parseResult = double.TryParse(timestampRequest, out timestampLng);
                //判断提交时间是否已超过有效期（早于或晚于当前时间），随机数在有效期内只能使用一次
                double result = timestampNow - timestampLng;
                int expireTime = Int32.Parse(WebSettingsConfig.UrlExpireTime);
                // A parse failure leaves timestampLng at 0, so the distance check already rejects
                // it. Cache.Add runs only after both checks pass, and it returns the existing
                // entry for a nonce seen within the last expireTime*2 seconds. Nonce keys share
                // HttpRuntime.Cache with ApiSecurityFilter, so a nonce accepted by either filter
                // is refused by both for that period.
                if (Math.Abs(result) > expireTime * 1000 || !parseResult || HttpRuntime.Cache.Add("nonce" + nonceRequest, staffId, null, DateTime.Now.AddSeconds(expireTime * 2), Cache.NoSlidingExpiration, CacheItemPriority.Normal, null) != null)//时间戮已过期或随机数已使用
                {
                    _Result = new ResultObj<Token>()
                    {
                        statusCode = (int)StatusCodeEnum.Client_RequestTimeout,
                        info = StatusCodeEnum.Client_RequestTimeout.GetEnumText(),
                        body = null
                    };

                    actionContext.Response = Newtonsoft.Json.JsonConvert.SerializeObject(_Result).toJson();
                    base.OnActionExecuting(actionContext);
                }
                #endregion
                #region 校验token
                else
                {
                    NameValueCollection queryString = System.Web.HttpContext.Current.Request.QueryString;
                    string queryStr = string.Empty;
                    //判断是GET还是POST请求
                    switch (method)
                    {
                        case "POST":
                            Stream stream = System.Web.HttpContext.Current.Request.InputStream;
                            // The body is rewound and read from the start, and its full text is
                            // the signed payload for POST.
                            stream.Position = 0;
                            StreamReader str = new StreamReader(stream);
                            queryStr = str.ReadToEnd();
                            break;
                        case "GET":
                            IDictionary<string, string> parameters = new Dictionary<string, string>();
                            for (int i = 0; i < queryString.Count; i++)
                            {
                                var key = queryString.Keys[i];
                                // Repeated names arrive as one comma-joined value. A nameless
                                // parameter is stored under an empty key and skipped when the
                                // payload is built.
                                parameters[key ?? ""] = queryString[key];
                            }

                            // Sorted by name, then concatenated as name followed by value, so
                            // ?b=2&a=1 gives "a1b2".
                            IDictionary<string, string> sortedParams = new SortedDictionary<string, string>(parameters);
                            IEnumerator<KeyValuePair<string, string>> dem = sortedParams.GetEnumerator();

                            StringBuilder query = new StringBuilder();
                            while (dem.MoveNext())
                            {
                                string keys = dem.Current.Key;
                                string values = dem.Current.Value;
                                if (!string.IsNullOrEmpty(keys))
                                {
                                    query.Append(keys).Append(values);
                                }
                            }

                            queryStr = query.ToString();
                            break;
                        // Any method other than POST or GET ends here as MethodNotAllowed.
                        default:
                            _Result = new ResultObj<Token>()
                            {
                                statusCode = (int)StatusCodeEnum.Client_MethodNotAllowed,
                                info = StatusCodeEnum.Client_MethodNotAllowed.GetEnumText(),
                                body = null
                            };
                            actionContext.Response = Newtonsoft.Json.JsonConvert.SerializeObject(_Result).toJson();
                            base.OnActionExecuting(actionContext);
                            return;
                    }
                    // No token is looked up here, so Validate is given an empty token with the
                    // timestamp, nonce, staff id and payload. A false result becomes
                    // NotAcceptable.
                    bool rs = SignExtension.Validate(timestampRequest, nonceRequest, staffId, "", queryStr, signatureRequest);
                    if (!rs)
                    {
                        _Result = new ResultObj<Token>()
                        {
                            statusCode = (int)StatusCodeEnum.Client_NotAcceptable,
                            info = StatusCodeEnum.Client_NotAcceptable.GetEnumText(),
                            body = null
                        };

                        actionContext.Response = Newtonsoft.Json.JsonConvert.SerializeObject(_Result).toJson();
                        base.OnActionExecuting(actionContext);
                    }
                    else
                    {
                        // Only this branch lets the request reach the action.
                        base.OnActionExecuting(actionContext);
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Action执行之后事件
        /// </summary>
        /// <param name="actionExecutedContext"></param>
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            base.OnActionExecuted(actionExecutedContext);
        }
    }
}
