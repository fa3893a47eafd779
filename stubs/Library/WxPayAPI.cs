// Stand-in for the WeChat Pay SDK's notify handling (WxPayAPI), a billing service that can't be had here.
// It reads the notify XML and always answers unpaid: no payment can be confirmed, so the reply is FAIL;
// malformed input gets its own FAIL reason.
using System.IO;
using System.Security;
using System.Web.UI;
using System.Xml;

namespace WxPayAPI
{
    public class ResultNotify
    {
        private readonly Page page;

        public ResultNotify(Page page)
        {
            this.page = page;
        }

        public void ProcessNotify()
        {
            string reason;
            try
            {
                XmlDocument notify = new XmlDocument();
                notify.LoadXml(new StreamReader(page.Request.InputStream).ReadToEnd());
                reason = notify.SelectSingleNode("/xml/transaction_id") == null ? "支付结果中微信订单号不存在" : "订单查询失败";
            }
            catch (XmlException)
            {
                reason = "回调数据异常";
            }
            page.Response.ContentType = "text/xml";
            page.Response.Write("<xml><return_code>FAIL</return_code><return_msg>" + SecurityElement.Escape(reason) + "</return_msg></xml>");
            page.Response.End();
        }
    }
}
