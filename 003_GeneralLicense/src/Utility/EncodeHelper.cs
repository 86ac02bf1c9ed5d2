/*
 * AES string encryption helpers. Both methods derive the key from the given key string through
 * AESUtility.GenerateAESKey, so the same string must be used to encrypt and to decrypt.
 */
using System;
using NorriVan;
using UnityEngine;

namespace GeneralLicense.Utility
{
    /// <summary>
    /// 数据加密：任意长度的密钥串经 AESUtility.GenerateAESKey 得到 AES 密钥（AES-ECB/PKCS7/Base64）
    /// </summary>
    public static class EncodeHelper
    {
        public static string AES(string plainText, string key)
        {
            return new AESUtility(AESUtility.GenerateAESKey(key)).AESEncrypt(plainText);
        }

        /// <summary>
        /// 解密失败（被改动或不是密文）返回空串
        /// </summary>
        public static string AESDecrypt(string cipherText, string key)
        {
            try
            {
                return new AESUtility(AESUtility.GenerateAESKey(key)).AESDecrypt(cipherText);
            }
            catch (Exception e)
            {
                // Every failure reaches the caller as an empty string, and the reason appears only
                // in the log.
                Debug.Log("解密失败：" + e.Message);
                return "";
            }
        }
    }
}
