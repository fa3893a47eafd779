// Stand-in for the WeChat API server (https://api.weixin.qq.com), which can't be reached here: sns/jscode2session
// answers an openid and session_key computed from js_code, cgi-bin/token issues access tokens, and
// wxa/getwxacodeunlimit answers a blank placeholder image of the requested width for a token that it issued.
// Errors come back as WeChat's error JSON.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Stubs.Servers
{
    public class WeixinServer
    {
        private readonly ConcurrentDictionary<string, bool> tokens = new ConcurrentDictionary<string, bool>();

        public void Start(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string json;
            byte[] image = null;
            switch (request.Url.AbsolutePath)
            {
                case "/sns/jscode2session":
                    string code = request.QueryString["js_code"];
                    // Here the same js_code always gives the same openid and session_key and can
                    // be sent again. WeChat accepts each code only once and gives a fresh
                    // session_key.
                    json = string.IsNullOrEmpty(code) ? Error(40029, "invalid code")
                        : "{\"openid\":\"o" + Hash("openid" + code).Substring(0, 27) + "\",\"session_key\":\"" + Convert.ToBase64String(Md5("session" + code)) + "\"}";
                    break;
                case "/cgi-bin/token":
                    string token = Hash(Guid.NewGuid().ToString());
                    json = string.IsNullOrEmpty(request.QueryString["appid"]) ? Error(41002, "appid missing") : "{\"access_token\":\"" + token + "\",\"expires_in\":7200}";
                    if (json.Contains(token))
                    {
                        // Issued tokens are kept until the process ends, so they never expire
                        // despite expires_in. Only the presence of appid is checked, not the
                        // secret.
                        tokens[token] = true;
                    }
                    break;
                case "/wxa/getwxacodeunlimit":
                    Match width = Regex.Match(new StreamReader(request.InputStream).ReadToEnd(), "\"width\"\\s*:\\s*\"?(\\d+)");
                    json = tokens.ContainsKey(request.QueryString["access_token"] ?? "") ? null : Error(40001, "invalid credential, access_token is invalid or not latest");
                    image = json == null ? Blank(width.Success ? int.Parse(width.Groups[1].Value) : 430) : null;
                    break;
                default:
                    json = Error(-1, "system error");
                    break;
            }
            context.Response.ContentType = image == null ? "application/json" : "image/jpeg";
            byte[] body = image ?? Encoding.UTF8.GetBytes(json);
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static string Error(int code, string message)
        {
            return "{\"errcode\":" + code + ",\"errmsg\":\"" + message + "\"}";
        }

        private static string Hash(string text)
        {
            return BitConverter.ToString(Md5(text)).Replace("-", "").ToLower();
        }

        private static byte[] Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
        }

        private static byte[] Blank(int width)
        {
            using (Bitmap bitmap = new Bitmap(width, width))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (MemoryStream stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}
