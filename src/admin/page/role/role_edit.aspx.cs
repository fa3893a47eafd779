/*
 * Admin page that adds or edits a Sys_Role together with its menu permissions. The editId query
 * value picks the mode, with 0 or missing meaning add. On save, the handler checks the button
 * permission for that mode and rejects a name already used by another role. It then writes the
 * role and rewrites its Sys_Permission rows from the JSON in the hidden field hf, all inside one
 * TransactionScope. Finally it logs the change and redirects to the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Common.Define;
using Common.Enum;
using Common;
using Model;
using Newtonsoft.Json;
using System.Transactions;
using Common.API;

namespace obdalia.admin.page.role
{
    public partial class role_edit : BasePage
    {
        BaseDao<Sys_Role> baseDao = new BaseDao<Sys_Role>();
        BaseDao<Sys_Permission> permissionBaseDao = new BaseDao<Sys_Permission>();
        /// <summary>
        /// editId 0 means add mode; Page_Load resets it from the query string on every request,
        /// postbacks included.
        /// </summary>
        int editId = 0;
        /// <summary>
        /// Passed to CheckRole, and also gates both button checks in btnSubmit_Click; with false,
        /// those checks are skipped.
        /// </summary>
        bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(isCheck);
            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);
            // Fields are filled only on first load, so a postback keeps what the user typed.
            if (!IsPostBack)
            {
                Bind();
            }
        }
        /// <summary>
        /// 绑定信息
        /// </summary>
        private void Bind()
        {
            try
            {
                if (editId != 0)
                {
                    Sys_Role role = baseDao.GetById(editId);
                    txtRoleName.Text = role.roleName;
                    txaDescription.Value = role.description;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(GetType(), ex); PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        /// <summary>
        /// 保存按钮事件
        /// </summary>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                bool operatorState = true;
                // The role, the permission deletions and the permission inserts commit together
                // only when ts.Complete runs; leaving the block without it rolls them back.
                using (TransactionScope ts = new TransactionScope())
                {
                    Sys_Role roleValue = new Sys_Role();
                    roleValue.roleName = txtRoleName.Text;
                    // role holds the lookup result for a Sys_Role whose only set field is the
                    // entered roleName; it drives the duplicate-name checks below.
                    Sys_Role role = baseDao.GetEntityByQuery(roleValue);
                    Sys_Role editRole = null;
                    if (editId == 0)
                    {
                        // Add mode needs the AddManager button id in the user's permission, unless
                        // isCheck is false.
                        if (!isCheck || permission.buttonIds.Contains(((int)RoleManageButtonEnum.AddManager).ToString()))
                        {
                            if (role == null)
                            {
                                ////添加权限
                                editRole = new Sys_Role();
                                SetValue(editRole);
                                // &= on bools does not short-circuit, so permissions are still
                                // written after a failed insert; the missing Complete then rolls
                                // everything back.
                                operatorState &= baseDao.Insert(editRole);
                                operatorState &= SaveSetRolePermission(editRole);
                                if (operatorState)
                                {
                                    // Takes the last path segment without its query; e.g.
                                    // .../role/role_edit.aspx?editId=3 gives role_edit.aspx.
                                    string[] urlsplit = Request.Url.ToString().Split('/').Last().Split('?');
                                    SetLog.SetOperLog(operLog, urlsplit.First(), "权限编辑页面", (int)RoleManageButtonEnum.AddManager, editRole);
                                }
                                else { PageHelper.Alert("提示！", "添加失败！"); }
                            }
                            else { operatorState = false; PageHelper.Alert("提示！", "权限名称已存在！"); }
                        }
                        else
                        {
                            operatorState = false;
                            PageHelper.Alert("提示！", StatusCodeEnum.NotPermission_1003.GetEnumText());
                        }
                    }
                    else
                    {
                        if (!isCheck || permission.buttonIds.Contains(((int)RoleManageButtonEnum.EditManager).ToString()))
                        {
                            editRole = baseDao.GetById(editId);
                            // A found role is accepted only when the edited role already bears
                            // that name. For example, saving Admin unchanged passes, while
                            // renaming it to an existing Guest fails.
                            if (role == null || (role != null && editRole.roleName == txtRoleName.Text))
                            {
                                // The copy is taken before SetValue overwrites the entity, so the
                                // log receives both the old and the new values.
                                Sys_Role oldRole = BindHelper.CloneV2<Sys_Role, Sys_Role>.Trans(editRole);//复值对象，操作日志使用
                                SetValue(editRole);
                                operatorState &= baseDao.Update(editRole);
                                operatorState &= SaveSetRolePermission(editRole);
                                if (operatorState)
                                {
                                    string[] urlsplit = Request.Url.ToString().Split('/').Last().Split('?');
                                    SetLog.SetOperLog(operLog, urlsplit.First(), "权限编辑页面", (int)RoleManageButtonEnum.EditManager, editRole, oldRole);
                                }
                                else { PageHelper.Alert("提示！", "修改失败！"); }
                            }
                            else { operatorState = false; PageHelper.Alert("提示！", "权限名称已存在！"); }
                        }
                        else
                        {
                            operatorState = false;
                            PageHelper.Alert("提示！", StatusCodeEnum.NotPermission_1003.GetEnumText());
                        }
                    }
                    if (operatorState)
                    {
                        ts.Complete();
                    }
                }
                // The redirect happens after the scope is disposed, so the commit finishes first.
                // The original query string is kept, e.g. role_list.aspx?editId=3.
                if (operatorState)
                {
                    string url = HttpContext.Current.Request.Url.Query;
                    Response.Redirect("role_list.aspx" + url);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(GetType(), ex); PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }
        /// <summary>
        /// 保存权限信息
        /// </summary>
        /// <param name="role"></param>
        private bool SaveSetRolePermission(Sys_Role role)
        {
            bool operatorState = true;
            // When the id is nonzero, its existing permission rows are deleted first, so the saved
            // set replaces the old one rather than merging with it.
            if (role.id != 0)//编辑操作
            {//删除所有权限，再进行添加操作
                string deleteSql = "delete from Sys_Permission where roleId=" + role.id;
                permissionBaseDao.DeleteRangeSql(deleteSql);
            }
            // hf holds JSON like [{"menuSn":"A","menuList":[{"menuSn":"A1","buttonIds":"1,2"}]}].
            // A yields a parent row without buttonIds or parentSn. A1 yields a child row with
            // buttonIds "1,2" and a parentSn taken from Sys_Menu.
            List<MenuP> menuPList = JsonHelper.Deserialize<List<MenuP>>(hf.Value);
            foreach (var menuP in menuPList)
            {
                Sys_Permission bpp = new Sys_Permission();
                var systemMenu = db.Sys_Menu.Where(m => m.menuSn == menuP.menuSn).FirstOrDefault();
                // Menu numbers absent from Sys_Menu are skipped, and a skipped parent skips all
                // its children too. URL, name and sort come from Sys_Menu, not from the JSON.
                if (systemMenu != null)
                {
                    bpp.roleId = role.id;
                    bpp.menuSn = menuP.menuSn;
                    bpp.menuUrl = systemMenu.menuUrl;
                    bpp.menuName = systemMenu.menuName;
                    bpp.sort = systemMenu.sort;
                    operatorState &= permissionBaseDao.Insert(bpp);
                    foreach (var menu in menuP.menuList)
                    {
                        var systemMenuSub = db.Sys_Menu.Where(m => m.menuSn == menu.menuSn).FirstOrDefault();
                        if (systemMenuSub != null)
                        {

                            Sys_Permission bp = new Sys_Permission();
                            bp.roleId = role.id;
                            bp.menuSn = menu.menuSn;
                            bp.menuUrl = systemMenuSub.menuUrl;
                            bp.menuName = systemMenuSub.menuName;
                            bp.sort = systemMenuSub.sort;
                            bp.parentSn = systemMenuSub.parentSn;
                            bp.buttonIds = menu.buttonIds;
                            operatorState &= permissionBaseDao.Insert(bp);
                        }
                    }
                }
            }
            // An empty list inserts nothing and returns true.
            return operatorState;
        }
        #region 日志记录
        /// <summary>
        /// 给权限对象赋值,再保存数据
        /// </summary>
        /// <param name="role"></param>
        private void SetValue(Sys_Role role)
        {
            // Fills role from the page's controls through BindHelper; in edit mode this runs after
            // the old-value clone is taken.
            BindHelper.EntityGetFromControls(role, Page.Controls);
        }
        #endregion

        /// <summary>
        /// Shape of one top-level entry in the hf JSON; each Menu in menuList is one submenu with
        /// its button ids.
        /// </summary>
        public class MenuP
        {
            public string menuSn { get; set; }
            public List<Menu> menuList { get; set; }
        }
        public class Menu
        {
            public string menuSn { get; set; }
            public string buttonIds { get; set; }
        }
    }
}
