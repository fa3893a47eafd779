/*
 * Serves the menu management page's AJAX calls, branching on the "act" request value: "getList"
 * writes one page of Sys_Menu rows as a JSON array, "del" removes a menu, and "edit" overwrites a
 * menu's fields from the posted form. The list rows are MenuResult objects. Their read-only
 * properties turn button ids into OperatorType names and look up the parent menu's name while the
 * list is being serialized. CheckRole runs before any branch, and while isCheck is true "del" and
 * "edit" also test the permission's button ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using Model;
using Common;
using Common.API;
using Common.Define;
using Common.Define.Configure;
using System.Reflection;
using Newtonsoft.Json;

namespace obdalia.admin.page.ashx.menu
{
    /// <summary>
    /// menu 的摘要说明
    /// </summary>
    public class menu : BaseHandle
    {


        /// <summary>
        /// Sys_Menu row shaped for the list response: both extra properties are computed on every
        /// read, and their empty setters discard assigned values.
        /// </summary>
        public class MenuResult : Sys_Menu
        {
            public string buttonNames
            {
                get
                {
                    // Builds one OperatorType name per comma-separated id, each followed by a
                    // space, so buttonIds "1,3" gives name(1), a space, name(3) and a trailing
                    // space. Every piece must parse as an integer, or Convert.ToInt32 throws. An
                    // id with no enum member adds only its space, because Enum.GetName returns
                    // null.
                    string buttonNames = "";
                    if (this.buttonIds != null)
                    {
                        string[] arr = this.buttonIds.Split(',');
                        if (arr.Length > 0)
                        {
                            for (int i = 0; i < arr.Length; i++)
                            {
                                buttonNames += Enum.GetName(typeof(OperatorType), Convert.ToInt32(arr[i])) + " ";
                            }
                        }
                        else
                        {
                            buttonNames = "";
                        }
                    }
                    else
                    {
                        buttonNames = "";
                    }
                    return buttonNames;
                }
                set
                {
                }
            }
            public string parentNames
            {
                get
                {
                    // Each read queries Sys_Menu for rows whose menuSn equals parentSn, so
                    // serializing a page runs one query per row that has a parent. Single quotes
                    // are doubled to keep the value inside the SQL literal.
                    string parentNames = "";
                    if (this.parentSn != null)
                    {
                        BaseDao<Sys_Menu> menuDao = new BaseDao<Sys_Menu>();
                        List<Sys_Menu> menuList = menuDao.GetListBySql("select *from Sys_Menu where menuSn='" + this.parentSn.Replace("'", "''") + "'");

                        // If several menus share the serial number, the last one returned supplies
                        // the name; with none, the result stays empty.
                        foreach (Sys_Menu menu in menuList)
                        {
                            parentNames = menu.menuName;
                        }
                    }
                    else
                    {
                        parentNames = "";
                    }
                    return parentNames;
                }
                set
                {
                }
            }
        }
        /// <summary>
        /// When false, "del" and "edit" skip their button permission test; the value is also passed
        /// to CheckRole.
        /// </summary>
        bool isCheck = true;
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Sys_Menu> menuDao = new BaseDao<Sys_Menu>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            CheckRole(isCheck);
            if (act == "getList")
            {
                try
                {
                    // A missing value converts to 0. pageSize 0 gives TOP 0 and an empty array.
                    // pageNumber 0 gives rownumber > -pageSize, which returns the same rows as
                    // page 1.
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]); //第几页
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);     //每页的数量
                    string sortName = context.Request.Params["sortName"];                   //排序字段
                    string sortOrder = context.Request.Params["sortOrder"];                 //排序方式 asc/desc
                    string menuName = (context.Request.Params["menuName"] ?? "").Trim();
                    // The sort column is spliced into the SQL text, so only names of Sys_Menu
                    // properties are kept; anything else falls back to s.sort.
                    if (!string.IsNullOrEmpty(sortName) && typeof(Sys_Menu).GetProperty(sortName) == null)
                    {
                        sortName = null;
                    }
                    // Only "asc" or "desc", in any case, passes; otherwise the direction is left
                    // empty and SQL Server sorts ascending.
                    if (sortOrder == null || (!sortOrder.Equals("asc", StringComparison.OrdinalIgnoreCase) && !sortOrder.Equals("desc", StringComparison.OrdinalIgnoreCase)))
                    {
                        sortOrder = "";
                    }
                    List<object> sqlParams = new List<object>();
                    string strSql = "";
                    strSql += "SELECT TOP " + pageSize + " * FROM  ";
                    strSql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "s.sort" : sortName) + " " + sortOrder + " ) AS rownumber,s.*";
                    strSql += " from [Sys_Menu] s where 1=1 ";

                    if (!string.IsNullOrEmpty(menuName))
                    {
                        // The placeholder index equals the number of values already added, so @p0
                        // pairs with the first entry of sqlParams. The surrounding % signs match
                        // the name anywhere in menuName.
                        strSql += " and s.menuName like @p" + sqlParams.Count;
                        sqlParams.Add("%" + menuName + "%");
                    }
                    // Skips earlier pages: with pageSize 10 and pageNumber 3, TOP 10 of the rows
                    // numbered 21 and up, in row number order, gives rows 21–30.
                    strSql = strSql + ")A where rownumber > " + pageSize * (pageNumber - 1) + " order by rownumber";

                    // The reply is a bare array with no total count.
                    var list = db.Database.SqlQuery<MenuResult>(strSql, sqlParams.ToArray()).ToList();
                    string json = JsonConvert.SerializeObject(list);
                    context.Response.Write(json);
                    //操作日志执行
                    SetLog.SetOperLog(operLog, "Sys_Menu", (context.Request.UrlReferrer ?? context.Request.Url).ToString().Split('/').Last().Split('?').First(), "菜单列表页面", (int)OperatorType.查看);

                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    LogHelper.ErrorLog(this.GetType(), ex);
                }
            }

            if (act == "del")
            {

                ResultData resultMsg = new ResultData();
                int statusCode = (int)StatusCodeEnum.OK_200;
                string Info = StatusCodeEnum.操作成功.GetEnumText();
                try
                {
                    // Proceeds when checks are off, or when the permission's buttonIds text
                    // contains the number of the delete operation.
                    if (!isCheck || permission.buttonIds.Contains(((int)OperatorType.删除).ToString()))
                    {

                        int id = Convert.ToInt32(context.Request.Form["id"]);
                        Sys_Menu systemMenu = menuDao.GetById(id);

                        //如果为父菜单则判断是否含有子菜单（根据父菜单编号判断是否有值）
                        if (String.IsNullOrEmpty(systemMenu.parentSn) == true)
                        {
                            // One menu whose parentSn equals this menu's menuSn is enough to
                            // refuse the delete with status 1001; nothing is removed.
                            Sys_Menu childMenu = (from b in db.Sys_Menu where b.parentSn == systemMenu.menuSn select b).FirstOrDefault();
                            if (childMenu == null)
                            {
                                menuDao.Delete(systemMenu);
                                // The logged page name is the last path segment of the referrer,
                                // or of this request's URL when no referrer is sent, with the
                                // query string cut off: ".../menu.aspx?a=1" gives "menu.aspx".
                                SetLog.SetOperLog(operLog, (context.Request.UrlReferrer ?? context.Request.Url).ToString().Split('/').Last().Split('?').First(), "菜单列表页面", (int)OperatorType.删除, systemMenu);//添加一条操作日记
                            }
                            else
                            {
                                statusCode = 1001;
                                Info = "请先删除该菜单下的子菜单";
                            }
                        }
                        else       //为子菜单则直接删除
                        {
                            menuDao.Delete(systemMenu);
                            SetLog.SetOperLog(operLog, (context.Request.UrlReferrer ?? context.Request.Url).ToString().Split('/').Last().Split('?').First(), "菜单列表页面", (int)OperatorType.删除, systemMenu);//添加一条操作日记
                        }

                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.无访问权限;
                        Info = StatusCodeEnum.无访问权限.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as from a non-numeric id, becomes status 500 with the
                    // failure text.
                    statusCode = (int)StatusCodeEnum.ServerError_500;
                    Info = StatusCodeEnum.操作失败.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);
                }
                finally
                {
                    // Runs on every path, so the reply written below always carries whichever
                    // status and text were set last.
                    resultMsg.statusCode = statusCode;
                    resultMsg.info = Info;
                }
                context.Response.Write(JsonConvert.SerializeObject(resultMsg));
            }

            if (act == "edit")
            {
                ResultData resultMsg = new ResultData();
                int statusCode = (int)StatusCodeEnum.OK_200;
                string Info = StatusCodeEnum.操作成功.GetEnumText();
                try
                {
                    if (!isCheck || permission.buttonIds.Contains(((int)OperatorType.编辑).ToString()))
                    {
                        int id = Convert.ToInt32(context.Request.Form["id"]);
                        Sys_Menu systemMenu = menuDao.GetById(id);      //获得要修改的菜单对象
                        Sys_Menu oldMenu = BindHelper.CloneV2<Sys_Menu, Sys_Menu>.Trans(systemMenu);      //深度克隆得到字段修改前菜单的旧值

                        // Each public Sys_Menu property is matched to the form field of the same
                        // name. Absent or empty fields leave the stored value unchanged, so an
                        // edit can change a value but never clear one.
                        Type menuType = typeof(Sys_Menu);
                        PropertyInfo[] menuProperties = menuType.GetProperties();
                        foreach (PropertyInfo p in menuProperties)
                        {
                            string name = p.Name;
                            object val = context.Request.Form[name];

                            if (val != null && val.ToString() != "")
                            {
                                // int and decimal properties are converted from the form text, and
                                // non-numeric text throws. Other properties receive the raw
                                // string, so SetValue throws for a property that cannot hold a
                                // string.
                                if (p.PropertyType == typeof(int) || p.PropertyType == typeof(int?))
                                {
                                    p.SetValue(systemMenu, Convert.ToInt32(val));
                                }
                                else if (p.PropertyType == typeof(decimal) || p.PropertyType == typeof(decimal?))
                                {
                                    p.SetValue(systemMenu, Convert.ToDecimal(val));
                                }
                                else
                                {
                                    p.SetValue(systemMenu, val);
                                }
                            }
                        }
                        // Any conversion failure above stops before Update is called. The log
                        // entry gets both the updated object and the clone taken before the
                        // changes.
                        menuDao.Update(systemMenu);
                        //添加一条操作日记
                        SetLog.SetOperLog(operLog, (context.Request.UrlReferrer ?? context.Request.Url).ToString().Split('/').Last().Split('?').First(), "菜单列表页面", (int)OperatorType.编辑, systemMenu, oldMenu);
                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.无访问权限;
                        Info = StatusCodeEnum.无访问权限.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    statusCode = (int)StatusCodeEnum.ServerError_500;
                    Info = StatusCodeEnum.操作失败.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);
                }
                finally
                {
                    resultMsg.statusCode = statusCode;
                    resultMsg.info = Info;
                }
                context.Response.Write(JsonConvert.SerializeObject(resultMsg));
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
