namespace obdalia.admin.page.role
{
    public partial class role_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm roleForm;

        protected global::System.Web.UI.WebControls.TextBox txtRoleName;

        protected global::System.Web.UI.HtmlControls.HtmlTextArea txaDescription;

        protected global::System.Web.UI.WebControls.HiddenField hf;

        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}
