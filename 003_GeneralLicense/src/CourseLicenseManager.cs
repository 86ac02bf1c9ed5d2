/*
 * Tracks network seats for course licenses that grant more than one seat. Awake creates two
 * folders under the persistent data path and checks that the record folder holds at least as many
 * files as the count saved in PlayerPrefs. Start writes a record for each multi-seat license that
 * has none, then loads every record file into memory. Each record is serialized to binary,
 * Base64-encoded and AES-encrypted before it is written, and reading undoes these steps in
 * reverse. The saved file count is refreshed after each new record and on quit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using GeneralLicense.Utility;
using UnityEngine.Networking;


namespace GeneralLicense
{
    public class CourseLicenseManager : MonoBehaviour
    {
        /// <summary>
        /// Points to the most recently awakened component; GetCourseLicenseForMacCode reaches the
        /// record list through it.
        /// </summary>
        public static CourseLicenseManager Instance;
        /// <summary>
        /// In-memory copies of the records read from the record folder in Start. Lookups by license
        /// ID use this list, and RecordNetActCourseInfo changes entries here before writing them
        /// back to disk.
        /// </summary>
        internal List<CourseLicVerifiedInfoRecord> courseLicVerifiedInfoRecord { get; private set; } = new List<CourseLicVerifiedInfoRecord>();
        /// <summary>
        /// Set to true after a seat is recorded or a license is removed; this class never sets it
        /// back to false.
        /// </summary>
        public bool uiNeedUpdate { get; set; }
        public Action onUpdateVerified;
        public Action<CourseLicenseModel> onImportLicense;
        DirectoryInfo dirCourseLics;
        DirectoryInfo dirNetVerifyInfoRecord;
        /// <summary>
        /// Passed to EncodeHelper for both encryption and decryption, so existing record files only
        /// decode with the same value.
        /// </summary>
        const string courseLicVerifiedInfoRecordKey = "COURSE_RECORD_AES_KEY";
        /// <summary>
        /// Number of .licni files found at the last count, loaded from the PlayerPrefs key CLNC; it
        /// stays 0 on a first run.
        /// </summary>
        int clnc;//CourseLicenseNetConnect代表课程许可证里的授权记录数
        private void Awake()
        {
            if (Instance != null)
            {
                Instance = null;
            }
            Instance = this;

            // Holds imported course license files; CheckCourseLicExist searches here.
            dirCourseLics = new DirectoryInfo(Path.Combine(Application.persistentDataPath, "CourseLics"));
            if (!dirCourseLics.Exists)
            {
                dirCourseLics.Create();
            }
            // Holds one encrypted .licni record for each multi-seat license.
            dirNetVerifyInfoRecord = new DirectoryInfo(Path.Combine(Application.persistentDataPath, "CourseLicsNetVerifyInfo"));
            if (!dirNetVerifyInfoRecord.Exists)
            {
                dirNetVerifyInfoRecord.Create();
            }
            // If the folder holds fewer files than the saved count, CheckLicense is skipped and
            // only a log is written. For example, CLNC 3 with 2 files present fails the check.
            if (CheckLicenseFileCountIsRight())
            {
                CheckLicense();
                return;
            }
            Debug.Log("许可证相关文件被人为修改或删除" );
        }

        /// <summary>
        /// On a first run the method writes CLNC as 0 and clnc stays 0, so an empty folder passes.
        /// Otherwise it passes when the file count is at least the stored value.
        /// </summary>
        private bool CheckLicenseFileCountIsRight()
        {
            if (PlayerPrefs.HasKey("CLNC"))
            {
                clnc = PlayerPrefs.GetInt("CLNC");
            }
            else
            {
                PlayerPrefs.SetInt("CLNC", 0);
            }
            if (clnc <= dirNetVerifyInfoRecord.GetFiles().Length)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the current .licni count so that the next Awake compares against the files
        /// present now.
        /// </summary>
        private void OnApplicationQuit()
        {
            UpdateCourseLicNetVerifiedFilesCount();
        }
        /// <summary>
        /// 联网获取服务器上的授权配置文件并安装
        /// </summary>
        private void CheckNetCourseLicense()
        {
            StartCoroutine(LoadNetCourseLicense(""));
        }

        IEnumerator LoadNetCourseLicense(string url)
        {
            using (UnityWebRequest uwr = UnityWebRequest.Get(url))
            {
                yield return uwr.SendWebRequest();

                if (uwr.isNetworkError || uwr.isHttpError)
                {
                    Debug.Log("授权文件加载错误：" + uwr.error);
                }
            }
        }
        void CheckLicense()
        {
            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {//webGL不支持文件读取授权文件
                var courseLicensesList = LicenseUtility.GetCourseLicense();
            }
        }

        /// <summary>
        ///  判断课程许可是否存在
        /// </summary>
        /// <param name="_licID">许可ID</param>
        /// <returns></returns>
        public bool CheckCourseLicExist(string _licID)
        {
            // Matches by substring of the file name, so an empty ID matches any file and the
            // result is true whenever the folder is not empty.
            foreach (var fi in dirCourseLics.GetFiles())
            {
                if (fi.Name.Contains(_licID))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 网络授权
        /// </summary>
        /// <param name="url"></param>
        public void ImportLicense(string url)
        {
            // Imports through LicenseUtility, writes a seat record when the license has several
            // seats, then passes the imported model to onImportLicense.
            var importedLic = LicenseUtility.ImportCourseLicense(url);

            //记录网络授权信息
            WriteCourseLicNetVerify(importedLic);
            Debug.Log(importedLic.CompanyName);
            onImportLicense.Invoke(importedLic);
        }


        /// <summary>
        /// One seat is kept aside, so the record tracks Count − 1 network seats. For example, Count
        /// 5 gives validLicCount 4 and four empty machine-code slots. A Count of 1 or less writes
        /// nothing. onUpdateVerified fires in both cases. The new file replaces any existing file
        /// with the same ID, which clears the machine codes already assigned to that ID.
        /// </summary>
        public void WriteCourseLicNetVerify(CourseLicenseModel clm)
        {
            if (clm.Count > 1)
            {
                CourseLicVerifiedInfoRecord _clvir = new CourseLicVerifiedInfoRecord();
                _clvir.licID = clm.LicID;
                _clvir.validLicCount = clm.Count - 1;
                if (_clvir.validLicCount > 0)
                {
                    _clvir.netPCMachineCodes = new string[_clvir.validLicCount];
                }
                _clvir.numNeedWriteMachineCode = new List<int>();
                if (_clvir != null)
                {
                    WriteCourseLicNetVerify(_clvir);
                }
                // Updates the saved count right after the write, so the next Awake check includes
                // the new file.
                UpdateCourseLicNetVerifiedFilesCount();

            }
            else
            {
                Debug.Log("不需要记录网络授权信息，因为授权信息只包含一个授权");
            }
            onUpdateVerified?.Invoke();
        }

        /// <summary>
        /// Counts only files with the .licni extension and stores that number under CLNC.
        /// </summary>
        private void UpdateCourseLicNetVerifiedFilesCount()
        {
            int _clnc = 0;
            foreach (var fi in dirNetVerifyInfoRecord.GetFiles())
            {
                if (fi.Extension == ".licni")
                {
                    _clnc++;
                }
            }
            PlayerPrefs.SetInt("CLNC", _clnc);
        }

        void Start()
        {
            InitializeCourseLicNetVerifyInfoRecord();
        }

        /// <summary>
        /// Missing records are written before the folder is read, so records created here are
        /// loaded in the same pass.
        /// </summary>
        private void InitializeCourseLicNetVerifyInfoRecord()
        {
            var netVerifyFIs = dirNetVerifyInfoRecord.GetFiles();

            for (int i = 0; i < LicenseUtility.CourseLicenseList.Count; i++)
            {
                if (LicenseUtility.CourseLicenseList[i].Count > 1)
                {
                    bool exist = false;
                    for (int k = 0, l = netVerifyFIs.Length; k < l; k++)
                    {
                        // Record file names are exactly the LicID followed by ".licni", which
                        // matches the name the writer uses.
                        if (LicenseUtility.CourseLicenseList[i].LicID + ".licni" == netVerifyFIs[k].Name)
                        {
                            exist = true;
                            break;
                        }
                    }
                    if (!exist)
                    {
                        WriteCourseLicNetVerify(LicenseUtility.CourseLicenseList[i]);
                    }
                }
            }
            // A file that fails to decode gives null and is left out of the list.
            foreach (var fi in dirNetVerifyInfoRecord.GetFiles())
            {
                var _clvir = GetCourseLicVerifiedInfoRecord(fi);
                if (_clvir != null)
                {
                    courseLicVerifiedInfoRecord.Add(_clvir);
                }
            }
        }


        /// <summary>
        /// Linear search by LicID. It returns null when no record was loaded for that ID, for
        /// example for a single-seat license.
        /// </summary>
        public CourseLicVerifiedInfoRecord GetCourseLicVerifiedInfoRecord(CourseLicenseModel clm)
        {
            for (int i = 0, l = courseLicVerifiedInfoRecord.Count; i < l; i++)
            {
                if (courseLicVerifiedInfoRecord[i].licID == clm.LicID)
                {
                    return courseLicVerifiedInfoRecord[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Reverses the writer: AES decrypt, then Base64 decode, then binary deserialize. Any
        /// exception along the way, such as a corrupt file or a different key, is logged and gives
        /// null.
        /// </summary>
        CourseLicVerifiedInfoRecord GetCourseLicVerifiedInfoRecord(FileInfo fi)
        {
            try
            {
                var str = File.ReadAllText(fi.FullName);
                str = EncodeHelper.AESDecrypt(str, courseLicVerifiedInfoRecordKey);

                byte[] strInBinary = Convert.FromBase64String(str);

                CourseLicVerifiedInfoRecord clvir = (CourseLicVerifiedInfoRecord)SerializeHelper.DeserializeWithBinary<CourseLicVerifiedInfoRecord>(strInBinary);

                Debug.Log(clvir.licID + "获取成功");
                Debug.Log("clvir.validLicCount : " + clvir.validLicCount);
                return clvir;
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                return null;
            }
        }
        /// <summary>
        /// 写入授权信息
        /// </summary>
        /// <param name="clvir">Clvir.</param>
        public void WriteCourseLicNetVerify(CourseLicVerifiedInfoRecord clvir)
        {
            // Serialize, Base64-encode, then encrypt. The file is named after licID with the
            // .licni extension, and an existing file is overwritten.
            byte[] clviByte = SerializeHelper.SerializeToBinary(clvir);
            string clviStrInBinary = Convert.ToBase64String(clviByte);
            string cliviStr = EncodeHelper.AES(clviStrInBinary, courseLicVerifiedInfoRecordKey);
            File.WriteAllText(Path.Combine(dirNetVerifyInfoRecord.FullName, clvir.licID + ".licni"), cliviStr);
        }



        void Update()
        {

        }


        /// <summary>
        /// An unknown ID logs and returns without setting uiNeedUpdate. With record true, a code
        /// already present is not counted twice. Otherwise the code takes the first null or empty
        /// slot, validLicCount drops by one and the file is rewritten. When no slot is free, only a
        /// log is written. With record false, only uiNeedUpdate changes. Example: slots [A, null,
        /// null] with count 2; recording B fills index 1 and the count becomes 1.
        /// </summary>
        public void RecordNetActCourseInfo(string _licID, string _macCode, bool record)
        {
            CourseLicVerifiedInfoRecord clvir = null;
            for (int i = 0, l = courseLicVerifiedInfoRecord.Count; i < l; i++)
            {
                if (courseLicVerifiedInfoRecord[i].licID == _licID)
                {
                    clvir = courseLicVerifiedInfoRecord[i];
                    break;
                }
            }
            if (clvir == null)
            {
                Debug.Log("不存在对应的课程许可证信息记录:" + _licID);
                return;
            }
            if (record)
            {
                bool _exist = false;

                for (int k = 0, l = clvir.netPCMachineCodes.Length; k < l; k++)
                {
                    if (clvir.netPCMachineCodes[k] == _macCode)
                    {
                        _exist = true;
                        break;
                    }
                }

                if (!_exist)
                {
                    int firstEmptyNum = -1;
                    for (int k = 0, l = clvir.netPCMachineCodes.Length; k < l; k++)
                    {
                        if (string.IsNullOrEmpty(clvir.netPCMachineCodes[k]))
                        {
                            firstEmptyNum = k;
                            break;
                        }
                    }
                    if (firstEmptyNum == -1)
                    {
                        Debug.Log("授权数量已经超过最大授权数");
                    }
                    else
                    {
                        clvir.netPCMachineCodes[firstEmptyNum] = _macCode;
                        clvir.validLicCount--;
                        WriteCourseLicNetVerify(clvir);
                    }
                }
                else
                {
                    Debug.Log("该机器已经注册过，不重复计数。");
                }
            }
            uiNeedUpdate = true;
        }

        /// <summary>
        /// Builds a one-seat copy of the license for the given machine. FirstTime is now and
        /// ExpireTime is now plus DaysCount, so DaysCount 30 expires 30 days after the call. No
        /// seat is consumed here. An unknown ID or no free seats returns a model with default
        /// fields.
        /// </summary>
        public CourseLicenseModel GetCourseLicenseForMacCode(string _licID, string _machineCode)
        {
            CourseLicenseModel clm = new CourseLicenseModel();
            for (int i = 0, l = LicenseUtility.CourseLicenseList.Count; i < l; i++)
            {
                if (LicenseUtility.CourseLicenseList[i].LicID == _licID)//实际上如果在CheckCourseLicense方法中已经验证过许可证准确存在的情况下这里应该不会有问题
                {
                    // The seat check reads the in-memory record; a validLicCount of 0 leads to the
                    // else branch and the default model.
                    if (Instance.GetCourseLicVerifiedInfoRecord(LicenseUtility.CourseLicenseList[i]).validLicCount > 0)
                    {

                        var existCLM = LicenseUtility.CourseLicenseList[i];
                        clm.CompanyName = existCLM.CompanyName;
                        clm.Count = 1;
                        clm.CustomMachineCode = _machineCode;
                        clm.DaysCount = existCLM.DaysCount;
                        clm.FirstTime = DateTime.Now;
                        clm.CustomRole = existCLM.CustomRole;
                        clm.ExpireTime = clm.FirstTime.AddDays(clm.DaysCount);
                        clm.LastUseTime = DateTime.Now;
                        clm.LicID = _licID;
                        clm.VerifyCoursesList = existCLM.VerifyCoursesList;
                    }
                    else
                    {
                        Debug.Log("已经没有可用的证书了");
                    }
                    // Stops at the first license whose ID matches.
                    break;
                }
            }
            return clm;
        }
        /// <summary>
        /// 解除授权
        /// </summary>
        /// <param name="clm"></param>
        public void RemoveLicense(CourseLicenseModel clm)
        {
            // Deletes by ID through LicenseUtility. The .licni record and the in-memory entry stay
            // as they are.
            LicenseUtility.DeleteCourseLicense(clm.LicID);
            uiNeedUpdate = true;
        }
    }
}
