/*
 * Has the same menu columns as Sys_Menu plus roleId, mapped to its own Sys_Permission table.
 */
namespace Model
{
    /// <summary>
    /// 角色权限
    /// </summary>
    public class Sys_Permission
    {
        public int id { get; set; }
        public int roleId { get; set; }
        public string menuSn { get; set; }
        public string menuName { get; set; }
        public string menuUrl { get; set; }
        public string parentSn { get; set; }
        public int? sort { get; set; }
        public string buttonIds { get; set; }
    }
}
