/*
 * Reads named settings from the application's appSettings.
 */
using System.Configuration;

namespace Common.API
{
    /// <summary>
    /// Web.config中的配置
    /// </summary>
    public static class WebSettingsConfig
    {
        /// <summary>
        /// 签名请求的有效时间（秒）
        /// </summary>
        public static string UrlExpireTime
        {
            // This is raw text, and it is null when the key is absent, so a caller must parse it.
            get { return ConfigurationManager.AppSettings["UrlExpireTime"]; }
        }

        /// <summary>
        /// 接口的根地址，客户端取Token时使用
        /// </summary>
        public static string ApiUrl
        {
            // Falls back to a local address when unset. The value must end with a slash, because
            // RequestHelper appends "api/..." to it directly.
            get { return ConfigurationManager.AppSettings["ApiUrl"] ?? "http://127.0.0.1:8080/"; }
        }
    }
}
