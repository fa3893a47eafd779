/*
 * Wraps HttpClient for the tests. Each instance keeps one cookie container, so a login session
 * lasts across its calls, and it records the final URL and status after redirects. Submit acts
 * like a WebForms postback: it first fetches the page for its hidden fields, then posts them with
 * the given fields. The static members build signed API calls, fetch tokens and pull alert texts
 * out of HTML. Test parallelization is off for the assembly because all tests share one site, its
 * database and its log file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Common.API;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// A browser of the started site: cookies, redirects, forms posted back with their view state.
    /// </summary>
    internal class Site
    {
        public const string Root = "http://127.0.0.1:8080/";
        /// <summary>
        /// Goes up four levels from the test binaries' folder to the site's App_Data log.
        /// </summary>
        public static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/App_Data/log.txt");
        /// <summary>
        /// The container carries the session cookie from login to this Site's later requests.
        /// </summary>
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

        public string Url { get; private set; }
        public HttpStatusCode Status { get; private set; }

        public static Site Login(string name, string password)
        {
            Site site = new Site();
            site.Submit("admin/page/login.aspx", new Dictionary<string, string> { { "txtAdminName", name }, { "txtPassword", password } });
            return site;
        }

        public string Get(string path, string referer = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, Root + path);
            if (referer != null)
            {
                request.Headers.Referrer = new Uri(Root + referer);
            }
            return Send(request);
        }

        public string Post(string path, IDictionary<string, string> form, string referer = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Root + path) { Content = new FormUrlEncodedContent(form) };
            if (referer != null)
            {
                request.Headers.Referrer = new Uri(Root + referer);
            }
            return Send(request);
        }

        /// <summary>
        /// Opens the page, then posts it back with its hidden fields, the given fields and btnSubmit.
        /// </summary>
        public string Submit(string path, IDictionary<string, string> fields)
        {
            // The pattern needs the attributes in the order type, name, id, value, as WebForms
            // renders fields such as the view state. Values are HTML-decoded so they post back
            // unchanged.
            Dictionary<string, string> form = Regex.Matches(Get(path), "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            foreach (var field in fields)
            {
                // Given fields override hidden ones of the same name.
                form[field.Key] = field.Value;
            }
            // Posting the button's name is what a click on btnSubmit sends.
            form["btnSubmit"] = "submit";
            return Post(path, form);
        }

        /// <summary>
        /// Calls an admin handler as the menu list page does.
        /// </summary>
        public JToken Handler(string path, IDictionary<string, string> form = null)
        {
            string referer = "admin/page/menu/menu_list.aspx";
            return JToken.Parse(form == null ? Get("admin/page/ashx/" + path, referer) : Post("admin/page/ashx/" + path, form, referer));
        }

        /// <summary>
        /// The newest operation log row of this page name, and its detail rows.
        /// </summary>
        public JArray LastLogDetails(string pageName, out JToken log)
        {
            // pageSize 1 with empty dates takes the newest matching row. pageSize 50 reads up to
            // 50 detail rows of it.
            log = Handler("operLog/operLog.ashx?act=getList&pageNumber=1&pageSize=1&start=&end=&pageName=" + Uri.EscapeDataString(pageName))["rows"][0];
            return (JArray)Handler("operLog/operLogDtl.ashx?act=getList&pageNumber=1&pageSize=50&operLogId=" + log["id"])["rows"];
        }

        public static string Alert(string html)
        {
            // Takes the first alert("...") in the HTML and unescapes it, or gives null when there
            // is none.
            Match alert = Regex.Match(html, "alert\\(\"([^\"]*)\"\\)");
            return alert.Success ? Regex.Unescape(alert.Groups[1].Value) : null;
        }

        /// <summary>
        /// Sends an API request with the headers the security filters read, signed over data unless a signature is given.
        /// </summary>
        public static JObject Api(HttpMethod method, string path, int staffId, string token, string data, string body = null, long? timestamp = null, string signature = null, string nonce = null)
        {
            // The timestamp is Unix time in milliseconds unless one is given, which lets tests
            // send stale or future times.
            string time = (timestamp ?? (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString();
            nonce = nonce ?? Guid.NewGuid().ToString("N");
            HttpRequestMessage request = new HttpRequestMessage(method, Root + path);
            request.Headers.Add("staffid", staffId.ToString());
            request.Headers.Add("timestamp", time);
            request.Headers.Add("nonce", nonce);
            // The signature covers data, not body, so tests can sign something other than what
            // they send.
            request.Headers.Add("signature", signature ?? SignExtension.Sign(time, nonce, staffId, token, data));
            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }
            // A new HttpClient for each call, so API requests carry no cookies.
            return JObject.Parse(new HttpClient().SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        public static string Token(int staffId)
        {
            // GetToken is signed with an empty token.
            return (string)Api(HttpMethod.Get, "api/GetToken/GetToken?staffId=" + staffId, staffId, "", "")["body"]["SignToken"];
        }

        private string Send(HttpRequestMessage request)
        {
            HttpResponseMessage response = client.SendAsync(request).Result;
            // After SendAsync, RequestMessage is the last request sent, so after redirects Url is
            // the final page.
            Url = response.RequestMessage.RequestUri.ToString();
            Status = response.StatusCode;
            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
