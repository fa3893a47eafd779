/*
 * Code-behind for the admin login page. The submit handler does all the work, and Page_Load does
 * nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using Common;
using Common.Define;
using Model;

namespace obdalia.admin.page
{
    public partial class login : System.Web.UI.Page
    {
        private BaseDao<Sys_Admin> baseDao = new BaseDao<Sys_Admin>();

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 登录：名称与加密后的密码都相符时记录Session并进入欢迎页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // The probe sets only adminName, so the lookup matches by name alone and takes the
                // first row. The name is trimmed but the password is not.
                Sys_Admin admin = baseDao.GetEntityByQuery(new Sys_Admin() { adminName = txtAdminName.Text.Trim() });
                // Passwords are compared as DES ciphertext, so the stored value must come from
                // EncryPassword.Encrypt with the same key. The comparison is case-sensitive.
                if (admin != null && admin.password == EncryPassword.Encrypt(txtPassword.Text))
                {
                    Session["id"] = admin.id;
                    // Passing false lets the request finish instead of raising
                    // ThreadAbortException, which the catch below would otherwise log as a
                    // failure.
                    Response.Redirect("welcome.aspx", false);
                }
                else
                {
                    PageHelper.Alert("提示！", "用户名或密码错误！");
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a database error, is logged in full and shown to the user
                // only as a generic message.
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "登录失败，请重试！");
            }
        }
    }
}
