/*
 * Lists administrators. It runs the base permission check, which requires the view operation on
 * this list page. On the first request it fills the role filter with all roles under a "--不限--"
 * item of value 0.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Common;
using Model;
using System.Data.SqlClient;
using log4net;
using Common.API;
using Common.Define;
using Model.Models.SessionModel;
using ChooseItem = Common.Define.Configure.ChooseItem;

namespace obdalia.admin.page.admin
{
    public partial class admin_list : BasePage
    {
        private BaseDao<Sys_Role> baseDao = new BaseDao<Sys_Role>();
        public bool isCheck = true;

        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(isCheck);
            if (!IsPostBack)
            {
                Bind();
            }
        }
        /// <summary>
        /// 列表页面绑定
        /// </summary>
        public void Bind()
        {
            // No try block surrounds this load, unlike in admin_edit, so a database error
            // propagates out of Page_Load.
            var roleList = baseDao.GetListBySql("select * from Sys_Role");
            ddlRoleId.DataSource = roleList;
            ddlBind(ddlRoleId, "roleName", "id", ChooseItem.all.ToString());

        }
    }
}
