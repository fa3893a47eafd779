// Part of the stand-ins: sends the site's requests for https://api.weixin.qq.com to the WeChat API stand-in
// named by the appSettings key WeixinApiUrl. Without the key nothing is redirected.
using System;
using System.Configuration;
using System.Net;

[assembly: WebActivatorEx.PreApplicationStartMethod(typeof(Stubs.WeixinApiRedirect), "Register")]

namespace Stubs
{
    public class WeixinApiRedirect : IWebRequestCreate
    {
        private readonly string baseUrl;

        private WeixinApiRedirect(string baseUrl)
        {
            this.baseUrl = baseUrl.TrimEnd('/');
        }

        public static void Register()
        {
            string url = ConfigurationManager.AppSettings["WeixinApiUrl"];
            if (!string.IsNullOrEmpty(url))
            {
                WebRequest.RegisterPrefix("https://api.weixin.qq.com", new WeixinApiRedirect(url));
            }
        }

        public WebRequest Create(Uri uri)
        {
            return WebRequest.CreateHttp(baseUrl + uri.PathAndQuery);
        }
    }
}
