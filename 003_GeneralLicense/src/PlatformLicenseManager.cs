/*
 * Checks the platform license stored in PlayerPrefs and tracks the network seats it grants to
 * other machines. Awake verifies the saved license and reads this machine's code. Start loads the
 * seat table only when the license has more than one seat. That table is made of the PCMachineCode
 * keys plus an AES-encoded count of free seats. RecordNetActInfo edits the in-memory table and
 * queues the indices it changed. Update then writes the queued slots and the count, and raises
 * onUpdateAfterNetAct. A license with Count N has N − 1 network slots.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using GeneralLicense.Utility;
using UnityEngine.Networking;

namespace GeneralLicense
{
    public class PlatformLicenseManager : MonoBehaviour
    {
        public static PlatformLicenseManager Instance;
        private void Awake()
        {
            if (Instance != null)
            {
                Instance = null;
            }
            Instance = this;

            CheckLicense();
            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {//webGL不支持读取机器码
                machineCode = LicenseUtility.GetMachineCode();
            }
        }
        private string machineCode;
        private const string ValidLicenseCountKey = "ValidLicenseCount";
        private const string PCMachineCodeBaseKey = "PCMachineCode";
        private const string usedLicCKey = "USED_LICENSE_COUNT_AES_KEY";
        public Action onUpdateVerified;
        public Action onUpdateAfterNetAct;
        /// <summary>
        /// Slot indices changed in memory but not yet written. RecordNetActInfo adds to it and
        /// WriteNetActInfo drains it.
        /// </summary>
        List<int> numNeedWriteMachineCode = new List<int>();
        string licenseStr;
        /// <summary>
        /// Free network slots: one fewer per machine recorded, one more per release. It is static,
        /// so every instance shares it.
        /// </summary>
        public static int validLicenseCount { get; private set; }//当前可用的许可证总数
        public string MachineCode { get { return machineCode; } }
        public bool verified { get; private set; }
        /// <summary>
        /// One entry per network slot; "" marks a free slot.
        /// </summary>
        string[] netPCMachineCodesListThatHaveBeenVerified;//经过网络认证的PC机器码

        void Start()
        {
            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {
                // The null-conditional makes the test false when there is no license, so no seat
                // table is loaded then, nor for a single-seat license.
                if (LicenseUtility.PlatformLicense?.Count > 1)
                {
                    InitializeNetActInfo();
                }
            }
        }


        void Update()
        {
            // Changes reach PlayerPrefs on the frame after RecordNetActInfo, not during the call
            // itself.
            if (numNeedWriteMachineCode.Count > 0)
            {
                WriteNetActInfo();
                onUpdateAfterNetAct?.Invoke();
            }
        }
        /// <summary>
        /// 确认是否已经进行过授权
        /// </summary>
        internal void CheckLicense()
        {
            // On WebGL verified keeps its current value.
            if (Application.platform != RuntimePlatform.WebGLPlayer)//webGL不支持文件读取授权文件
            {
                if (PlayerPrefs.HasKey("PlatformLicense"))
                {
                    licenseStr = PlayerPrefs.GetString("PlatformLicense");
                    // The saved string is kept in licenseStr, and the result comes from
                    // LicenseUtility.VerifyPlatformLicense alone.
                    verified = LicenseUtility.VerifyPlatformLicense(licenseStr);
                }
                else
                {
                    verified = false;
                    Debug.Log("没有激活");
                }
            }
        }
        /// <summary>
        /// 激活授权
        /// </summary>
        /// <param name="_url">授权文件</param>
        public void ActiveWithFile(string _url)
        {
            if (Application.platform != RuntimePlatform.WebGLPlayer)//webGL不支持文件读取授权文件
            {
                try
                {
                    // A read error is logged and leaves verified and the callback untouched.
                    StreamReader sr = new StreamReader(_url);
                    string str = sr.ReadToEnd();
                    sr.Close();
                    verified = LicenseUtility.VerifyPlatformLicense(str);
                    onUpdateVerified?.Invoke();
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.Message);
                }
            }
        }

        /// <summary>
        /// Same as ActiveWithFile but takes the license text directly, with no platform check.
        /// </summary>
        public void ActiveWithCode(string _licStr)
        {
            verified = LicenseUtility.VerifyPlatformLicense(_licStr);
            onUpdateVerified?.Invoke();
        }

        /// <summary>
        /// 解除授权
        /// </summary>
        public void Unactive()
        {
            // Clears the license and its stored string; the seat keys in PlayerPrefs are not
            // touched.
            verified = false;
            LicenseUtility.PlatformLicense = null;
            PlayerPrefs.SetString("PlatformLicense", "");
            licenseStr = "";
            onUpdateVerified?.Invoke();
        }


        private string EncodeUsedLicenseCount(int _count)
        {
            return EncodeHelper.AES(_count.ToString(), usedLicCKey);
        }
        /// <summary>
        /// A decrypted value that does not parse gives 0, because TryParse sets count to 0 on
        /// failure.
        /// </summary>
        private int DecodeUsedLicenseCount(string _str)
        {
            var str = EncodeHelper.AESDecrypt(_str, usedLicCKey);
            int count = 0;
            int.TryParse(str, out count);
            return count;
        }
        /// <summary>
        /// First run (no count key): the count is set to N − 1 and every slot is blanked. Later
        /// runs decode the count and read each slot key. Example: Count 4 gives slots
        /// PCMachineCode0 to PCMachineCode2 and a count of 3.
        /// </summary>
        void InitializeNetActInfo()
        {
            //如果以前的存的PC机器码为“Empty”就会导致计算出现问题，找到“Empty”的记录并将其更换为“”（空字符串）
            for (int k = 0, l = LicenseUtility.PlatformLicense.Count - 1; k < l; k++)
            {
                if (PlayerPrefs.HasKey(PCMachineCodeBaseKey + k.ToString()) && PlayerPrefs.GetString(PCMachineCodeBaseKey + k.ToString())=="Empty")
                {
                    PlayerPrefs.SetString(PCMachineCodeBaseKey + k.ToString(), "");
                }
            }

            if (!PlayerPrefs.HasKey(ValidLicenseCountKey))//若没有ValidLicenseCount则代表之前没有使用过授权信息，以此为依据新记录已经授权的信息
            {
                validLicenseCount = LicenseUtility.PlatformLicense.Count - 1;
                PlayerPrefs.SetString(ValidLicenseCountKey, EncodeUsedLicenseCount(validLicenseCount));

                netPCMachineCodesListThatHaveBeenVerified = new string[LicenseUtility.PlatformLicense.Count - 1];
                for (int k = 0, l = LicenseUtility.PlatformLicense.Count - 1; k < l; k++)
                {
                    PlayerPrefs.SetString(PCMachineCodeBaseKey + k.ToString(), "");
                }
            }
            else
            {
                validLicenseCount = DecodeUsedLicenseCount(PlayerPrefs.GetString(ValidLicenseCountKey));

                // At most N − 1 network seats exist, so a decoded count of N or more is logged.
                // The early return leaves the seat table unset.
                if (validLicenseCount >= LicenseUtility.PlatformLicense.Count)
                {
                    Debug.Log("可用许可证数超过了总授权数，许可数据可能已经被篡改");
                    return;
                }
                netPCMachineCodesListThatHaveBeenVerified = new string[LicenseUtility.PlatformLicense.Count - 1];
                for (int k = 0, l = LicenseUtility.PlatformLicense.Count - 1; k < l; k++)
                {
                    if (PlayerPrefs.HasKey(PCMachineCodeBaseKey + k.ToString()))
                    {
                        netPCMachineCodesListThatHaveBeenVerified[k] = PlayerPrefs.GetString(PCMachineCodeBaseKey + k.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset. It rewrites the
        /// full seat count and blank slots in PlayerPrefs, but not the in-memory table or
        /// validLicenseCount.
        /// </summary>
        private void Reset()
        {
            PlayerPrefs.SetString(ValidLicenseCountKey, EncodeUsedLicenseCount(LicenseUtility.PlatformLicense.Count - 1) + "");

            for (int k = 0, l = LicenseUtility.PlatformLicense.Count - 1; k < l; k++)
            {
                PlayerPrefs.SetString(PCMachineCodeBaseKey + k.ToString(), "");
            }
        }

        /// <summary>
        /// 根据机器码记录网络授权
        /// </summary>
        /// <param name="_machineCode"></param>
        public void RecordNetActInfo(string _machineCode, bool record)
        {
            // True claims a slot for the code and false releases the slot holding it. Example:
            // slots ["A","",""] with count 2. Recording B fills index 1 and sets the count to 1.
            // Releasing A then blanks index 0 and sets the count back to 2. Both changed indices
            // are queued for writing.
            if (record)
            {
                bool _exist = false;
                Debug.Log("LicenseUtility.PlatformLicense.Count : " + LicenseUtility.PlatformLicense.Count);
                for (int i = 0; i < LicenseUtility.PlatformLicense.Count - 1; i++)
                {
                    if (netPCMachineCodesListThatHaveBeenVerified[i] == _machineCode)
                    {
                        _exist = true;
                        break;
                    }
                }
                Debug.Log("2");
                if (!_exist)
                {
                    int firstEmptyNum = -1;
                    //找到空闲的一个授权，如果没有则直接退出让客户重新购买。
                    for (int i = 0; i < netPCMachineCodesListThatHaveBeenVerified.Length; i++)
                    {
                        if (netPCMachineCodesListThatHaveBeenVerified[i] == "")
                        {
                            firstEmptyNum = i;
                            break;
                        }
                    }
                    Debug.Log("firstEmptyNum : " + firstEmptyNum);
                    if (firstEmptyNum == -1)
                    {
                        Debug.Log("授权数量已经超过最大授权数");
                        return;
                    }

                    // The index is queued so that Update persists this slot.
                    numNeedWriteMachineCode.Add(firstEmptyNum);
                    netPCMachineCodesListThatHaveBeenVerified[firstEmptyNum] = _machineCode;
                    validLicenseCount--;
                }
                else
                {
                    Debug.Log("该机器已经注册过，不重复计数。");
                }
            }
            else
            {
                // A code not found in the table changes nothing.
                for (int i = 0; i < LicenseUtility.PlatformLicense.Count - 1; i++)
                {
                    if (netPCMachineCodesListThatHaveBeenVerified[i] == _machineCode)
                    {
                        int firstEmptyNum = i;
                        numNeedWriteMachineCode.Add(firstEmptyNum);
                        netPCMachineCodesListThatHaveBeenVerified[firstEmptyNum] = "";
                        validLicenseCount++;

                        Debug.Log("删除第" + i.ToString() + "号记录");
                        break;
                    }
                }
            }
        }

        private void WriteNetActInfo()
        {
            lock (numNeedWriteMachineCode)
            {
                Debug.Log(numNeedWriteMachineCode.Count + "项持久化数据需要被重新记录");
                // Iterates backwards so that RemoveAt does not shift entries not yet visited. An
                // index outside the table stays queued. The count is saved on every call.
                for (int i = numNeedWriteMachineCode.Count - 1; i >= 0; i--)
                {
                    if (numNeedWriteMachineCode[i] < netPCMachineCodesListThatHaveBeenVerified.Length)
                    {
                        // The key is the base key plus the index, for example PCMachineCode2,
                        // which matches the keys read in InitializeNetActInfo.
                        PlayerPrefs.SetString(PCMachineCodeBaseKey + numNeedWriteMachineCode[i], netPCMachineCodesListThatHaveBeenVerified[numNeedWriteMachineCode[i]]);
                        numNeedWriteMachineCode.RemoveAt(i);
                    }
                }
                Debug.Log("待记录持久化数据项：" + numNeedWriteMachineCode.Count);
                PlayerPrefs.SetString(ValidLicenseCountKey, EncodeUsedLicenseCount(validLicenseCount));
            }
        }
        /// <summary>
        /// Logs each PCMachineCode key with the value stored under it.
        /// </summary>
        void PrintNetActInfo()
        {
            for (int i = 0, l = LicenseUtility.PlatformLicense.Count; i < l; i++)
            {
                Debug.Log(PCMachineCodeBaseKey + i.ToString() + "：" + PlayerPrefs.GetString(PCMachineCodeBaseKey + i.ToString()));
            }
        }
    }
}
