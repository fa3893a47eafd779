/*
 * Plain input model with a user id, open id and integer type.
 */
using System.Web;

namespace obdalia.Models.QueryModel
{
    public class QRCodeShareQuery
    {
        public int userId;
        public string openId;
        public int type;
    }
}
