/*
 * Writes error, info and timing messages through log4net, with the logger named after the given
 * type so configuration can route them per class.
 */
using System;
using log4net;

namespace Common.Define
{
    /// <summary>
    /// 日志（log4net）
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// 记录异常
        /// </summary>
        public static void ErrorLog(Type type, Exception ex)
        {
            // The exception object goes to the log with the message, so its stack trace is kept.
            LogManager.GetLogger(type).Error(ex.Message, ex);
        }

        /// <summary>
        /// 记录信息
        /// </summary>
        public static void LogInfo(Type type, string message)
        {
            LogManager.GetLogger(type).Info(message);
        }

        /// <summary>
        /// 记录接口耗时
        /// </summary>
        public static void LogTiming(Type type, string message)
        {
            // Timing lines are ordinary Info entries marked with a fixed prefix.
            LogManager.GetLogger(type).Info("[timing] " + message);
        }
    }
}
