/*
 * Decrypts a Base64 AES-CBC ciphertext using a key and IV fixed in the class, decoding the result
 * as UTF-8 text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DALRALIA.DB
{
    /// <summary>
    /// 安全帮助类: 解密App.config中加密的数据库连接串
    /// </summary>
    public static class SecurityHelper
    {
        /// <summary>
        /// AES密钥(32字节)
        /// </summary>
        private const string AesKey = "DALRALIA.DB-ConnectionString-Key";
        /// <summary>
        /// AES初始向量(16字节)
        /// </summary>
        private const string AesIV = "DALRALIA.DB-IV16";

        /// <summary>
        /// 解密Base64格式的AES(CBC, PKCS7)密文, 得到UTF-8文本
        /// </summary>
        /// <param name="encryptText">Base64格式的密文</param>
        /// <returns>明文</returns>
        public static string DoDecrypt(string encryptText)
        {
            // Input that is not valid Base64 throws FormatException here, before any decryption.
            byte[] cipher = Convert.FromBase64String(encryptText);
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // The Key and IV setters throw if the UTF-8 byte count is not a valid AES size.
                aes.Key = Encoding.UTF8.GetBytes(AesKey);
                aes.IV = Encoding.UTF8.GetBytes(AesIV);
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // TransformFinalBlock checks and strips the PKCS7 padding, so a wrong key or
                    // corrupted ciphertext usually throws CryptographicException.
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
        }
    }
}
