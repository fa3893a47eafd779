/*
 * Each load of the page hands itself to WxPayAPI.ResultNotify and calls ProcessNotify, which does
 * all processing of the notification.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace obdalia.wxPay
{
    public partial class ResultNotifyPage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            WxPayAPI.ResultNotify resultNotify = new WxPayAPI.ResultNotify(this);
            resultNotify.ProcessNotify();
        }
    }
}
