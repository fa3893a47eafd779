namespace obdalia
{
    public partial class testClient
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox lblVerificationCode;
    }
}
