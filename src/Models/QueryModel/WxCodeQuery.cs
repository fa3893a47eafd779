/*
 * Plain input model pairing an integer user id with an integer type.
 */
using System.Web;

namespace obdalia.Models.QueryModel
{
    public class WxCodeQuery
    {
        public int userId;

        public int type;
    }
}
