/*
 * Encrypts passwords with DES and returns Base64 text. There is no random part, so the same input
 * always gives the same string, which lets login compare ciphertexts.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.Define
{
    /// <summary>
    /// 密码加密（DES，Base64）
    /// </summary>
    public static class EncryPassword
    {
        /// <summary>
        /// Eight ASCII bytes, the DES key size. The same bytes also serve as the IV.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("obdalia!");

        /// <summary>
        /// 加密
        /// </summary>
        public static string Encrypt(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (DES des = DES.Create())
            using (ICryptoTransform transform = des.CreateEncryptor(Key, Key))
            {
                // DES defaults to CBC mode with PKCS7 padding, so the ciphertext is a multiple of
                // 8 bytes before Base64 encoding.
                return Convert.ToBase64String(transform.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
