/*
 * Calls the Web API over HTTP and checks the status code each security filter puts in the JSON
 * body. Requests carry the staffid, timestamp, nonce and signature headers that Site.Api builds
 * and signs. It also covers the cached token from GetToken, the openid answers GetOpenId relays
 * and the user ids Authorization returns. The rest covers the constants, the Swagger documents,
 * the timing log and the RequestHelper client. Each test uses its own staff id, so a token cached
 * for one test does not enter another's signatures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using Common.Client;
using Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace tests
{
    public class ApiTests
    {
        [Fact]
        public void GetToken_GivesTheCachedToken_AndRefusesBadInput()
        {
            // Without the signed headers the request is refused with 400 in the JSON body.
            string unsigned = new HttpClient().GetStringAsync(Site.Root + "api/GetToken/GetToken?staffId=7").Result;
            Assert.Equal(400, (int)JObject.Parse(unsigned)["statusCode"]);
            JObject first = Site.Api(HttpMethod.Get, "api/GetToken/GetToken?staffId=7", 7, "", "");
            Assert.Equal(200, (int)first["statusCode"]);
            Assert.Equal(7, (int)first["body"]["StaffId"]);
            // Site.Token asks again for staff 7 and must get the same SignToken as the first call.
            Assert.Equal((string)first["body"]["SignToken"], Site.Token(7));
            Assert.Equal(400, (int)Site.Api(HttpMethod.Get, "api/GetToken/GetToken?staffId=abc", 7, "", "")["statusCode"]);
        }

        [Fact]
        public void SecurityFilters_AnswerTheirOwnCodes()
        {
            string token = Site.Token(11), body = "{\"code\":\"c1\"}";
            // Each call breaks one part. A wrong signature gives 406, and so does a signature over
            // {} instead of the body. A timestamp of 1000 ms after the epoch, or one a day ahead,
            // gives 408. A reused nonce gives 408 on its second use. An unknown staff id gives 403
            // and an empty signature 400. Signing GetConstantList with a token where it expects an
            // empty one gives 406.
            Assert.Equal(406, (int)Site.Api(HttpMethod.Post, "api/GetOpenId/GetOpenId", 11, token, body, body, signature: "0")["statusCode"]);
            Assert.Equal(406, (int)Site.Api(HttpMethod.Post, "api/GetOpenId/GetOpenId", 11, token, "{}", body)["statusCode"]);
            Assert.Equal(408, (int)Site.Api(HttpMethod.Post, "api/GetOpenId/GetOpenId", 11, token, body, body, timestamp: 1000)["statusCode"]);
            // future is now in Unix milliseconds plus 86400000, that is one day later.
            long future = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds + 86400000;
            Assert.Equal(408, (int)Site.Api(HttpMethod.Post, "api/GetOpenId/GetOpenId", 11, token, body, body, timestamp: future)["statusCode"]);
            string nonce = Guid.NewGuid().ToString("N");
            Assert.Equal(200, (int)Site.Api(HttpMethod.Post, "api/Constant/GetConstantList", 11, "", "", "", nonce: nonce)["statusCode"]);
            Assert.Equal(408, (int)Site.Api(HttpMethod.Post, "api/Constant/GetConstantList", 11, "", "", "", nonce: nonce)["statusCode"]);
            Assert.Equal(403, (int)Site.Api(HttpMethod.Post, "api/GetOpenId/GetOpenId", 99999, token, body, body)["statusCode"]);
            Assert.Equal(400, (int)Site.Api(HttpMethod.Post, "api/GetOpenId/GetOpenId", 11, token, body, body, signature: "")["statusCode"]);
            Assert.Equal(406, (int)Site.Api(HttpMethod.Post, "api/Constant/GetConstantList", 11, token, "", "")["statusCode"]);
            // A PUT to an action routed for POST gets HTTP 405 itself rather than a JSON status.
            HttpResponseMessage put = new HttpClient().PutAsync(Site.Root + "api/GetOpenId/Authorization", new StringContent(body)).Result;
            Assert.Equal(HttpStatusCode.MethodNotAllowed, put.StatusCode);
        }

        [Fact]
        public void GetOpenId_GivesTheWeixinAnswerForTheCode()
        {
            string token = Site.Token(12);
            Func<string, JObject> openId = code =>
            {
                string body = "{\"code\":\"" + code + "\"}";
                JObject result = Site.Api(HttpMethod.Post, "api/GetOpenId/GetOpenId", 12, token, body, body);
                Assert.Equal(200, (int)result["statusCode"]);
                // The action's body is WeChat's JSON as a string, so it is parsed a second time.
                return JObject.Parse((string)result["body"]);
            };
            Assert.StartsWith("o", (string)openId("abc")["openid"]);
            // The same code must give the same openid and a different code another. An empty code
            // must pass WeChat's 40029 error through.
            Assert.Equal((string)openId("abc")["openid"], (string)openId("abc")["openid"]);
            Assert.NotEqual((string)openId("abc")["openid"], (string)openId("abd")["openid"]);
            Assert.Equal(40029, (int)openId("")["errcode"]);
        }

        [Fact]
        public void Authorization_InsertsOrUpdatesTheUserByTheOpenIdWeixinGave()
        {
            string token = Site.Token(13), code = Guid.NewGuid().ToString("N");
            Func<string, string> openId = c =>
            {
                string body = "{\"code\":\"" + c + "\"}";
                return (string)JObject.Parse((string)Site.Api(HttpMethod.Post, "api/GetOpenId/GetOpenId", 13, token, body, body)["body"])["openid"];
            };
            Func<string, string, JObject> authorize = (id, nickName) =>
            {
                string body = "{\"openId\":\"" + id + "\",\"nickName\":\"" + nickName + "\"}";
                return Site.Api(HttpMethod.Post, "api/GetOpenId/Authorization", 13, token, body, body);
            };
            // A fresh GUID code gives an openid that no earlier run has authorized.
            string first = openId(code);
            int id1 = (int)authorize(first, "a")["body"];
            Assert.True(id1 > 0);
            // The same openid again must return the same user id, while another openid must get a
            // new one.
            Assert.Equal(id1, (int)authorize(first, "b")["body"]);
            Assert.NotEqual(id1, (int)authorize(openId(code + "x"), "c")["body"]);
            // The fourth Authorization call with this token is expected to be refused with 1003
            // and a body of 0.
            JObject refused = authorize(first, "d");
            Assert.Equal(1003, (int)refused["statusCode"]);
            Assert.Equal(0, (int)refused["body"]);
        }

        [Fact]
        public void Constants_AreGivenToARequestSignedWithAnEmptyToken()
        {
            JObject list = Site.Api(HttpMethod.Post, "api/Constant/GetConstantList", 14, "", "", "");
            Assert.Equal(200, (int)list["statusCode"]);
            // GetConstantList returns its body as a JSON string and GetConstantList1 as an object,
            // hence the extra parse only here.
            Assert.Equal("Example Software Co.", (string)JObject.Parse((string)list["body"])["technical"]);
            JObject list1 = Site.Api(HttpMethod.Post, "api/Constant/GetConstantList1", 14, "", "", "");
            Assert.Equal("Example Software Co.", (string)list1["body"]["technical"]);
        }

        [Fact]
        public void SwaggerDocuments_ListEveryActionWithItsSummary()
        {
            HttpClient client = new HttpClient();
            JObject docs = JObject.Parse(client.GetStringAsync(Site.Root + "swagger/docs/v1").Result);
            Assert.Equal("获取Token", (string)docs["paths"]["/api/GetToken/GetToken"]["get"]["summary"]);
            Assert.Equal("授权登录", (string)docs["paths"]["/api/GetOpenId/Authorization"]["post"]["summary"]);
            // Exactly five paths must be documented, so adding or removing an action changes this
            // count.
            Assert.Equal(5, ((JObject)docs["paths"]).Count);
            Assert.Contains("/api/Constant/GetConstantList1 获取常量", client.GetStringAsync(Site.Root + "swagger/ui/index").Result);
            JObject controller = JObject.Parse(client.GetStringAsync(Site.Root + "api/docs/GetToken?staffId=1").Result);
            Assert.Equal("获取Token", (string)controller["description"]);
            Assert.Equal("GetToken", (string)controller["apis"][0]["operations"][0]["nickname"]);
        }

        [Fact]
        public void Actions_LogTheirTiming()
        {
            Site.Api(HttpMethod.Post, "api/Constant/GetConstantList1", 15, "", "", "");
            // The timing line is appended to the site's shared log file that Site.LogFile names.
            Assert.Contains("controller：【Constant】 - action：【GetConstantList1】 take:", File.ReadAllText(Site.LogFile));
        }

        [Fact]
        public void RequestHelper_SignsRequestsTheWayTheFiltersCheckThem()
        {
            Tuple<string, string> query = RequestHelper.GetQueryString(new Dictionary<string, string> { { "name", "a b" }, { "id", "1" } });
            // Parameters are sorted by key. Item1 is URL-encoded with + for a space, and Item2,
            // the signing text, joins keys and values unencoded.
            Assert.Equal("id=1&name=a+b", query.Item1);
            Assert.Equal("id1namea b", query.Item2);
            ResultObj<Token> result = RequestHelper.GetFilter<ResultObj<Token>>(Site.Root + "api/GetToken/GetToken?staffId=21", 21);
            Assert.Equal(200, result.statusCode);
            Assert.Equal(21, result.body.StaffId);
            // GetFilter's request must pass the filters, and the token it gets must equal the one
            // GetSignToken gives for the same staff id.
            Assert.Equal(result.body.SignToken.ToString(), RequestHelper.GetSignToken(21));
        }
    }
}
