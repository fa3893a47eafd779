/*
 * Exchanges a WeChat mini-program login code for an openId, then creates or updates the matching
 * User_Users row. GetOpenId calls the jscode2session endpoint and caches the returned openId in
 * HttpRuntime.Cache, under a key built from the caller's staffid header. Authorization accepts
 * only that cached openId, so it must follow a GetOpenId call made with the same header. Lookups
 * go through the controller's own tcEntities context, writes go through BaseDao, and Dispose
 * releases the context.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Common;
using Common.API;
using Common.Define;
using Common.Client;
using Model;
using obdalia.Models.ResultModel;
using obdalia.Models.QueryModel;
using Newtonsoft.Json;

namespace obdalia.Controllers
{
    /// <summary>
    /// 获取openId
    /// </summary>
    [Filters.ApiSecurityFilter]
    public class GetOpenIdController : ApiController
    {
        BaseDao<User_Users> baseDao = null;

        tcEntities db = null;

        public GetOpenIdController()
        {
            baseDao = new BaseDao<User_Users>();
            db = new tcEntities();
        }

        /// <summary>
        /// 获取openId
        /// </summary>
        [HttpPostAttribute]
        public ResultData GetOpenId(GetOpenIdQuery entity)
        {
            ResultData result = new ResultData();
            int _state = (int)StatusCodeEnum.OK_200;
            string _msg = StatusCodeEnum.OK_200.GetEnumText();
            try
            {
                string jsonStr = string.Empty;
                string url = "https://api.weixin.qq.com/sns/jscode2session?appid=YOUR_APP_ID&secret=YOUR_APP_SECRET&js_code=" + entity.code + "&grant_type=authorization_code";
                jsonStr = RequestHelper.RequestGet(url);
                // The raw response text is set as the body before parsing, so it is still returned
                // when the parse or cache step fails and the status turns to 500.
                result.body = jsonStr;
                //记下微信为该工号返回的openId，授权时核对
                GetOpenIdResult openIdResult = JsonConvert.DeserializeObject<GetOpenIdResult>(jsonStr);
                // A reply without an openId caches nothing and leaves any earlier value for this
                // staffid in place. Insert overwrites the key with no expiration set, so the
                // latest openId for a staffid wins.
                if (openIdResult.openId != null)
                {
                    HttpRuntime.Cache.Insert(OpenIdCacheKey(), openIdResult.openId);
                }
            }
            catch (Exception ex)
            {
                _state = (int)StatusCodeEnum.ServerError_500; _msg = StatusCodeEnum.ServerError_500.GetEnumText();
                LogHelper.ErrorLog(GetType(), ex);
            }
            finally
            {
                result.statusCode = _state;
                result.info = _msg;
            }
            return result;
        }

        /// <summary>
        /// 授权登录
        /// </summary>
        [HttpPostAttribute]
        public ResultDataInt Authorization(UsersQuery entity)
        {
            ResultDataInt result = new ResultDataInt();
            int _state = (int)StatusCodeEnum.OK_200;
            string _msg = StatusCodeEnum.OK_200.GetEnumText();
            try
            {
                bool operatorState = false;
                //只能授权微信为该工号返回的openId
                if (string.IsNullOrEmpty(entity.openId) || entity.openId != (string)HttpRuntime.Cache.Get(OpenIdCacheKey()))
                {
                    _state = (int)StatusCodeEnum.NotPermission_1003; _msg = StatusCodeEnum.NotPermission_1003.GetEnumText();
                    return result;
                }
                // The openId is the match key: an existing row is updated in place, otherwise a
                // new row is inserted with insDateTime stamped as text in yyyy-MM-dd HH:mm:ss
                // form.
                var users = db.User_Users.FirstOrDefault(p => p.openId == entity.openId);
                if (users != null)//编辑操作
                {
                    SetValue(entity, users);
                    operatorState = baseDao.Update(users);
                }
                else
                {
                    users = new User_Users();
                    SetValue(entity, users);
                    users.insDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    operatorState = baseDao.Insert(users);
                }
                // The body is the row id when the save reports success and 0 when it does not.
                if (operatorState)
                {
                    result.body = users.id;
                }
                else
                {
                    result.body = 0;
                }
            }
            catch (Exception ex)
            {
                _state = (int)StatusCodeEnum.ServerError_500; _msg = StatusCodeEnum.ServerError_500.GetEnumText();
                LogHelper.ErrorLog(GetType(), ex);
            }
            finally
            {
                result.statusCode = _state;
                result.info = _msg;
            }
            return result;
        }
        /// <summary>
        /// 释放数据库上下文
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 公用方法
        /// <summary>
        /// 微信为调用方工号返回的openId在缓存中的键
        /// </summary>
        private string OpenIdCacheKey()
        {
            // The key is openId followed by the first staffid header value; for example, staffid
            // 42 gives openId42.
            return "openId" + Request.Headers.GetValues("staffid").First();
        }

        /// <summary>
        /// 给对象赋值
        /// </summary>
        private static void SetValue(UsersQuery entity, User_Users users)
        {
            users.openId = entity.openId;
            users.prov = entity.prov;
            users.nickName = entity.nickName;
            users.headPic = entity.headPic;
            users.city = entity.city;
            users.country = entity.country;
            users.sex = entity.sex;
        }
        #endregion
    }
}
