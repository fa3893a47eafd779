using System.Web;

namespace obdalia.Models.ResultModel
{
    /// <summary>
    /// session_key keeps its snake_case name, so the JSON name matches without attributes.
    /// </summary>
    public class GetOpenIdResult
    {
        /// <summary>
        /// 获取唯一用户Id
        /// </summary>
        public string openId { get; set; }

        /// <summary>
        /// 获取会话秘钥
        /// </summary>
        public string session_key { get; set; }

        /// <summary>
        /// 电话信息
        /// </summary>
        public string phone { get; set; }
    }
}
