/*
 * Plain input model of user profile strings. Even insDateTime is kept as text.
 */
using System.Web;

namespace obdalia.Models.QueryModel
{
    public class UsersQuery
    {
        public string openId;
        public string nickName;
        public string headPic;
        public string country;
        public string prov;
        public string city;
        public string sex;
        public string insDateTime;
    }
}
