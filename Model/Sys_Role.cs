/*
 * Role row, mapped by tcEntities to the Sys_Role table.
 */
namespace Model
{
    /// <summary>
    /// 角色
    /// </summary>
    public class Sys_Role
    {
        public int id { get; set; }
        public string roleName { get; set; }
        public string description { get; set; }
    }
}
