/*
 * Encrypts UTF-8 text with DES, using a key and IV held as fixed static bytes, and returns base64;
 * DecryptString reverses the steps. Null input is treated as the empty string in both directions.
 * Because the key and IV never change, the same text always gives the same output.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LanvorioHelperLibrary
{
    /// <summary>
    /// DES 加密解密：UTF-8 文本加密后为 base64 文本，密钥和向量固定在类中
    /// </summary>
    public class DESEncrypt
    {
        private static readonly byte[] key = Encoding.ASCII.GetBytes("Lv@Zn#27");
        private static readonly byte[] iv = Encoding.ASCII.GetBytes("Tv%Mk!45");

        public string EncryptString(string text)
        {
            using (var des = new DESCryptoServiceProvider())
            using (var ms = new MemoryStream())
            {
                // The CryptoStream is disposed before ms.ToArray, so the final padded block is
                // written first; reading earlier would drop it.
                using (var cs = new CryptoStream(ms, des.CreateEncryptor(key, iv), CryptoStreamMode.Write))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
                    cs.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public string DecryptString(string text)
        {
            using (var des = new DESCryptoServiceProvider())
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, des.CreateDecryptor(key, iv), CryptoStreamMode.Write))
                {
                    // Input that is not valid base64 throws FormatException here. Callers such as
                    // LoginForm.OnLoad catch it.
                    byte[] bytes = Convert.FromBase64String(text ?? "");
                    cs.Write(bytes, 0, bytes.Length);
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
