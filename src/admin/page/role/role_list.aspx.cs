/*
 * List page whose load handler only runs the BasePage role check with checking switched on.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Common.Enum;
using obdalia.admin.page;

namespace obdalia.admin.page.role
{
    public partial class role_list : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(true);
        }
    }
}
