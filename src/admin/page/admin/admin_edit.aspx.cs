/*
 * Code-behind for adding or editing one Sys_Admin, where an editId of 0 means add. Page_Load runs
 * the base CheckRole first, fills the role drop-down, and in edit mode pre-fills the form from the
 * stored row. On submit it re-tests the add or edit permission and rejects a name held by another
 * admin. It then copies the form into the entity with the password encrypted, saves it, logs the
 * change, and returns to the list with the same query string.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Common;
using Model;
using System.Data.SqlClient;
using Common.API;
using Common.Define;
using OperatorType = Common.Define.Configure.OperatorType;
using ChooseItem = Common.Define.Configure.ChooseItem;

namespace obdalia.admin.page.admin
{
    public partial class admin_edit : BasePage
    {
        /// <summary>
        /// Admin access is used for loading, the duplicate-name lookup and saving; role access
        /// below only feeds the drop-down.
        /// </summary>
        private BaseDao<Sys_Admin> baseDao = new BaseDao<Sys_Admin>();
        private BaseDao<Sys_Role> roleBaseDao = new BaseDao<Sys_Role>();

        private int editId = 0;
        /// <summary>
        /// Passed to CheckRole; setting it false grants every operation and also bypasses the
        /// per-operation tests in btnSubmit_Click.
        /// </summary>
        private bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            ///权限判断 
            CheckRole(isCheck);
            // Read on every request including postbacks, because btnSubmit_Click depends on it; a
            // non-numeric value throws FormatException here, outside any try block.
            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);
           
            // Binding only on the first request keeps the user's typed values on postback instead
            // of reloading the stored ones over them.
            if (!IsPostBack)
            {
                Bind();
            }
        }
       
        /// <summary>
        /// 页面初始化数据绑定
        /// </summary>
        private void Bind()
        {
            try
            {
                var roleList = roleBaseDao.GetListBySql("select * from Sys_Role");
                ddlRoleId.DataSource = roleList;
                // Roles are listed under a "--请选择--" item whose value is "0".
                ddlBind(ddlRoleId, "roleName", "id", ChooseItem.select.ToString());

                //编辑时绑定的值
                if (editId!= 0)
                {
                    Sys_Admin admin = baseDao.GetById(editId);
                    // Copies the loaded admin into the page's controls through BindHelper;
                    // SetValue performs the reverse copy on save.
                    BindHelper.EntityBindingToControls(admin, Page.Controls);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                Sys_Admin adminQuery = new Sys_Admin() { adminName = txtAdminName.Text.Trim() };
                // Looked up once before the branch so both the add and the edit rule can use it.
                Sys_Admin sameNameAdmin = baseDao.GetEntityByQuery(adminQuery);
                Sys_Admin newAdmin = null;
               
                //添加时
                if (editId == 0)
                {
                    //权限判断 新增
                    if (!isCheck || permission.buttonIds.Contains(((int)OperatorType.add).ToString()))
                    {
                        if (sameNameAdmin == null)
                        {
                            newAdmin = new Sys_Admin();
                            SetValue(newAdmin);
                            bool result = baseDao.Insert(newAdmin);
                            if (result)
                            {
                                SetLog.SetOperLog<Sys_Admin>(this.operLog, Request.Url.ToString().Split('/').Last().Split('?').First(),
                                    "管理员编辑页面", (int)OperatorType.add, newAdmin, null, null);//操作记录     
                                string url = HttpContext.Current.Request.Url.Query;
                                // Passing false keeps the response alive instead of throwing
                                // ThreadAbortException, which the catch below would log as a save
                                // failure. Query keeps its leading '?', e.g. "?editId=5" gives
                                // admin_list.aspx?editId=5.
                                Response.Redirect("admin_list.aspx" + url, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "添加失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "名称已存在！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.PermissionError.GetEnumText());
                    }
                }

                else
                {
                    //权限判断 编辑
                    if (!isCheck || permission.buttonIds.Contains(((int)OperatorType.edit).ToString()))
                    {
                        Sys_Admin editAdmin = baseDao.GetById(editId);
                        ///判断登录名是否已存在
                        if (sameNameAdmin == null || (sameNameAdmin != null && editAdmin.adminName == txtAdminName.Text.Trim()))
                        {
                            // The copy is taken before SetValue changes editAdmin, so the log
                            // receives both the old and the new values.
                            Sys_Admin oldAdmin = Common.Define.BindHelper.CloneV2<Sys_Admin, Sys_Admin>.Trans(editAdmin);
                            SetValue(editAdmin);
                            bool result = baseDao.Update(editAdmin);
                            if (result)
                            {
                                SetLog.SetOperLog<Sys_Admin>(this.operLog, Request.Url.ToString().Split('/').Last().Split('?').First(),
                                    "管理员编辑页面", (int)OperatorType.edit, editAdmin, oldAdmin, null);//后台操作记录 
                                string url = HttpContext.Current.Request.Url.Query;
                                Response.Redirect("admin_list.aspx" + url, false);

                            }
                            else
                            {
                                PageHelper.Alert("提示！", "修改失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "名称已存在！");
                        }

                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.PermissionError.GetEnumText());
                    }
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
            // The stored password is captured before EntityGetFromControls overwrites the entity;
            // on add it comes from a new, empty object.
            string password = admin.password;
            // After the control copy the password is set again. Editing with an empty box restores
            // the captured value; otherwise the trimmed text is encrypted. On add even an empty
            // box is encrypted.
            BindHelper.EntityGetFromControls(admin, Page.Controls);
            //加密密码，编辑时密码留空则不修改
            admin.password = editId != 0 && txtPassword.Text.Trim() == "" ? password : EncryPassword.Encrypt(txtPassword.Text.Trim());
        }
    }
}
