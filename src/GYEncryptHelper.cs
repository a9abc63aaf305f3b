/*
 * Turns text into Base64 AES ciphertext and back, taking the key and the IV as the UTF-8 bytes of
 * the strings passed in. DecryptString undoes EncryptString only when both calls get the same key
 * and IV.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace VzClientSDKDemo.Untils
{
    /// <summary>
    /// AES (CBC, PKCS7) with Base64 text. The connection strings in the config are stored with it.
    /// </summary>
    public class GYEncryptHelper
    {
        /// <summary>
        /// Sixteen one-byte characters make a 16-byte key, so AES-128. A key must come to 16, 24 or
        /// 32 UTF-8 bytes and the IV to 16, or creating the transform throws.
        /// </summary>
        public string EncryptKeyStr = "GYUntil-ConnKey1";

        public string EncryptIVStr = "GYUntil-ConnIV01";

        public string EncryptString(string str, string key, string iv)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform transform = aes.CreateEncryptor(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(iv)))
            {
                byte[] data = Encoding.UTF8.GetBytes(str);
                return Convert.ToBase64String(transform.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public string DecryptString(string str, string key, string iv)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform transform = aes.CreateDecryptor(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(iv)))
            {
                // Text that is not Base64 throws FormatException here; a wrong key mostly fails
                // the PKCS7 padding check and throws CryptographicException.
                byte[] data = Convert.FromBase64String(str);
                return Encoding.UTF8.GetString(transform.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
