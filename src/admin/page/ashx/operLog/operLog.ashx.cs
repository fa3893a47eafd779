/*
 * Returns one page of operation log entries, each joined to its operator's admin name, as
 * {"total": n, "rows": [...]}. The optional filters are appended to a single WHERE fragment,
 * strSql. The page query and the count query both reuse it with the same sqlParams values, so
 * total counts exactly the filtered rows. Sessions whose id is not 1 never see entries by operator
 * 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using Model;
using Common;
using Common.Define;
using Common.Define.Configure;
using Newtonsoft.Json;

namespace obdalia.admin.page.ashx.operLog
{
    /// <summary>
    /// operLog 的摘要说明
    /// </summary>
    public class operLog : BaseHandle
    {
        public override void AjaxProcess(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            CheckRole(true);
            if (act == "getList")
            {
                try
                {
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]); //第几页
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);     //每页的数量
                    // An absent or empty type or operatorId becomes 0, which applies no filter on
                    // that column.
                    int type = string.IsNullOrEmpty(context.Request.Params["type"]) ? 0 : Convert.ToInt32(context.Request.Params["type"]);//获取操作日志类型
                    int operatorId = string.IsNullOrEmpty(context.Request.Params["operatorId"]) ? 0 : Convert.ToInt32(context.Request.Params["operatorId"]);//获取操作人
                    string pageName = context.Request.Params["pageName"];                   //获取请求页面
                    string start = context.Request.Params["start"];                   //获取开始时间
                    string end = context.Request.Params["end"];                 //获取结束时间


                    int uid = sessionModel.id;
                    string strSql = "1=1";
                    List<object> sqlParams = new List<object>();

                    if (operatorId != 0)
                    {
                        // operatorId and type are already parsed integers and go into the text
                        // directly. The other filters use parameters named @p plus the number of
                        // values added before them.
                        strSql = strSql + " and s.operatorId ='" + operatorId + "'";
                    }
                    if (uid != 1)
                    {
                        strSql = strSql + " and s.operatorId not like '1' ";
                    }
                    // A missing or empty pageName adds no filter.
                    if (!string.IsNullOrEmpty(pageName))
                    {
                        strSql = strSql + " and s.pageName like @p" + sqlParams.Count;
                        sqlParams.Add("%" + pageName + "%");
                    }
                    if (type != 0)
                    {
                        strSql = strSql + " and s.type ='" + type + "'";
                    }

                    //开始查询时间
                    if (!string.IsNullOrEmpty(start))
                    {
                        strSql = strSql + " and s.operatorDateTime >= @p" + sqlParams.Count;
                        sqlParams.Add(start);
                    }

                    //结束时间查询
                    if (!string.IsNullOrEmpty(end))
                    {
                        strSql = strSql + " and s.operatorDateTime <= @p" + sqlParams.Count;
                        // A date-only end value is extended to the last second of that day, so the
                        // whole end date is included; start is compared as sent.
                        sqlParams.Add(end + " 23:59:59");
                    }

                    string sql1 = "";
                    sql1 += "SELECT TOP " + pageSize + " * FROM ";
                    // Rows are numbered by descending Id, so page 1 holds the highest ids.
                    sql1 += "(SELECT ROW_NUMBER() OVER ( ORDER BY s.Id desc ) AS rownumber, s.id,s.operatorId,a.adminName,s.page,s.tableName,s.pageName,s.operatorDateTime,s.type ";
                    // The inner join leaves out entries whose operatorId has no Sys_Admin row,
                    // from both rows and total.
                    sql1 += " FROM Sys_OperLog s inner join Sys_Admin a  on s.operatorId  = a.id ";
                    sql1 = sql1 + " where " + strSql;
                    sql1 = sql1 + ")A where rownumber > " + pageSize * (pageNumber - 1) + " order by rownumber";
                    var list = db.Database.SqlQuery<OperLogResult>(sql1, sqlParams.ToArray()).ToList();


                    string sql2 = "SELECT COUNT(*) FROM  Sys_OperLog s inner join Sys_Admin a  on s.operatorId  = a.id where  " + strSql;
                    // FirstOrDefault yields 0 if the count query returns no row.
                    var total = db.Database.SqlQuery<int>(sql2, sqlParams.ToArray()).FirstOrDefault();

                    string json = JsonConvert.SerializeObject(list);

                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + json + "}");  //把json字符串发送到前端页面



                    //操作日志执行
                    SetLog.SetOperLog<Sys_OperLog>(operLog, (context.Request.UrlReferrer ?? context.Request.Url).ToString().Split('/').Last().Split('?').First(), "操作日志列表页面", (int)OperatorType.查询);
                }
                catch (Exception ex)
                {
                    // Any failure returns status 500 with no body; the exception goes to the error
                    // log.
                    context.Response.StatusCode = 500;
                    LogHelper.ErrorLog(this.GetType(), ex);
                }
            }

        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Adds the joined adminName column and a read-only operatorTypeName whose setter discards
        /// values.
        /// </summary>
        public class OperLogResult : Sys_OperLog
        {
            public string adminName { get; set; }

            public string operatorTypeName
            {
                get
                {
                    string operatorTypeName = string.Empty;
                    if (this.type != null)
                    {
                        // A type value with no OperatorType member also gives null.
                        operatorTypeName = Enum.GetName(typeof(OperatorType), this.type);
                    }
                    else
                    {
                        operatorTypeName = null;
                    }

                    return operatorTypeName;
                }
                set
                {

                }

            }
        }
    }
}
