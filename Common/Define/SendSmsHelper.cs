/*
 * Sends a verification code by a GET request to the SMS endpoint named SmsApiUrl in appSettings,
 * and returns the reply text unchanged.
 */
using System.Configuration;
using System.Web;
using Common.Client;

namespace Common.Define
{
    /// <summary>
    /// 短信发送：请求Web.config中SmsApiUrl的短信接口
    /// </summary>
    public static class SendSmsHelper
    {
        /// <summary>
        /// 发送验证码短信，返回短信接口的应答
        /// </summary>
        public static string sendSms(string signName, string templateCode, string phoneNumbers, string code)
        {
            // Each parameter is URL-encoded. The code is first placed in a JSON object of the form
            // {"code":"..."}, where it is not JSON-escaped.
            string url = ConfigurationManager.AppSettings["SmsApiUrl"]
                + "?SignName=" + HttpUtility.UrlEncode(signName)
                + "&TemplateCode=" + HttpUtility.UrlEncode(templateCode)
                + "&PhoneNumbers=" + HttpUtility.UrlEncode(phoneNumbers)
                + "&TemplateParam=" + HttpUtility.UrlEncode("{\"code\":\"" + code + "\"}");
            // Error statuses from the endpoint surface as WebException from RequestGet.
            return RequestHelper.RequestGet(url);
        }
    }
}
