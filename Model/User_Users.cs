/*
 * User row whose profile fields, including sex and insDateTime, are all stored as text.
 */
namespace Model
{
    /// <summary>
    /// 小程序用户
    /// </summary>
    public class User_Users
    {
        public int id { get; set; }
        public string openId { get; set; }
        public string nickName { get; set; }
        public string headPic { get; set; }
        public string country { get; set; }
        public string prov { get; set; }
        public string city { get; set; }
        public string sex { get; set; }
        public string insDateTime { get; set; }
    }
}
