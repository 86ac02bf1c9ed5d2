/*
 * Reads, checks and stores platform and course licenses. Every license string goes through Verify,
 * which gets the signed payload from VerifySigned, then compares the model's machine code with
 * GetMachineCode and its expiry with the local clock. A verified platform license is kept in
 * PlatformLicense and in PlayerPrefs. Course licenses are stored as files in the CourseLics folder
 * and mirrored in CourseLicenseList; GetCourseLicense rebuilds that list, and import and delete
 * update it. VerifySigned is public and also checks the editor authorization answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace GeneralLicense.Utility
{
    /// <summary>
    /// 平台许可与课程许可的读取和验证。
    /// 许可证文本 = Base64(许可模型 JSON) + "." + Base64(厂商对其的 RSA-SHA256 签名)。
    /// 厂商的验签公钥不随本源码提供（vendorPublicKeyPem 为空），因此这里没有任何许可证能通过验证。
    /// </summary>
    public static class LicenseUtility
    {
        const string vendorPublicKeyPem = "";
        const string platformLicenseKey = "PlatformLicense";

        /// <summary>
        /// 当前已验证的平台许可；未激活或验证失败为 null
        /// </summary>
        public static CourseLicenseModel PlatformLicense { get; set; }

        /// <summary>
        /// 已验证的课程许可（persistentDataPath/CourseLics 中的许可证）
        /// </summary>
        public static List<CourseLicenseModel> CourseLicenseList { get; private set; } = new List<CourseLicenseModel>();

        static string CourseLicsDir => Path.Combine(Application.persistentDataPath, "CourseLics");

        /// <summary>
        /// 本机机器码：网卡物理地址、机器名与处理器数的散列，形如 XXXX-XXXX-XXXX-XXXX
        /// </summary>
        public static string GetMachineCode()
        {
            string macs = "";
            try
            {
                // Loopback adapters and empty addresses are dropped and the rest are sorted, so
                // the order in which adapters are listed does not change the code.
                macs = string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(n => n.GetPhysicalAddress().ToString()).Where(m => m.Length > 0).OrderBy(m => m));
            }
            catch (Exception e)
            {
                // If the adapter query fails, macs stays empty and the code is built from the
                // machine name and processor count alone.
                Debug.Log("网卡信息获取失败：" + e.Message);
            }
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(macs + "|" + Environment.MachineName + "|" + Environment.ProcessorCount));
            // Only the first 8 of the 32 hash bytes are used: 16 uppercase hex digits, split below
            // into four groups of four.
            string hex = Convert.ToHexString(hash, 0, 8);
            return hex.Substring(0, 4) + "-" + hex.Substring(4, 4) + "-" + hex.Substring(8, 4) + "-" + hex.Substring(12, 4);
        }

        /// <summary>
        /// 验证平台许可证；通过则设为当前平台许可并保存到 PlayerPrefs "PlatformLicense"
        /// </summary>
        public static bool VerifyPlatformLicense(string licStr)
        {
            CourseLicenseModel lic = Verify(licStr);
            if (lic == null)
            {
                // A failed check also clears any platform license verified earlier.
                PlatformLicense = null;
                return false;
            }
            PlatformLicense = lic;
            // The raw signed text is stored, not the parsed model, so it can be verified again
            // later.
            PlayerPrefs.SetString(platformLicenseKey, licStr);
            return true;
        }

        /// <summary>
        /// 重新读取 CourseLics 目录中的课程许可证，只保留通过验证的
        /// </summary>
        public static List<CourseLicenseModel> GetCourseLicense()
        {
            // The list is cleared first, so a missing folder leaves it empty rather than stale.
            CourseLicenseList.Clear();
            if (Directory.Exists(CourseLicsDir))
            {
                foreach (string file in Directory.GetFiles(CourseLicsDir))
                {
                    // Every file in the folder is tried, whatever its extension. An invalid
                    // license is logged and skipped without stopping the others.
                    CourseLicenseModel lic = Verify(File.ReadAllText(file));
                    if (lic != null)
                    {
                        CourseLicenseList.Add(lic);
                    }
                    else
                    {
                        Debug.Log("课程许可证无效：" + Path.GetFileName(file));
                    }
                }
            }
            return CourseLicenseList;
        }

        /// <summary>
        /// 导入课程许可证文件：验证通过才拷入 CourseLics 并加入列表，否则抛出异常
        /// </summary>
        public static CourseLicenseModel ImportCourseLicense(string url)
        {
            // Read errors from File.ReadAllText reach the caller, just like the invalid-license
            // exception below.
            string licStr = File.ReadAllText(url);
            CourseLicenseModel lic = Verify(licStr);
            if (lic == null)
            {
                throw new Exception("课程许可证无效：" + Path.GetFileName(url));
            }
            Directory.CreateDirectory(CourseLicsDir);
            // The file is named by LicID, so importing the same ID again overwrites it, and the
            // RemoveAll below keeps one list entry per ID.
            File.WriteAllText(Path.Combine(CourseLicsDir, lic.LicID + ".lic"), licStr);
            CourseLicenseList.RemoveAll(c => c.LicID == lic.LicID);
            CourseLicenseList.Add(lic);
            return lic;
        }

        public static void DeleteCourseLicense(string licID)
        {
            if (Directory.Exists(CourseLicsDir))
            {
                foreach (string file in Directory.GetFiles(CourseLicsDir))
                {
                    // Files are matched by whether their name contains licID.
                    if (Path.GetFileName(file).Contains(licID))
                    {
                        File.Delete(file);
                    }
                }
            }
            // The in-memory list is updated even when the folder does not exist.
            CourseLicenseList.RemoveAll(c => c.LicID == licID);
        }

        /// <summary>
        /// 验签，再核对机器码与有效期；任何一项不符返回 null
        /// </summary>
        static CourseLicenseModel Verify(string licStr)
        {
            byte[] payload = VerifySigned(licStr, out string reason);
            if (payload == null)
            {
                Debug.Log("许可证" + reason);
                return null;
            }
            try
            {
                // System.Text.Json fills the model's public properties by exact, case-sensitive
                // name by default. A JSON null gives a null model, which throws on the next line
                // and is caught below.
                CourseLicenseModel lic = JsonSerializer.Deserialize<CourseLicenseModel>(payload);
                // A license issued for another machine, or with an ExpireTime earlier than the
                // local time now, is rejected.
                if (lic.CustomMachineCode != GetMachineCode() || DateTime.Now > lic.ExpireTime)
                {
                    Debug.Log("许可证不属于本机或已过期");
                    return null;
                }
                return lic;
            }
            catch (Exception e)
            {
                Debug.Log("许可证验证失败：" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// 厂商签名的文本 = Base64(内容) + "." + Base64(厂商对内容的 RSA-SHA256 签名)：验签通过返回内容，
        /// 否则返回 null 并给出原因。许可证、编辑器授权与作者心跳的回答都这样验证
        /// </summary>
        public static byte[] VerifySigned(string signedText, out string reason)
        {
            reason = null;
            try
            {
                // Null counts as empty and surrounding whitespace is dropped. Exactly one '.' is
                // required: 'AAA.BBB' splits into payload and signature, while 'AAA' or 'A.B.C' is
                // a format error.
                string[] parts = (signedText ?? "").Trim().Split('.');
                if (parts.Length != 2)
                {
                    reason = "格式错误";
                    return null;
                }
                // This check comes before any decoding, so a missing key is reported even for
                // well-formed text.
                if (string.IsNullOrEmpty(vendorPublicKeyPem))
                {
                    reason = "缺少厂商验签公钥，无法验证";
                    return null;
                }
                // Invalid Base64 in either part throws FormatException, which the catch reports as
                // a verification failure.
                byte[] payload = Convert.FromBase64String(parts[0]);
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportFromPem(vendorPublicKeyPem);
                    // The signature is checked over the decoded payload bytes, not the Base64
                    // text, using SHA-256 with PKCS#1 v1.5 padding.
                    if (!rsa.VerifyData(payload, Convert.FromBase64String(parts[1]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    {
                        reason = "签名不符";
                        return null;
                    }
                }
                // Reached only when the signature matches; reason stays null on success.
                return payload;
            }
            catch (Exception e)
            {
                reason = "验证失败：" + e.Message;
                return null;
            }
        }
    }
}
