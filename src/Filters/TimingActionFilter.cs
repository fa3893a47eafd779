/*
 * Times each decorated action and logs the duration, unless the action or its controller carries
 * NoLogAttribute. OnActionExecutingAsync creates and starts a Stopwatch and stores it in the
 * request's Properties under Key. OnActionExecutedAsync finds it there, and a skipped request has
 * no entry, so it passes straight through.
 */
using Common;
using Common.Define;
using Model;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http.Controllers;

namespace obdalia.Filters
{
    /// <summary>
    /// 记录API日志的属性,异步实现
    /// </summary>
    public class TimingActionFilter : System.Web.Http.Filters.ActionFilterAttribute
    {
        /// <summary>
        /// This property key is shared by both callbacks. Each request has its own Properties, so
        /// concurrent requests get separate timers.
        /// </summary>
        private const string Key = "__action_duration__";
        /// <summary>
        /// action执行前
        /// </summary>
        /// <param name="actionContext"></param >
        /// <returns ></returns >
        public override Task OnActionExecutingAsync(HttpActionContext actionContext, System.Threading.CancellationToken cancellationToken)
        {
            //判断当前的控制器打了NoLogAttribute类型的特性
            if (SkipLogging(actionContext))
            {
                return base.OnActionExecutingAsync(actionContext, cancellationToken);
            }
            var timer = new Stopwatch();
            actionContext.Request.Properties[Key] = timer;

            //执行代码计时
            timer.Start();
            return base.OnActionExecutingAsync(actionContext, cancellationToken);
        }

        /// <summary>
        /// action执行后
        /// </summary>
        /// <param name="actionExecutedContext"></param >
        /// <returns ></returns >
        public override Task OnActionExecutedAsync(System.Web.Http.Filters.HttpActionExecutedContext actionExecutedContext, System.Threading.CancellationToken cancellationToken)
        {
            // The key is absent when the executing callback skipped logging, and then nothing is
            // logged.
            if (!actionExecutedContext.Request.Properties.ContainsKey(Key))
                return base.OnActionExecutedAsync(actionExecutedContext, cancellationToken);

            // The as cast yields null for a value that is not a Stopwatch, so such a value is
            // ignored instead of throwing.
            var timer = actionExecutedContext.Request.Properties[Key] as Stopwatch;
            if (timer != null)
            {
                //停止监视
                timer.Stop();
                //获取到Action的名称
                var actionName = actionExecutedContext.ActionContext.ActionDescriptor.ActionName;
                //获取到所属的控制器名称
                var controller = actionExecutedContext.ActionContext.ActionDescriptor.ControllerDescriptor.ControllerName;
                // Elapsed milliseconds keep their fraction, as in "take: 12.3456 ms".
                var content = string.Format("controller：【{0}】 - action：【{1}】 take: {2} ms", controller, actionName, timer.Elapsed.TotalMilliseconds);
                //将内容打印到输出窗口
                Debug.Print(content);

                // LogTiming receives this filter's runtime type with the formatted message.
                LogHelper.LogTiming(this.GetType(), content);
            }
            return base.OnActionExecutedAsync(actionExecutedContext, cancellationToken);
        }

        /// <summary>
        /// 判断Action中是否包含了NoLogAttribute特性标记
        /// </summary>
        /// <param name="actionContext"></param >
        /// <returns ></returns >
        private static bool SkipLogging(HttpActionContext actionContext)
        {
            //判断Action级别是否包含了NoLogAttribute
            var attr1 = actionContext.ActionDescriptor.GetCustomAttributes<NoLogAttribute>().Any();
            //判断控制器级别是否包含了NoLogAttribute
            var attr2 = actionContext.ActionDescriptor.ControllerDescriptor.GetCustomAttributes<NoLogAttribute>().Any();
            // Either level is enough, so marking a controller silences all of its actions.
            return attr1 || attr2;
        }
    }
}
