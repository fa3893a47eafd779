/*
 * Holds the logged-in admin's id, name and role id.
 */
namespace Model.Models.SessionModel
{
    /// <summary>
    /// 登录管理员信息
    /// </summary>
    public class SessionModel
    {
        public int id { get; set; }
        public string adminName { get; set; }
        public int roleId { get; set; }
    }
}
