/*
 * Opens three pages without logging in. test.aspx is expected to save a JPEG mini-program code
 * into the site's image folder, and the payment result notify page to answer FAIL XML with its
 * reason. autoConfirm.aspx only has to answer 200.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace tests
{
    public class PageTests
    {
        [Fact]
        public void TestPage_SavesTheMiniProgramCodeImage()
        {
            // LogFile ends in App_Data/log.txt, so going up two levels from it reaches the site's
            // image folder.
            string folder = Path.Combine(Site.LogFile, "../../image");
            int before = Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;
            Site site = new Site();
            site.Get("test.aspx");
            Assert.Equal(System.Net.HttpStatusCode.OK, site.Status);
            string image = Directory.GetFiles(folder).OrderBy(File.GetLastWriteTime).Last();
            // A rewritten file of the same name does not raise the count, so a write within the
            // last 30 seconds also passes.
            Assert.True(Directory.GetFiles(folder).Length > before || File.GetLastWriteTime(image) > System.DateTime.Now.AddSeconds(-30));
            // 0xFF 0xD8 is the JPEG start-of-image marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(image).Take(2));
        }

        [Fact]
        public void ResultNotify_AnswersFail_WithItsReason()
        {
            HttpClient client = new HttpClient();
            string url = Site.Root + "wxPay/ResultNotifyPage.aspx";
            string unpaid = client.PostAsync(url, new StringContent("<xml><transaction_id>4200</transaction_id></xml>")).Result.Content.ReadAsStringAsync().Result;
            Assert.Equal("<xml><return_code>FAIL</return_code><return_msg>订单查询失败</return_msg></xml>", unpaid);
            Assert.Contains("回调数据异常", client.PostAsync(url, new StringContent("<xml>")).Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void AutoConfirm_Opens()
        {
            Site site = new Site();
            site.Get("autoConfirm.aspx");
            Assert.Equal(System.Net.HttpStatusCode.OK, site.Status);
        }
    }
}
