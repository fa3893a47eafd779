/*
 * Web API controller that returns fixed contact constants in two shapes. GetConstantList puts a
 * hand-written JSON string in the body, with telephone as a number. GetConstantList1 returns a
 * typed ConstantResult whose telephone is a string. Both use the status pattern shared by these
 * controllers: status starts at 200, and any exception flips it to 500 and is logged. The finally
 * block then copies status and message onto the result, so every return path carries them.
 */
using System;
using System.Web.Http;
using Common;
using Common.Define;
using Model;
using obdalia.Models;
using Common.API;
using obdalia.Models.ResultModel;

namespace obdalia.Controllers
{
    /// <summary>
    /// 常量
    /// </summary>
    [Filters.ApiSecurityFilterPub]
    public class ConstantController : ApiController
    {
        /// <summary>
        /// 获取常量
        /// </summary>
        [HttpPostAttribute]
        public ResultData GetConstantList()
        {
            ResultData result = new ResultData();
            int _state = (int)StatusCodeEnum.OK_200;
            string _msg = StatusCodeEnum.OK_200.GetEnumText();
            try
            {
                // The body is assigned a string, so the serialized envelope carries this JSON as
                // escaped text that clients must parse a second time.
                result.body = "{\"technical\":\"Example Software Co.\",\"telephone\":10000000000}";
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
        /// 获取常量
        /// </summary>
        [HttpPostAttribute]
        public ResultObj<ConstantResult> GetConstantList1()
        {
            ResultObj<ConstantResult> result = new ResultObj<ConstantResult>();
            int _state = (int)StatusCodeEnum.OK_200;
            string _msg = StatusCodeEnum.OK_200.GetEnumText();
            try
            {
                ConstantResult entity = new ConstantResult();
                
                entity.technical = "Example Software Co.";

                entity.telephone = "10000000000";


                result.body = entity;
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
    }
}
