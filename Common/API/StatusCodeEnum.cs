/*
 * Status codes for API replies and pages, each carrying Chinese text that GetEnumText returns as
 * its message.
 */
using System.ComponentModel;

namespace Common.API
{
    /// <summary>
    /// 接口与页面的状态码
    /// </summary>
    public enum StatusCodeEnum
    {
        [Description("请求成功")]
        OK_200 = 200,
        /// <summary>
        /// Several names share one value: 400 twice and 1003 three times. They are the same enum
        /// value, so comparisons can't tell them apart and ToString may give any of the shared
        /// names.
        /// </summary>
        [Description("请求参数不完整或不正确")]
        BadRequest_400 = 400,
        [Description("请求参数不完整或不正确")]
        Client_BadRequest = 400,
        [Description("Token不存在或已过期")]
        Client_Forbidden = 403,
        [Description("不支持的请求方式")]
        Client_MethodNotAllowed = 405,
        [Description("签名验证失败")]
        Client_NotAcceptable = 406,
        [Description("请求已过期")]
        Client_RequestTimeout = 408,
        [Description("服务器内部错误")]
        ServerError_500 = 500,
        [Description("无访问权限")]
        NotPermission_1003 = 1003,
        [Description("无访问权限")]
        PermissionError = 1003,
        [Description("无访问权限")]
        无访问权限 = 1003,
        /// <summary>
        /// Like 1003, the codes 2000 and 5000 are not HTTP status codes.
        /// </summary>
        [Description("操作成功")]
        操作成功 = 2000,
        [Description("操作失败")]
        操作失败 = 5000
    }
}
