/*
 * Header row of an operation log, filled by SetLog.SetOperLog. Detail rows refer to its id through
 * operLogId.
 */
namespace Model
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public class Sys_OperLog
    {
        public int id { get; set; }
        public int operatorId { get; set; }
        public string page { get; set; }
        public string pageName { get; set; }
        public string tableName { get; set; }
        public string operatorDateTime { get; set; }
        public int? type { get; set; }
    }
}
