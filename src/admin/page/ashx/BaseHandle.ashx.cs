/*
 * Base class for session-aware AJAX handlers. ProcessRequest loads the administrator for
 * Session["id"] into sessionModel, seeds operLog, and then hands control to the overridable
 * AjaxProcess. Derived handlers call CheckRole, which maps the handler's file name to its
 * list-page menu. When the role lacks the view operation, CheckRole writes a JSON no-access result
 * and ends the response. A missing session is only logged, so AjaxProcess still runs with
 * sessionModel and operLog null.
 */
using Common.API;
using Common.Define;
using log4net;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using obdalia.admin;
using OperatorType = Common.Define.Configure.OperatorType;

namespace obdalia.admin.page.ashx
{
    /// <summary>
    /// BaseHandle 的摘要说明
    /// </summary>
    public class BaseHandle : IHttpHandler, IRequiresSessionState
    {

                /// <summary>
                /// Created per handler instance; because IsReusable returns false, ASP.NET does not
                /// reuse an instance across requests.
                /// </summary>
                protected Model.tcEntities db = new Model.tcEntities();
        protected Model.Models.SessionModel.SessionModel sessionModel = null;
        public Model.Sys_Permission permission = null;
        protected Model.Sys_OperLog operLog = null;

    public void ProcessRequest(HttpContext context)
    {
        context.Response.ContentType = "text/plain";
        if (context.Session["id"] != null)
        {
            int idOut = Convert.ToInt32(context.Session["id"]);
            string sql_checkadmin = @" select a.id ,a.adminName,a.roleId from Sys_Admin a";
            sql_checkadmin += @" inner join Sys_Role r on a.roleId=r.id";
            sql_checkadmin += @" where a.id = @id";
            sessionModel = db.Database.SqlQuery<Model.Models.SessionModel.SessionModel>(sql_checkadmin, new SqlParameter("@id", idOut)).FirstOrDefault();
            this.operLog = new Model.Sys_OperLog();
            // An id whose admin row is gone gives operatorId 0 and a null sessionModel, which
            // CheckRole then treats as having no permission.
            this.operLog.operatorId = sessionModel == null ? 0 : sessionModel.id;
        }
        else
        {
            LogHelper.LogInfo(GetType(), "BaseHandle Session 为空！");
        }
        AjaxProcess(context);
       
    }
    public void CheckRole(bool flag = true)
    {
        if (flag)
        {
            string pageName = HttpContext.Current.Request.Url.ToString().Split('/').Last().Split('?').First();
            // Splits on '.' rather than '_', so admin.ashx becomes admin/admin_list.aspx and the
            // handler shares the list page's menu entry.
            string menuUrl = pageName.Split('.').First() + "/" + pageName.Split('.').First() + "_list.aspx";
            var menu = db.Sys_Menu.FirstOrDefault(m => m.menuUrl == menuUrl);
            string menuSn = menu == null ? "" : menu.menuSn;
           

            permission = sessionModel == null ? null : db.Sys_Permission.FirstOrDefault(p => p.roleId == sessionModel.roleId && p.menuSn == menuSn);
            //无浏览权限时拒绝请求
            if (permission == null || !permission.buttonIds.Contains(((int)OperatorType.view).ToString()))
            {
                // Only view is required here. Response.End then stops the request, so derived code
                // after the CheckRole call does not run.
                HttpContext.Current.Response.Write(JsonConvert.SerializeObject(new Model.ResultData() { statusCode = (int)StatusCodeEnum.无访问权限, info = StatusCodeEnum.无访问权限.GetEnumText() }));
                HttpContext.Current.Response.End();
            }
        }
        else
        {
            permission = new Model.Sys_Permission();
            string buttonIds = "";
            foreach (int id in Enum.GetValues(typeof(OperatorType)))
            {
                buttonIds += id + ",";
            }
            buttonIds = buttonIds == "" ? "" : buttonIds.Substring(0, buttonIds.Length - 1);
            permission.buttonIds = buttonIds;
        }
    }
    /// <summary>
    /// Empty by default; derived handlers put their request handling here, and it runs whether or
    /// not a session was found.
    /// </summary>
    public virtual void AjaxProcess(HttpContext context)
    {
       
    }

    public bool IsReusable
    {
        get
        {
            return false;
        }
    }
}
}
