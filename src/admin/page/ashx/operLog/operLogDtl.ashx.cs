/*
 * Returns the operation log's detail rows, optionally limited to one operLogId, paged by
 * descending id and wrapped as {"total": n, "rows": [...]}. The page query and the count query
 * share the filter text strSql, so total matches the filtered rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Model;
using Common;
using Common.Define;
using Newtonsoft.Json;


namespace obdalia.admin.page.ashx.operLog
{
    /// <summary>
    /// operLogDtl 的摘要说明
    /// </summary>
    public class operLogDtl : BaseHandle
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
                    // A missing, empty or zero operLogId adds no filter, so every detail row is
                    // paged.
                    int operLogId = string.IsNullOrEmpty(context.Request.Params["operLogId"]) ? 0 : Convert.ToInt32(context.Request.Params["operLogId"]);                   //获取操作日志id


                    string order = " order by id desc";

                    string strSql = "";

                    if (operLogId != 0)
                    {
                        // Starts with " and" because it is appended after "where 1=1".
                        strSql = strSql + " and operLogId ='" + operLogId + "'";
                    }

          
                    // With pageSize 20 and pageNumber 2, the inner query numbers rows by
                    // descending id and the outer query takes TOP 20 of those numbered above 20.
                    string sql1 = "SELECT TOP " + pageSize + " * FROM (SELECT ROW_NUMBER() OVER ("+ order + ") AS rownumber,* FROM [Sys_OperLogDtl] where 1=1" + strSql + ") A where rownumber > " + pageSize * (pageNumber - 1);

                    List<Sys_OperLogDtl> list = db.Sys_OperLogDtl.SqlQuery(sql1).ToList();

                    string sql2 = "SELECT COUNT(*) FROM [Sys_OperLogDtl] where 1=1 " + strSql;
                    var total = db.Database.SqlQuery<int>(sql2).FirstOrDefault();
                    string json = JsonConvert.SerializeObject(list); //list序列化成字符串
                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + json + "}");  //把json字符串发送到前端页面

                    //操作日志执行
                    SetLog.SetOperLog<Sys_OperLogDtl>(operLog, (context.Request.UrlReferrer ?? context.Request.Url).ToString().Split('/').Last().Split('?').First(), "操作日志详情页面", (int)Common.Define.Configure.OperatorType.查看);

                }
                catch (Exception ex)
                {
                    // Failures return status 500 with no body and write the exception to the error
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
    }
}
