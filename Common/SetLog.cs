/*
 * Records admin operations. The header is a Sys_OperLog row with table, page, type and timestamp.
 * Optionally, one Sys_OperLogDtl row is added for each property whose text differs between a new
 * and an old entity. The header is inserted first because the detail rows need its id, which the
 * insert writes back into operLog.
 */
using System;
using System.Reflection;
using Model;

namespace Common
{
    /// <summary>
    /// 后台操作日志
    /// </summary>
    public static class SetLog
    {
        /// <summary>
        /// 记录一条操作日志
        /// </summary>
        public static bool SetOperLog(Sys_OperLog operLog, string tableName, string page, string pageName, int type)
        {
            operLog.tableName = tableName;
            operLog.page = page;
            operLog.pageName = pageName;
            operLog.type = type;
            // Server local time, stored as text in year-month-day hour:minute:second form.
            operLog.operatorDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return new BaseDao<Sys_OperLog>().Insert(operLog);
        }

        /// <summary>
        /// 记录一条操作日志（表名默认为实体类名），给出实体时每个改变的字段记一条详情
        /// </summary>
        public static bool SetOperLog<T>(Sys_OperLog operLog, string page, string pageName, int type, T newEntity = null, T oldEntity = null, string tableName = null) where T : class
        {
            // A null tableName falls back to the entity's class name, such as Sys_Admin.
            bool result = SetOperLog(operLog, tableName ?? typeof(T).Name, page, pageName, type);
            // Without a new entity, only the header row is written.
            if (newEntity == null)
            {
                return result;
            }
            BaseDao<Sys_OperLogDtl> dtlDao = new BaseDao<Sys_OperLogDtl>();
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                // Values are compared as text, and Convert.ToString turns null into "". With no
                // old entity, oldValue is null while newValue never is, so every property gets a
                // detail row.
                string newValue = Convert.ToString(property.GetValue(newEntity));
                string oldValue = oldEntity == null ? null : Convert.ToString(property.GetValue(oldEntity));
                if (newValue != oldValue)
                {
                    // Each insert runs in its own context with no transaction around them. The &=
                    // keeps result true only while every insert succeeds.
                    result &= dtlDao.Insert(new Sys_OperLogDtl { operLogId = operLog.id, fieldName = property.Name, oldValue = oldValue, newValue = newValue });
                }
            }
            return result;
        }
    }
}
