/*
 * On its first, non-postback load, the page asks the WeChat token endpoint for an access token. If
 * one comes back, it posts a request for a mini-program code image and saves the returned bytes as
 * a .jpg under /image/. Other helpers build a four-digit verification code from cryptographic
 * random digits and send it by SMS, and save a base64 image after checking that it decodes as a
 * bitmap. Failures in the token and image calls are logged and turned into empty results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using Common.Define;
using Model;
using System.Net;
using Common;
using Common.Client;
using Newtonsoft.Json;
using System.IO;
using System.Security.Cryptography;

namespace obdalia
{
    public partial class testClient : System.Web.UI.Page
    {
        public class User
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int Age { get; set; }
        }

        /// <summary>
        /// Shape of the token endpoint's JSON reply. A reply without access_token leaves that
        /// property null.
        /// </summary>
        public class AccessToken
        {
            public string access_token { get; set; }

            public string expires_in { get; set; }
        }


        protected void Page_Load(object sender, EventArgs e)
        {
            // This runs only on the initial request, so postbacks neither fetch a token nor write
            // another image.
            if (!IsPostBack)
            {
                string accessToken = GetAccessToken();
                if (!string.IsNullOrEmpty(accessToken))
                {
                    CreateWxCode(accessToken);
                }
            }
        }

        private void Bind()
        {
            string stopwatch = StopwatchHelper.Stopwatch(() =>
            {
                //测试中的staffId
                var staffId = 1001;//暂定
                var tokenStr = RequestHelper.GetSignToken(staffId);
                var tuple = RequestHelper.GetQueryString(new Dictionary<string, string>() { { "id", "1" }, { "name", "wahaha" } });

                var result = RequestHelper.GetFilter<ResultObj<User>>("http://localhost:3713/api/test/GetById?id=1&name=姓名&age=21", staffId, true, false);
            });
        }

        /// <summary>
        /// 注册逻辑
        /// </summary>
        protected void GenerateRandom()
        {
            // Four independent digits from 0 to 9 are concatenated, so leading zeros survive.
            // Draws of 0, 4, 9 and 1 give "0491", and every code is four characters long.
            string code = "";  //存放随机数的变量
            int tmp1 = SecureNext(10);  //创建随机数
            int tmp2 = SecureNext(10);
            int tmp3 = SecureNext(10);
            int tmp4 = SecureNext(10);
            int[] num = new int[4] { tmp1, tmp2, tmp3, tmp4 };
            for (int i = 0; i < num.Length; i++)
            {
                code += num[i].ToString();    //将随机数合并成一个字符串
            }
            lblVerificationCode.Text = code;  //在页面显示这个验证码

            // The same code shown on the page is passed to SendSmsHelper after its fixed
            // arguments.
            SendSmsHelper.sendSms("摊财", "SMS_188992176", "13800000000", code);
        }

        /// <summary>
        /// 生成0到maxValue(不含)之间的安全随机数
        /// </summary>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        private static int SecureNext(int maxValue)
        {
            // Each call creates a provider, fills four bytes, reads them as an unsigned 32-bit
            // value and takes it modulo maxValue. For example, 42 % 10 gives 2. A maxValue of 0
            // throws DivideByZeroException.
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                byte[] buffer = new byte[4];
                rng.GetBytes(buffer);
                return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)maxValue);
            }
        }

        /// <summary>
        /// 创建二维码
        /// </summary>
        /// <param name="accessToken"></param>
        public static string CreateWxCode(string accessToken)
        {
            string result = string.Empty;

            try
            {
                string param = string.Empty;
                //获取小程序码api
                string postUrl = "https://api.weixin.qq.com/wxa/getwxacodeunlimit?access_token=" + accessToken;

                // The JSON is assembled by hand and its values are inserted without escaping, so
                // none may contain a double quote or backslash. The width of 124 is sent as a
                // quoted string.
                param = "{";
                param += string.Format("\"scene\":\"{0}\",", "id=1&aa=2");
                param += string.Format("\"width\":\"{0}\",", 124);
                param += string.Format("\"page\":\"{0}\",", "pages/index/index");
                param += "\"line_color\":{";
                param += string.Format("\"r\":\"{0}\",", "0");
                param += string.Format("\"g\":\"{0}\",", "0");
                param += string.Format("\"b\":\"{0}\"", "0");
                param += "}";
                param += "}";

                // Returns the virtual path of the saved image. Any exception from sending or
                // saving is caught below and yields an empty string.
                result = PostMethod(postUrl, param);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(typeof(testClient), ex);
                result = "";
            }

            return result;
        }

        /// <summary>
        ///  发送POST请求并将返回的图片保存到本地
        /// </summary>
        /// <param name="url"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static string PostMethod(string url, string param)
        {
            // GetResponse throws for HTTP error statuses, and CreateWxCode catches that. Otherwise
            // whatever bytes come back are written as a .jpg named from the local time to the
            // second.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            byte[] payload = System.Text.Encoding.UTF8.GetBytes(param);
            // ContentLength is the UTF-8 byte count, not the character count, and each Chinese
            // character adds three bytes.
            request.ContentLength = payload.Length;

            using (Stream writer = request.GetRequestStream())
            {
                writer.Write(payload, 0, payload.Length);
            }

            byte[] ResponseBytes;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (System.IO.Stream s = response.GetResponseStream())
            {
                ResponseBytes = StreamToBytes(s);
            }

            string picName = DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
            var fileUrl = "/image/";
            var filePath = System.AppDomain.CurrentDomain.BaseDirectory + fileUrl;
            System.IO.Directory.CreateDirectory(filePath);
            System.IO.File.WriteAllBytes(System.Web.HttpContext.Current.Server.MapPath(fileUrl + picName), ResponseBytes);

            return "/image/" + picName;
        }

        public static byte[] StreamToBytes(Stream stream)
        {
            List<byte> bytes = new List<byte>();

            // ReadByte returns -1 only at end of stream, so the whole response is copied without
            // its length being known in advance.
            for (int c = stream.ReadByte(); c != -1; c = stream.ReadByte())
            {
                bytes.Add((byte)c);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// 获取AccessToken
        /// </summary>
        /// <returns></returns>
        public static string GetAccessToken()
        {
            string result = string.Empty;
            // A network error or unparsable JSON is logged and yields an empty string. A reply
            // that parses but lacks access_token yields null, which Page_Load's IsNullOrEmpty
            // check also stops.
            try
            {
                string url = @"https://api.weixin.qq.com/cgi-bin/token?grant_type=client_credential&appid=YOUR_APPID&secret=YOUR_APPSECRET";
                result = RequestHelper.RequestGet(url);
                AccessToken atResult = JsonConvert.DeserializeObject<AccessToken>(result);
                result = atResult.access_token;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(typeof(testClient), ex);
                result = "";
            }


            return result;
        }

        /// <summary>
        /// 保存图片为api
        /// </summary>
        /// <param name="source"></param>
        /// <param name="path"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static string SaveBase64Image(string source, string path, int userID)
        {
            // Files go to path + yyyy-MM-dd/ + userID/, with names precise to ten-thousandths of a
            // second. For path "/upload/" and user 7 that is
            // "/upload/yyyy-MM-dd/7/yyyyMMddHHmmssffff.jpg". The virtual path is returned, or null
            // if anything throws.
            try
            {
                DateTime dt = DateTime.Now;
                string dtName = dt.ToString("yyyy-MM-dd");
                //完整路径
                string fp = path + dtName + "/" + userID.ToString() + "/";
                string fileName = dt.ToString("yyyyMMddHHmmssffff") + ".jpg";

                //输入的base64为png图片
                string base64 = source.Substring(source.IndexOf(',') + 1);
                // Text up to the first comma was removed just before this. With no comma, IndexOf
                // gives -1 and the whole string is kept. NUL characters at either end are trimmed,
                // and invalid base64 throws, which returns null.
                byte[] arr = Convert.FromBase64String(base64.Trim('\0'));
                // Building a Bitmap from this stream throws when the bytes are not a readable
                // image, which gives null. The stream stays open while that Bitmap is in use.
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(arr))
                {
                    //对转换的图片进行异常判断，防止假图片
                    using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(ms))
                    {
                        if (!System.IO.Directory.Exists(System.Web.HttpContext.Current.Server.MapPath(fp)))
                        {
                            System.IO.Directory.CreateDirectory(System.Web.HttpContext.Current.Server.MapPath(fp));
                        }

                        // The image is redrawn onto a new bitmap of the same size and always saved
                        // as JPEG.
                        using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(bmp, bmp.Width, bmp.Height))
                        {
                            System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(bitmap);
                            graph.DrawImage(bmp, 0, 0);
                            graph.Dispose();

                            bitmap.Save(System.Web.HttpContext.Current.Server.MapPath(fp + fileName), System.Drawing.Imaging.ImageFormat.Jpeg);
                            ms.Close();
                            return fp + fileName;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
