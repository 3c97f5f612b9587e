/*
 * Text encryption whose output can be read back only in the same process, because both directions
 * use the one static Key. Any decryption failure is swallowed rather than thrown.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace common
{
    /// <summary>
    /// 加密/解密（AES，Base64 文本，每次随机 IV 置于密文前）
    /// </summary>
    public static class Encrypt
    {
        /// <summary>
        /// 密钥随进程生成：令牌只在本进程的登录缓存中有效
        /// </summary>
        private static readonly byte[] Key = Aes.Create().Key;

        public static string EncryptData(string text)
        {
            using (var aes = Aes.Create())
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                // The IV is 16 bytes, and the ciphertext is PKCS7-padded to whole 16-byte blocks.
                // For example, 5 bytes of UTF-8 give 16 + 16 = 32 bytes, which is 44 Base64
                // characters.
                return Convert.ToBase64String(aes.IV.Concat(aes.CreateEncryptor(Key, aes.IV).TransformFinalBlock(data, 0, data.Length)).ToArray());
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
                    // The split point is the length of a fresh Aes IV, so it must equal the 16
                    // bytes EncryptData wrote. Bad Base64, input too short or a wrong key all end
                    // in the catch.
                    return Encoding.UTF8.GetString(aes.CreateDecryptor(Key, data.Take(aes.IV.Length).ToArray()).TransformFinalBlock(data, aes.IV.Length, data.Length - aes.IV.Length));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
