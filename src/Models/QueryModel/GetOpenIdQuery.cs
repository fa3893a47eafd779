/*
 * Input model holding a single string property, code.
 */
using System.Web;

namespace obdalia.Models.QueryModel
{
    public class GetOpenIdQuery
    {
        /// <summary>
        /// 获取Code
        /// </summary>
        public string code { get; set; }
    }
}
