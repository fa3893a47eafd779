/*
 * Base class for admin pages. During page Init it resolves the logged-in administrator into
 * sessionModel, redirects to the login page when none is found, and seeds operLog with that
 * administrator's id. Derived pages then call CheckRole from Page_Load. CheckRole maps the
 * requested file name to a menu entry, loads the role's Sys_Permission, and redirects when the
 * needed operation number is missing. The db context is created per page instance and disposed
 * with the page, and two static helpers fill drop-down lists.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using Model.Models.SessionModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using OperatorType = Common.Define.Configure.OperatorType;
using ChooseItem = Common.Define.Configure.ChooseItem;

namespace obdalia.admin
{
    public class BasePage : System.Web.UI.Page
    {
        /// <summary>
        /// Entity context created in the constructor and shared by the session lookup, CheckRole
        /// and derived pages; it lives for one page instance and is released in Dispose.
        /// </summary>
        protected Model.tcEntities db = null;
        /// <summary>
        /// Administrator row (id, adminName, roleId) for the current request, set in PageBase_Init;
        /// CheckRole reads its roleId, so CheckRole can only run after Init.
        /// </summary>
        protected SessionModel sessionModel = null;
        /// <summary>
        /// Set by CheckRole; buttonIds is a string of operation numbers that derived pages test
        /// with Contains before adding or editing.
        /// </summary>
        public Sys_Permission permission = null;
        /// <summary>
        /// Log entry template whose operatorId is filled at Init; derived pages pass it to the
        /// operation log after a successful save.
        /// </summary>
        protected Sys_OperLog operLog = null;

        public BasePage()
        {
            db = new tcEntities();          
        }

        /// <summary>
        /// 释放数据库上下文
        /// </summary>
        public override void Dispose()
        {
            // Releases the context created in the constructor; derived pages must not touch db
            // after this.
            db.Dispose();
            base.Dispose();
        }

        protected override void OnInit(EventArgs e)
        {
            // The handler is attached before base.OnInit raises the Init event, so PageBase_Init
            // runs in this same Init phase, before Page_Load and therefore before any CheckRole
            // call.
            this.Init += new EventHandler(PageBase_Init);
            base.OnInit(e);
        }                                                                                    
       /// <summary>
       /// 拉取session
       /// </summary>
       /// <param name="sender"></param>
       /// <param name="e"></param>
        protected void PageBase_Init(object sender, EventArgs e)
        {
            //判断session是否存在
            sessionModel = new SessionModel();
            // No id in the session: the branch below writes an id cookie built from a new
            // SessionModel, looks the administrator up by that value, and caches a match in
            // Session["sessionModel"]; no match goes to login.
            if (Session["id"] == null)
            {
                HttpCookie cookie1 = HttpContext.Current.Request.Cookies["id"];
                cookie1 = new HttpCookie("id");
                cookie1["id"] = sessionModel.id.ToString();
                Response.Cookies.Add(cookie1);
                if (cookie1 != null)
                {
                    int idCheck =  Convert.ToInt32(cookie1["id"]); 
                   // The inner join with Sys_Role means an administrator whose roleId has no role
                   // row returns nothing and is sent to login; the id goes in as a parameter, not
                   // as concatenated text.
                   string sql_checkadmin = @" select a.id ,a.adminName,a.roleId from Sys_Admin a";
                    sql_checkadmin += @" inner join Sys_Role r on a.roleId=r.id";
                    sql_checkadmin += @" where a.id = @id";
                     sessionModel = db.Database.SqlQuery<SessionModel>(sql_checkadmin, new SqlParameter("@id", idCheck)).FirstOrDefault();  
                    if (sessionModel != null)
                    {
                        Session["sessionModel"] = sessionModel;
                    }else
                    {
                        Response.Redirect("/admin/page/login.aspx");
                    }
                }
                else
                {
                    Response.Redirect("/admin/page/login.aspx");
                }
            }
            else
            {
                // The id held in the session is checked against the database on every request, so
                // an administrator deleted from Sys_Admin is redirected even while the session is
                // still alive.
                int idOut = Convert.ToInt32(Session["id"]);
                string sql_checkadmin = @" select a.id ,a.adminName,a.roleId from Sys_Admin a";
                sql_checkadmin += @" inner join Sys_Role r on a.roleId=r.id";
                sql_checkadmin += @" where a.id = @id";
                sessionModel = db.Database.SqlQuery<SessionModel>(sql_checkadmin, new SqlParameter("@id", idOut)).FirstOrDefault();
                if (sessionModel == null)
                {
                    // Response.Redirect with one argument ends the response by throwing
                    // ThreadAbortException, so the operLog lines below run only when an
                    // administrator was found.
                    Response.Redirect("/admin/page/login.aspx");
                }
            }
             operLog = new Sys_OperLog();
            operLog.operatorId = sessionModel.id;
        }        //后台文件集成类方法
        /// <summary>
        /// 拉取权限
        /// </summary>
        /// <param name="flag"></param>
        public void CheckRole(bool flag = true)
        {
            // With flag false the database is skipped and every OperatorType value is granted;
            // with flag true the permission is derived from the page name.
            if (flag)
            {
                string pageName = HttpContext.Current.Request.Url.ToString().Split('/').Last().Split('?').First();
                // Edit and list pages share the menu entry keyed by the list page: admin_edit.aspx
                // and admin_list.aspx both give admin/admin_list.aspx. A name without '_' uses the
                // whole name as prefix, e.g. login.aspx/login.aspx_list.aspx.
                string menuUrl = pageName.Split('_').First() + "/" + pageName.Split('_').First() + "_list.aspx";
                var menu = db.Sys_Menu.FirstOrDefault(m => m.menuUrl == menuUrl);                
                // With no matching menu, menuSn is empty and the permission lookup compares
                // against an empty string.
                string menuSn = menu == null ? "" : menu.menuSn;
            
                // FirstOrDefault takes the first row for this role and menu; null sends the user
                // to login below.
                permission = db.Sys_Permission.FirstOrDefault(p => p.roleId == sessionModel.roleId && p.menuSn == menuSn);
                // Once a row exists, only names ending in edit.aspx or list.aspx are tested for
                // specific operations; any other page passes with just the row.
                if (permission != null)
                {
                    ///后台编辑界面权限过滤
                    if (pageName.Split('_').Last() == "edit.aspx")
                    {
                        ///admin_edit.aspx 添加权限 编辑权限
                        if (!permission.buttonIds.Contains(((int)OperatorType.add).ToString()) && !permission.buttonIds.Contains(((int)OperatorType.edit).ToString()))
                        {
                            // Relative to the page folder: from /admin/page/admin/ this resolves
                            // to /admin/page/login.aspx.
                            Response.Redirect("../login.aspx");
                        }
                    }
                    ///后台列表界面权限过滤
                    if (pageName.Split('_').Last() == "list.aspx")
                    {
                        ///admin_list.aspx 浏览权限
                        if (!permission.buttonIds.Contains(((int)OperatorType.view).ToString()))
                        {
                            Response.Redirect("../login.aspx");
                        }
                    }
                }
                else
                {
                    Response.Redirect("../login.aspx");
                }
            }
            else
            {
                // Unchecked mode builds a fresh permission listing every OperatorType number, so
                // later Contains tests in derived pages succeed.
                permission = new Sys_Permission();
                string buttonIds = "";
                // Casting each value to int requires OperatorType to be int-based; otherwise the
                // loop throws InvalidCastException.
                foreach (int id in Enum.GetValues(typeof(OperatorType)))
                {
                    buttonIds += id + ",";
                }
                // For enum values 1, 2 and 3 the loop yields "1,2,3," and Substring trims the last
                // comma to "1,2,3"; an empty enum leaves "".
                buttonIds = buttonIds == "" ? "" : buttonIds.Substring(0, buttonIds.Length - 1);
                permission.buttonIds = buttonIds;
            }
        }
        /// <summary>
        /// 控件数据绑定，第二个参数是默认显示
        /// </summary>
        /// <param name="ddl">需要赋值的控件</param>
        /// <param name="dataTextField"></param>
        /// <param name="dataValueField"></param>
        /// <param name="chooseItem"></param>
        public static void ddlBind(DropDownList ddl, string dataTextField, string dataValueField, string chooseItem)
        {
            // The caller must set ddl.DataSource before this call. The default item is inserted
            // after DataBind so that the bind does not replace it.
            ddl.DataTextField = dataTextField;
            ddl.DataValueField = dataValueField;
            //绑定
            ddl.DataBind();
            //添加默认值
            if (chooseItem != "")
            {
                // The ChooseItem names select and all map to fixed captions, and any other
                // non-empty text is used as given. E.g. ChooseItem.select.ToString() becomes
                // "--请选择--" and "abc" becomes "--abc--".
                if (chooseItem.Equals(ChooseItem.select.ToString()))
                {
                    chooseItem = "请选择";
                }
                if (chooseItem.Equals(ChooseItem.all.ToString()))
                {
                    chooseItem = "不限";
                }
                chooseItem = "--" + chooseItem + "--";
                // Inserted at index 0 with value "0", so SelectedValue reads "0" while the default
                // stays selected.
                ddl.Items.Insert(0, new ListItem(chooseItem.ToString(), "0"));
            }
            
        }
        /// <summary>
        /// Builds one ListItem per enum value, with the member name as text and the number as
        /// value; e.g. a member open = 2 gives ListItem("open", "2"). It needs an int-based enum,
        /// like the loop in CheckRole.
        /// </summary>
        public static IList ListTypeForEnum<T>()
        {
            //先创建一个List<ListItem>类型的List集合    
            ArrayList listItems = new ArrayList();
            foreach (int enumId in Enum.GetValues(typeof(T)))
            {
                //创建ListItem实例对象 
                ListItem listItem = new ListItem(Enum.GetName(typeof(T), enumId), enumId.ToString());
                //添加一个子类 
                listItems.Add(listItem);
            }
            //绑定下拉列表框             
            return listItems;
        }
    }
}
