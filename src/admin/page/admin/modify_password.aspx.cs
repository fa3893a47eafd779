/*
 * Lets the logged-in administrator change their own password. On submit it loads the row for
 * Session["id"], requires the two new entries to match, and requires the encrypted old entry to
 * equal the stored value. It then saves the new encrypted password and sends the top window to the
 * login page. Page_Load is empty, so only the session check in BasePage's Init guards this page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Common;
using Common.Define;
using Model;

namespace obdalia.admin.page.admin
{
    public partial class modify_password : BasePage
    {
        private BaseDao<Sys_Admin> baseDao = new BaseDao<Sys_Admin>();
        protected void Page_Load(object sender, EventArgs e)
        {

        }
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                Sys_Admin admin = baseDao.GetById(Convert.ToInt32(Session["id"]));
                //判断两次输入的新密码是否一致
                if (txtNewPassword.Text != txtNewPasswordConfirm.Text)
                {
                    PageHelper.Alert("提示！", "两次输入的新密码不一致！");
                }
                ///判断旧密码是否正确
                else if (admin.password == EncryPassword.Encrypt(txtPassword.Text))
                {
                    // The new password is encrypted without trimming, unlike in admin_edit, so
                    // leading or trailing spaces become part of it.
                    SetValue(admin);
                    bool result = baseDao.Update(admin);
                    if (result)
                    {
                        // Targeting top replaces the outermost window, so the login page is not
                        // left inside an enclosing frame.
                        PageHelper.StartScript("top.location.href='/admin/page/login.aspx'");
                    }
                    else
                    {
                        PageHelper.Alert("提示！", "修改失败！");
                    }
                }
                else
                {
                    PageHelper.Alert("提示！", "旧密码错误！！");
                }
              
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }
        /// <summary>
        /// 赋值
        /// </summary>
        /// <param name="admin"></param>
        private void SetValue(Sys_Admin admin)
        {            
            //加密密码
            admin.password = EncryPassword.Encrypt(txtNewPasswordConfirm.Text);
        }
    }
}
