using System;
using System.Security.Cryptography;
using System.Text;

namespace common
{
    /// <summary>
    /// 加密/解密（AES，Base64 文本）
    /// </summary>
    public static class Encrypt
    {
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Elvevan.Culture"));
        private static readonly byte[] IV = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("Elvevan.Culture"));

        public static string EncryptData(string text)
        {
            using (var aes = Aes.Create())
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.CreateEncryptor(Key, IV).TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// 解密，无法解密时返回 ""
        /// </summary>
        public static string DecryptorData(string text)
        {
            try
            {
                using (var aes = Aes.Create())
                {
                    byte[] data = Convert.FromBase64String(text);
                    return Encoding.UTF8.GetString(aes.CreateDecryptor(Key, IV).TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
