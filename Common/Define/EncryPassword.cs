using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.Define
{
    /// <summary>
    /// 密码加密与解密（DES，Base64）
    /// </summary>
    public static class EncryPassword
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("obdalia!");

        /// <summary>
        /// 加密
        /// </summary>
        public static string Encrypt(string text)
        {
            return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(text), true));
        }

        /// <summary>
        /// 解密
        /// </summary>
        public static string Decrypt(string text)
        {
            return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(text), false));
        }

        private static byte[] Transform(byte[] data, bool encrypt)
        {
            using (DES des = DES.Create())
            using (ICryptoTransform transform = encrypt ? des.CreateEncryptor(Key, Key) : des.CreateDecryptor(Key, Key))
            {
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}
