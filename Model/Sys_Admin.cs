/*
 * Admin account row. The password holds EncryPassword output, and login compares against it.
 */
namespace Model
{
    /// <summary>
    /// 管理员
    /// </summary>
    public class Sys_Admin
    {
        public int id { get; set; }
        public string adminName { get; set; }
        public string password { get; set; }
        public int roleId { get; set; }
    }
}
