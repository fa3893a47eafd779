namespace obdalia.wxPay
{
    public partial class ResultNotifyPage
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
