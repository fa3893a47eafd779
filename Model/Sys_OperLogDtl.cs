/*
 * One row per changed property, written by SetLog. oldValue is null when no old entity was given.
 */
namespace Model
{
    /// <summary>
    /// 操作日志详情：一个字段的修改前后值
    /// </summary>
    public class Sys_OperLogDtl
    {
        public int id { get; set; }
        public int operLogId { get; set; }
        public string fieldName { get; set; }
        public string oldValue { get; set; }
        public string newValue { get; set; }
    }
}
