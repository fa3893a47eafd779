/*
 * Computes and checks request signatures. A signature is the MD5 of timestamp, nonce, staff id,
 * token and data joined in that order, written as uppercase hex with no dashes.
 * RequestHelper.CreateRequest sets the signature header with Sign.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.API
{
    /// <summary>
    /// 请求签名
    /// </summary>
    public static class SignExtension
    {
        /// <summary>
        /// 计算签名：timestamp、nonce、staffId、token与数据拼接后的MD5（大写十六进制）
        /// </summary>
        public static string Sign(string timeStamp, string nonce, int staffId, string signToken, string data)
        {
            using (MD5 md5 = MD5.Create())
            {
                // The parts are joined with no separator, so their boundaries are not encoded. A
                // null part adds nothing, and staffId 12 becomes the text "12".
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(timeStamp + nonce + staffId + signToken + data));
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        /// <summary>
        /// 校验签名
        /// </summary>
        public static bool Validate(string timeStamp, string nonce, int staffId, string signToken, string data, string signature)
        {
            // The check ignores case, so a lowercase hex signature matches as well. A null
            // signature never matches.
            return string.Equals(Sign(timeStamp, nonce, staffId, signToken, data), signature, StringComparison.OrdinalIgnoreCase);
        }
    }
}
