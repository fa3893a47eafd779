/*
 * Drives the admin pages and their ashx handlers end to end through Site. Most tests log in with
 * the seeded admin account, then check redirects, alert texts, handler JSON status codes and the
 * operation log rows each change writes. Most tests create rows whose names carry a random suffix
 * from Unique, so repeated runs against one database do not hit the duplicate-name checks.
 * AddAdmin reads a new admin's id back from the newest log detail rows, so the add page must have
 * logged its insert by the time it redirects. One test inserts a child menu directly with
 * SqlClient so that it has a row it can delete.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace tests
{
    public class AdminTests
    {
        /// <summary>
        /// Reads the arguments as key, value, key, value: Fields("a", "1", "b", "2") gives {a: 1,
        /// b: 2}. A repeated key keeps its last value. An odd count throws IndexOutOfRangeException
        /// when it reads past the last key.
        /// </summary>
        private static Dictionary<string, string> Fields(params string[] pairs)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                fields[pairs[i]] = pairs[i + 1];
            }
            return fields;
        }

        private static string Unique(string prefix)
        {
            // Appends the first 8 hex digits of a new GUID in N format, so Unique("a") gives a
            // 9-character name such as "a3f9c01b2". An empty prefix yields just the 8 digits.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Adds an admin through admin_edit.aspx and gives its id, read from the operation log details.
        /// </summary>
        private static int AddAdmin(Site site, string name, string password, string roleId = "1")
        {
            site.Submit("admin/page/admin/admin_edit.aspx", Fields("txtAdminName", name, "ddlRoleId", roleId, "txtPassword", password));
            // A successful save redirects to the list, so a page that stays put, as on a duplicate
            // name, fails here.
            Assert.EndsWith("admin_list.aspx", site.Url);
            JToken log;
            JArray details = site.LastLogDetails("管理员编辑页面", out log);
            // Single throws unless exactly one detail row names the field, so the insert log must
            // list adminName and id once each.
            Assert.Equal(name, (string)details.Single(d => (string)d["fieldName"] == "adminName")["newValue"]);
            return (int)details.Single(d => (string)d["fieldName"] == "id")["newValue"];
        }

        [Fact]
        public void Login_SetsTheSession_AndRefusesAWrongPassword()
        {
            Site site = new Site();
            // An anonymous request for a protected page ends on login.aspx after the redirect,
            // which Site.Url records.
            site.Get("admin/page/role/role_list.aspx");
            Assert.EndsWith("/admin/page/login.aspx", site.Url);
            // A wrong password answers the login page with an alert script. Site.Alert pulls out
            // its text.
            Assert.Equal("提示！用户名或密码错误！", Site.Alert(site.Submit("admin/page/login.aspx", Fields("txtAdminName", "admin", "txtPassword", "12345"))));
            Assert.Contains("欢迎", site.Submit("admin/page/login.aspx", Fields("txtAdminName", "admin", "txtPassword", "123456")));
            Assert.EndsWith("/admin/page/welcome.aspx", site.Url);
            // The same Site keeps the session cookie, so the protected role list now opens with
            // its role-name box.
            Assert.Contains("txtRoleName", site.Get("admin/page/role/role_list.aspx"));
            Assert.EndsWith("role_list.aspx", site.Url);
        }

        [Fact]
        public void AdminList_ShowsTheRoleFilter()
        {
            string html = Site.Login("admin", "123456").Get("admin/page/admin/admin_list.aspx");
            // The role filter must offer the unrestricted option with value 0 and the seeded role
            // with id 1. The missing login.aspx shows the session was accepted.
            Assert.Contains("<option value=\"0\">--不限--</option>", html);
            Assert.Contains("<option value=\"1\">超级管理员</option>", html);
            Assert.DoesNotContain("login.aspx", html);
        }

        [Fact]
        public void AdminEdit_AddsAndEdits_WithAUniqueNameAndAnOperationLog()
        {
            Site site = Site.Login("admin", "123456");
            string name = Unique("a");
            int id = AddAdmin(site, name, "pw1");
            // Submitting the same name again must be refused with an alert instead of the redirect
            // AddAdmin expects.
            Assert.Equal("提示！名称已存在！", Site.Alert(site.Submit("admin/page/admin/admin_edit.aspx", Fields("txtAdminName", name, "ddlRoleId", "1", "txtPassword", "x"))));
            string edit = site.Get("admin/page/admin/admin_edit.aspx?editId=" + id);
            // The edit form must not echo the stored password back into the page.
            Assert.DoesNotContain("pw1", edit);
            Assert.Contains("value=\"" + name + "\"", edit);
            // An empty password on edit is expected to keep the old one, which the final login
            // with pw1 checks.
            site.Submit("admin/page/admin/admin_edit.aspx?editId=" + id, Fields("txtAdminName", name + "b", "ddlRoleId", "1", "txtPassword", ""));
            Assert.Contains("admin_list.aspx", site.Url);
            JToken log;
            JArray details = site.LastLogDetails("管理员编辑页面", out log);
            // Type 3 marks this edit. The add logs that
            // OperLogHandler_NarrowsByTypePageDateAndOperator filters are type 2.
            Assert.Equal(3, (int)log["type"]);
            // Single requires exactly one detail row, so the unchanged role and the empty password
            // must not be logged as changes.
            JToken changed = details.Single();
            Assert.Equal("adminName", (string)changed["fieldName"]);
            Assert.Equal(name, (string)changed["oldValue"]);
            Assert.Equal(name + "b", (string)changed["newValue"]);
            Assert.EndsWith("welcome.aspx", Site.Login(name + "b", "pw1").Url);
        }

        [Fact]
        public void ModifyPassword_ChecksTheOldOne_AndTheNewOneLogsIn()
        {
            string name = Unique("p");
            AddAdmin(Site.Login("admin", "123456"), name, "old1");
            Site site = Site.Login(name, "old1");
            Assert.Equal("提示！旧密码错误！！", Site.Alert(site.Submit("admin/page/admin/modify_password.aspx", Fields("txtPassword", "bad", "txtNewPassword", "new1", "txtNewPasswordConfirm", "new1"))));
            Assert.Equal("提示！两次输入的新密码不一致！", Site.Alert(site.Submit("admin/page/admin/modify_password.aspx", Fields("txtPassword", "old1", "txtNewPassword", "new1", "txtNewPasswordConfirm", ""))));
            // A successful change answers with a script that sends the top frame to login.aspx
            // rather than with a redirect.
            Assert.Contains("top.location.href='/admin/page/login.aspx'", site.Submit("admin/page/admin/modify_password.aspx", Fields("txtPassword", "old1", "txtNewPassword", "new1", "txtNewPasswordConfirm", "new1")));
            Site.Login(name, "new1");
            // A fresh Site with the old password must now get some alert back, and a further login
            // with the new one must reach welcome.aspx.
            Assert.NotNull(Site.Alert(new Site().Submit("admin/page/login.aspx", Fields("txtAdminName", name, "txtPassword", "old1"))));
            Site again = Site.Login(name, "new1");
            Assert.EndsWith("welcome.aspx", again.Url);
        }

        [Fact]
        public void RoleEdit_SavesTheRoleAndItsMenuPermissions()
        {
            Site site = Site.Login("admin", "123456");
            Assert.Contains("menu.ashx?act=getList", site.Get("admin/page/role/role_edit.aspx"));
            string name = Unique("r");
            // hf carries the permissions as JSON: top menu 01 with children 0101 and 0103, each
            // with the button ids it may use.
            string hf = "[{\"menuSn\":\"01\",\"menuList\":[{\"menuSn\":\"0101\",\"buttonIds\":\"1,2\"},{\"menuSn\":\"0103\",\"buttonIds\":\"1,3\"}]}]";
            site.Submit("admin/page/role/role_edit.aspx", Fields("txtRoleName", name, "txaDescription", "d1", "hf", hf));
            Assert.EndsWith("role_list.aspx", site.Url);
            Assert.Equal("提示！权限名称已存在！", Site.Alert(site.Submit("admin/page/role/role_edit.aspx", Fields("txtRoleName", name, "txaDescription", "d2", "hf", hf))));
            // The new role's id is read from the role dropdown on the admin add page, matched by
            // its unique name.
            string roleId = Regex.Match(site.Get("admin/page/admin/admin_edit.aspx"), "<option value=\"(\\d+)\">" + name + "</option>").Groups[1].Value;
            Assert.Contains(">d1</textarea>", site.Get("admin/page/role/role_edit.aspx?editId=" + roleId));
            site.Submit("admin/page/role/role_edit.aspx?editId=" + roleId, Fields("txtRoleName", name + "e", "txaDescription", "d3", "hf", hf));
            Assert.Contains("role_list.aspx", site.Url);
            Assert.Contains("value=\"" + name + "e\"", site.Get("admin/page/role/role_edit.aspx?editId=" + roleId));

            // An admin of this role may view the admin list, but not delete a menu.
            string member = Unique("m");
            AddAdmin(site, member, "pw", roleId);
            Site memberSite = Site.Login(member, "pw");
            Assert.DoesNotContain("login.aspx", memberSite.Get("admin/page/admin/admin_list.aspx"));
            // role_list is not among the permissions in hf, so the member is sent to login.aspx
            // instead of the page.
            Assert.DoesNotContain("txtRoleName", memberSite.Get("admin/page/role/role_list.aspx"));
            Assert.EndsWith("/admin/page/login.aspx", memberSite.Url);
            // Both a menu delete and the operation log list must answer 1003 for a member whose
            // role lacks them.
            Assert.Equal(1003, (int)memberSite.Handler("menu/menu.ashx?act=del", Fields("id", "2"))["statusCode"]);
            Assert.Equal(1003, (int)memberSite.Handler("operLog/operLog.ashx?act=getList&pageNumber=1&pageSize=5")["statusCode"]);
        }

        [Fact]
        public void MenuHandler_PagesSortsAndFiltersTheMenus()
        {
            Site site = Site.Login("admin", "123456");
            // Page 2 with size 2, sorted by menuSn descending, must equal items 3 and 4 of the
            // full list sorted the same way.
            JArray page = (JArray)site.Handler("menu/menu.ashx?act=getList&pageNumber=2&pageSize=2&menuName=&sortName=menuSn&sortOrder=DESC");
            JArray all = (JArray)site.Handler("menu/menu.ashx?act=getList&pageNumber=1&pageSize=100&menuName=&sortName=menuSn&sortOrder=DESC");
            // The full list must already be in ordinal descending order of menuSn.
            Assert.Equal(all.Select(m => (string)m["menuSn"]).OrderByDescending(sn => sn, StringComparer.Ordinal), all.Select(m => (string)m["menuSn"]));
            Assert.Equal(all.Skip(2).Take(2).Select(m => (string)m["menuSn"]), page.Select(m => (string)m["menuSn"]));
            // An unknown sortName must not fail. The first row is expected to be menu 01.
            JArray fallback = (JArray)site.Handler("menu/menu.ashx?act=getList&pageNumber=1&pageSize=10&menuName=&sortName=nope&sortOrder=asc");
            Assert.Equal("01", (string)fallback[0]["menuSn"]);
            // Filtering by name finds menu 0101, whose row carries its parent's name and a
            // space-separated list of four button names.
            JToken menu = site.Handler("menu/menu.ashx?act=getList&pageNumber=1&pageSize=10&menuName=" + Uri.EscapeDataString("管理员"))[0];
            Assert.Equal("0101", (string)menu["menuSn"]);
            Assert.Equal("系统管理", (string)menu["parentNames"]);
            Assert.Equal(4, ((string)menu["buttonNames"]).Trim().Split(' ').Length);
            JToken log;
            site.LastLogDetails("菜单列表页面", out log);
            // The newest log under the menu list page name must name Sys_Menu as its table.
            Assert.Equal("Sys_Menu", (string)log["tableName"]);
        }

        [Fact]
        public void MenuHandler_EditsAndDeletes_ButNotAParentWithChildren()
        {
            Site site = Site.Login("admin", "123456");
            // Edits menu 5. Its menuSn 0104 and new sort 7 are then checked through the list.
            Assert.Equal(200, (int)site.Handler("menu/menu.ashx?act=edit", Fields("id", "5", "menuName", "日志2", "sort", "7"))["statusCode"]);
            JToken log;
            Assert.Contains(site.LastLogDetails("菜单列表页面", out log), d => (string)d["fieldName"] == "menuName" && (string)d["newValue"] == "日志2");
            JToken menu = site.Handler("menu/menu.ashx?act=getList&pageNumber=1&pageSize=10&menuName=" + Uri.EscapeDataString("日志2"))[0];
            Assert.Equal(7, (int)menu["sort"]);
            Assert.Equal("0104", (string)menu["menuSn"]);

            JToken refused = site.Handler("menu/menu.ashx?act=del", Fields("id", "1"));
            // Menu 1 has children, so its deletion is refused with status 1001.
            Assert.Equal(1001, (int)refused["statusCode"]);
            // A child menu of its own, since deleting a seeded one takes its page's permission away.
            string menuSn = Unique("");
            int id;
            using (SqlConnection db = new SqlConnection("Data Source=127.0.0.1,1433;Initial Catalog=tc;User ID=sa;Password=tc;Encrypt=False"))
            {
                db.Open();
                SqlCommand insert = new SqlCommand("INSERT INTO Sys_Menu (menuSn, menuName, parentSn) VALUES (@sn, 'x', '01')", db);
                // Parameters keep the random menuSn out of the SQL text. The identity id is then
                // read back by that menuSn.
                insert.Parameters.AddWithValue("@sn", menuSn);
                insert.ExecuteNonQuery();
                SqlCommand select = new SqlCommand("SELECT id FROM Sys_Menu WHERE menuSn = @sn", db);
                select.Parameters.AddWithValue("@sn", menuSn);
                id = (int)select.ExecuteScalar();
            }
            Assert.Equal(200, (int)site.Handler("menu/menu.ashx?act=del", Fields("id", id.ToString()))["statusCode"]);
            // After a 200 delete the id must be gone from a list large enough to hold every menu.
            Assert.DoesNotContain(site.Handler("menu/menu.ashx?act=getList&pageNumber=1&pageSize=100&menuName="), m => (int)m["id"] == id);
        }

        [Fact]
        public void OperLogHandler_NarrowsByTypePageDateAndOperator()
        {
            Site site = Site.Login("admin", "123456");
            AddAdmin(site, Unique("o"), "pw");
            JToken all = site.Handler("operLog/operLog.ashx?act=getList&pageNumber=1&pageSize=5&start=&end=");
            // More than one log row must exist, since AddAdmin just wrote one and the login
            // session has already used the site.
            Assert.True((int)all["total"] > 1);
            // Leaving start and end out must not narrow the list more than empty values do.
            Assert.True((int)site.Handler("operLog/operLog.ashx?act=getList&pageNumber=1&pageSize=5")["total"] >= (int)all["total"]);
            // Rows come newest first, so the first is the add just made by the admin account.
            Assert.Equal("admin", (string)all["rows"][0]["adminName"]);
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // Type 2, operator 1, a page-name fragment and today's date at both ends must narrow
            // to add rows only, and to fewer rows than the unfiltered total.
            JToken added = site.Handler("operLog/operLog.ashx?act=getList&pageNumber=1&pageSize=100&type=2&operatorId=1&pageName=" + Uri.EscapeDataString("管理员编辑") + "&start=" + today + "&end=" + today);
            Assert.All(added["rows"], r => Assert.Equal("add", (string)r["operatorTypeName"]));
            Assert.True((int)added["total"] >= 1 && (int)added["total"] < (int)all["total"]);
            // A start date far in the future, or an unknown operator id, must give zero rows.
            Assert.Equal(0, (int)site.Handler("operLog/operLog.ashx?act=getList&pageNumber=1&pageSize=5&start=2999-01-01&end=")["total"]);
            Assert.Equal(0, (int)site.Handler("operLog/operLog.ashx?act=getList&pageNumber=1&pageSize=5&operatorId=999&start=&end=")["total"]);
        }

        [Fact]
        public void OperLogDtlHandler_PagesTheDetailsOfALog_AndLogsAFailedStatement()
        {
            Site site = Site.Login("admin", "123456");
            JToken log;
            JArray details = site.LastLogDetails("菜单列表页面", out log);
            AddAdmin(site, Unique("d"), "pw");
            site.LastLogDetails("管理员编辑页面", out log);
            // The admin insert log has four detail rows. Page 2 of size 2 holds the third and
            // fourth, adminName then id.
            JToken page = site.Handler("operLog/operLogDtl.ashx?act=getList&pageNumber=2&pageSize=2&operLogId=" + log["id"]);
            Assert.Equal(4, (int)page["total"]);
            Assert.Equal(new[] { "adminName", "id" }, page["rows"].Select(r => (string)r["fieldName"]));
            // A negative page size must give an empty body, and the SqlException it causes must be
            // written to the site's log file.
            Assert.Equal("", site.Get("admin/page/ashx/operLog/operLogDtl.ashx?act=getList&pageNumber=1&pageSize=-1", "admin/page/menu/menu_list.aspx"));
            Assert.Contains("System.Data.SqlClient.SqlException", File.ReadAllText(Site.LogFile));
        }
    }
}
