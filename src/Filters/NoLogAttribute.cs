using System;
using System.Web;

namespace obdalia.Filters
{
    /// <summary>
    /// 标记该特性的方法或者控制器都不记录api请求响应的时间，
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class NoLogAttribute : Attribute
    {

    }
}
