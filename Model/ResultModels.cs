/*
 * Reply envelopes for the API: a status code, info text and a typed body. Token is the body
 * GetSignToken reads.
 */
using System;

namespace Model
{
    /// <summary>
    /// 接口返回结果
    /// </summary>
    public class ResultObj<T>
    {
        public int statusCode { get; set; }
        public string info { get; set; }
        public T body { get; set; }
    }

    /// <summary>
    /// 接口返回结果，body为字符串
    /// </summary>
    public class ResultData : ResultObj<string>
    {
    }

    /// <summary>
    /// 接口返回结果，body为整数
    /// </summary>
    public class ResultDataInt : ResultObj<int>
    {
    }

    /// <summary>
    /// 签名Token
    /// </summary>
    public class Token
    {
        public int StaffId { get; set; }
        /// <summary>
        /// RequestHelper signs with this value's default ToString form, lowercase hex with dashes.
        /// </summary>
        public Guid SignToken { get; set; }
        public DateTime ExpireTime { get; set; }
    }
}
