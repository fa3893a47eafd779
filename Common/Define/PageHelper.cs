/*
 * Adds client-side script to the Web Forms page that is handling the current request.
 */
using System;
using System.Web;
using System.Web.UI;

namespace Common.Define
{
    /// <summary>
    /// 页面脚本
    /// </summary>
    public static class PageHelper
    {
        /// <summary>
        /// 在当前页面加载完成后执行脚本
        /// </summary>
        public static void StartScript(string script)
        {
            // The current handler must be a Page, or the cast throws. Registration has to happen
            // before the page renders.
            Page page = (Page)HttpContext.Current.Handler;
            // A fresh GUID key keeps each script from replacing another registered in the same
            // request. The true argument adds the script tags.
            page.ClientScript.RegisterStartupScript(page.GetType(), Guid.NewGuid().ToString(), script, true);
        }

        /// <summary>
        /// 弹出提示框
        /// </summary>
        public static void Alert(string title, string message)
        {
            // Title and message are joined into one string and JavaScript-encoded with quotes, so
            // quotes or newlines in them stay inside the string literal.
            StartScript("alert(" + HttpUtility.JavaScriptStringEncode(title + message, true) + ");");
        }
    }
}
