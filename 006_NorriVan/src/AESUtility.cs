/*
 * Encrypts and decrypts strings with AES in ECB mode with PKCS7 padding, carrying plaintext as
 * UTF-8 and ciphertext as Base64. The constructor builds one encryptor and one decryptor that
 * every call reuses. GenerateAESKey derives a key string the constructor accepts.
 */
using UnityEngine;
using System;
using System.IO;

using System.Security.Cryptography;
using System.Text;

namespace NorriVan
{

    public class AESUtility
    {
        private ICryptoTransform encryptor;
        private ICryptoTransform decryptor;

        public AESUtility(string key)
        {
            Aes aesAlg = Aes.Create();
            // The UTF-8 bytes of the string form the key, so there must be 16, 24 or 32 of them or
            // this throws.
            aesAlg.Key = Encoding.UTF8.GetBytes(key);
            aesAlg.Padding = PaddingMode.PKCS7;
            aesAlg.Mode = CipherMode.ECB;
            encryptor = aesAlg.CreateEncryptor();
            decryptor = aesAlg.CreateDecryptor();
        }

        // 加密字符串
        public string AESEncrypt(string encryptStr)
        {
            byte[] toEncryptBytes = Encoding.UTF8.GetBytes(encryptStr);
            // An empty string still yields one 16-byte padding block, which Base64 encodes as 24
            // characters.
            byte[] encryptedBytes = encryptor.TransformFinalBlock(toEncryptBytes, 0, toEncryptBytes.Length);

            return Convert.ToBase64String(encryptedBytes, 0, encryptedBytes.Length);
        }

        // 解密字符串
        public string AESDecrypt(string encryptStr)
        {
            byte[] toEncryptBytes = Convert.FromBase64String(encryptStr);
            byte[] decryptedBytes = decryptor.TransformFinalBlock(toEncryptBytes, 0, toEncryptBytes.Length);

            return Encoding.UTF8.GetString(decryptedBytes);
        }

        // 基于自定义字符串生成 AES 密钥
        public static string GenerateAESKey(string input)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = sha256.ComputeHash(inputBytes);

                StringBuilder builder = new StringBuilder();
                // Sixteen hash bytes give 32 hex characters, which UTF-8 encodes as 32 bytes, so
                // the key is 256 bits.
                for (int i = 0; i < 16; i++) // AES密钥为32字节
                {
                    builder.Append(hashBytes[i].ToString("x2"));
                }

                return builder.ToString();
            }
        }
    }
}
