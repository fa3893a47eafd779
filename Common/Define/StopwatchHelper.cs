/*
 * Runs an action and returns its elapsed time as text, for example "take: 12.5 ms".
 */
using System;

namespace Common.Define
{
    /// <summary>
    /// 代码计时
    /// </summary>
    public static class StopwatchHelper
    {
        /// <summary>
        /// 执行并返回耗时
        /// </summary>
        public static string Stopwatch(Action action)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            // If the action throws, the exception propagates and no time is returned.
            action();
            watch.Stop();
            return "take: " + watch.Elapsed.TotalMilliseconds + " ms";
        }
    }
}
