/*
 * Issues a per-staff token that lives in HttpRuntime.Cache for one day. The first request for a
 * staff id creates a token holding a new random Guid. Later requests within that day get the same
 * cached object back, serialized into the standard result envelope.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Caching;
using System.Web.Http;
using System.Security.Cryptography;
using Common.API;
using Newtonsoft.Json;
using Model;

namespace obdalia.Controllers
{
    /// <summary>
    /// 获取Token
    /// </summary>
    [Filters.ApiSecurityFilter]
    public class GetTokenController : ApiController
    {
        /// <summary>
        /// 获取Token
        /// </summary>
        /// <param name="staffId"></param>
        /// <returns></returns>
        public HttpResponseMessage GetToken(string staffId)
        {
            ResultObj<Model.Token> result = null;
            int staffIdNum = 0;
            // int.TryParse accepts surrounding spaces and a sign, so the cache key uses the parsed
            // number: " 12" and "12" both map to key 12, while "abc" gets a 400.
            if (string.IsNullOrEmpty(staffId) || !int.TryParse(staffId, out staffIdNum))
            {
                result = new ResultObj<Model.Token>();
                result.statusCode = (int)StatusCodeEnum.BadRequest_400;
                result.info = StatusCodeEnum.BadRequest_400.GetEnumText();
                result.body = null;
                return JsonConvert.SerializeObject(result).toJson();
            }
            Model.Token tokenObj = (Model.Token)HttpRuntime.Cache.Get(staffIdNum.ToString());
            if (HttpRuntime.Cache.Get(staffIdNum.ToString()) == null)
            {
                tokenObj = new Model.Token();
                tokenObj.StaffId = staffIdNum;
                tokenObj.SignToken = Guid.NewGuid();
                tokenObj.ExpireTime = DateTime.Now.AddDays(1);    //注意Token过期时间
                // Expiry is absolute at ExpireTime with TimeSpan.Zero as the sliding window, so
                // reading the token never extends its life.
                HttpRuntime.Cache.Insert(tokenObj.StaffId.ToString(), tokenObj, null, tokenObj.ExpireTime, TimeSpan.Zero);
            }
            result = new ResultObj<Model.Token>();
            result.statusCode = (int)StatusCodeEnum.OK_200;
            result.info = "";
            result.body = tokenObj;
            return JsonConvert.SerializeObject(result).toJson();
        }
    }
}
