/*
 * Static helpers for a Unity app: random strings and shuffles, MD5/SHA-256 hex digests, a hex text
 * codec, Unix time stamps and duration text, a ray–plane intersection, renderer bounds, file and
 * clipboard output, and resolving resource urls. GetTotalUrl runs the url through ReplaceISVR,
 * then ReplacePlatformTagIfBeingBundleSrc, and finally prefixes local paths with a platform data
 * folder. Bundle urls are recognised by SourceType_SP tags: GetStandardBundleTypeTag looks for a
 * tag anywhere in the url, and IsBundleSrcTagUrl looks for one at its end. Tag-ended urls gain an
 * OS folder and extension; other tagged urls have their OS folder swapped to
 * SystemSetting.curOSNum, or removed by the thumbnail, config, media and assembly getters.
 * UnzipBindingSrcPackage is a coroutine that extracts a package and reports the path of its .bind
 * file.
 */
using System.Collections;
using System;
using System.IO;

using Ionic.Zip;
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace NorriVan
{
    /// <summary>
    /// 通用方法类
    /// </summary>
    public class GeneralUtility
    {
        /// <summary>
        /// 生成随机字符串
        /// </summary>
        /// <param name="length"></param>
        /// <param name="includeNumbers"></param>
        /// <returns></returns>
        public static string GenerateRandomString(int length, bool includeNumbers = false)
        {
            // A length of 0 returns an empty string, and a negative length makes the StringBuilder
            // constructor throw ArgumentOutOfRangeException before any character is drawn.
            StringBuilder sb = new StringBuilder(length);
            string letters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz";
            const string numbers = "23456789"; // 注意：使用不容混淆的数字2到9（去除0,1，避免混淆）  
            if (includeNumbers)
            {
                // 如果需要的话，可以将数字加入到字母表中  
                letters += numbers;
            }
            // The generator is created on each call and characters are drawn independently, so a
            // result may repeat characters.
            System.Random random = new System.Random();
            for (int i = 0; i < length; i++)
            {
                // Random.Next(n) returns 0 to n-1, so the index always falls inside the pool.
                sb.Append(letters[random.Next(letters.Length)]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 计算点（point,以direct为发射射线）与平面(normal,planePoint)的交点
        /// </summary>
        /// <param name="point"></param>
        /// <param name="direct"></param>
        /// <param name="normal"></param>
        /// <param name="planePoint"></param>
        /// <returns></returns>
        public static Vector3 GetIntersectWithLineAndPlane(Vector3 point, Vector3 direct, Vector3 planeNormal, Vector3 planePoint)
        {
            // dis is the signed distance along the unit direction: for point (0,5,0), direct
            // (0,-2,0), normal (0,1,0) and planePoint at the origin it is -5 / -1 = 5. A direction
            // parallel to the plane makes the divisor 0, and float division then gives infinite or
            // NaN components.
            float dis = Vector3.Dot(planePoint - point, planeNormal) / Vector3.Dot(direct.normalized, planeNormal);
            // Continuing the example, (0,-1,0) * 5 + (0,5,0) = (0,0,0). A negative dis puts the
            // result behind point, and it is returned the same way.
            Vector3 pointInTable_v3 = direct.normalized * dis + point;
            return pointInTable_v3;

        }

        /// <summary>
        /// 判断字串是否http路径
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool IsHttpUrl(string url)
        {
            // The prefixes are compared case-sensitively, so "HTTP:" is not matched; a null url
            // throws.
            if (url.StartsWith("http:") || url.StartsWith("https:"))
            {
                return true;
            }
            else if (url.StartsWith("tfexe:") || url.StartsWith("isvr:") || url.StartsWith("wsvr:") || url.StartsWith("spvr:"))
            {
                // These custom schemes count as web urls too, so GetTotalUrl returns them without
                // adding a local folder in front.
                return true;
            }
            return false;
        }

        /// <summary>
        /// 变型
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string UrlEncode(string str)
        {
            StringBuilder strBuilder = new StringBuilder();
            // Every byte is escaped, letters and digits included, so "ab" becomes "%61%62", three
            // characters per UTF-8 byte. UrlDecode cannot read this form.
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each UTF-8 byte is written as "%" plus two lowercase hex digits. For example,
                // 0x41 gives "%41" and 0x0A gives "%0a".
                strBuilder.Append("%" + bytes[i].ToString("x2"));
            }
            return strBuilder.ToString();
        }
        /// <summary>
        /// 变型
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string UrlEncode2(string str)
        {
            StringBuilder strBuilder = new StringBuilder();
            // The output is plain hex with two characters per byte and no separators, which is the
            // only form UrlDecode reads: "AB" becomes "4142".
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            for (int i = 0; i < bytes.Length; i++)
            {
                // Two hex digits a byte, as UrlDecode reads them: 0x0A gives "0a" and 0xE4 gives
                // "e4".
                strBuilder.Append(bytes[i].ToString("x2"));
            }
            return strBuilder.ToString();
        }
        /// <summary>
        /// 变型
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string UrlDecode(string str)
        {
            char[] strArr = str.ToCharArray();
            // The byte count is the character count halved and rounded down, so an odd trailing
            // character is ignored: "41424" gives the two bytes of "AB".
            byte[] bytes = new byte[strArr.Length / 2];
            for (int i = 0, j = 0; i < bytes.Length; i++)
            {
                // HexNumber accepts digits of either case; any other character, such as a '%' from
                // UrlEncode, makes byte.Parse throw FormatException.
                bytes[i] = byte.Parse(strArr[j] + "" + strArr[j + 1], System.Globalization.NumberStyles.HexNumber);
                j += 2;
            }
            // Byte sequences that are not valid UTF-8 come out as replacement characters, not as
            // an error.
            str = System.Text.Encoding.UTF8.GetString(bytes);
            return str;
        }

        /// <summary>
        /// md5加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GenerateMD5Hash(string str)
        {
            // Gives the 16-byte MD5 as 32 lower-case hex characters; it matches ComputeMd5 except
            // for letter case.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] abt = Encoding.UTF8.GetBytes(str);

            abt = md5.ComputeHash(abt);
            string sTemp = "";
            foreach (byte b in abt)
            {
                // Runs 16 times, appending two characters per digest byte.
                sTemp += (b.ToString("x2"));
            }
            return sTemp;
        }
        /// <summary>
        ///  计算内容md5码.大写
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ComputeMd5(string input)
        {
            // "X2" gives upper-case hex, so the result is 32 characters such as "0A1B…"; a null
            // input makes GetBytes throw before hashing.
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// md5生成16进制字符串.大写
        /// 另注意，在项目早期有使用 ToUpper 方法转大写，就不要在重复转大写了
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string CalculateMD5(byte[] bytes)
        {
            // Same formatting as ComputeMd5 but hashes raw bytes, so
            // CalculateMD5(Encoding.UTF8.GetBytes(s)) equals ComputeMd5(s).
            using (MD5 md5 = MD5.Create())
            {
                byte[] hashBytes = md5.ComputeHash(bytes);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        #region 防止一些遍历手段下载，在打包版本是对 url 进行md5转大写码
        /// <summary>
        ///  计算内容md5码.大写
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ComputeMd5ToUpper(string input)
        {
            // ComputeMd5 already writes upper-case hex, so ToUpper leaves the text unchanged and
            // both methods return the same string.
            return ComputeMd5(input).ToUpper();
        }
        #endregion

        #region 防止一些遍历手段下载，在打包版本是对 url 进行 sha256 转大写码
        /// <summary>
        /// utility.ComputeSHA256ToUpper(url);
        /// </summary>
        public static string ComputeSHA256ToUpper(string input)
        {
            // Sha256Encrypt returns lower-case hex, and ToUpper turns it into the 64-character
            // upper-case form.
            return Sha256Encrypt(input).ToUpper();
        }

        /// <summary>
        /// The 32-byte SHA-256 digest is written as 64 lower-case hex characters.
        /// </summary>
        public static string Sha256Encrypt(string input)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = sha256.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }
        #endregion

        /// <summary>
        /// 生成随机数列排序，长度为X，值为 1 to X, 无重复
        /// </summary>
        /// <param name="X"></param>
        /// <returns></returns>
        public static int[] ShuffleNumbers(int X)
        {
            // Zero or negative sizes give null rather than an empty array, so callers need a null
            // check.
            if (X <= 0)
            {
                return null;
            }
            // 创建一个长度为X的数组，并初始化为从1到X的数字
            int[] numbers = new int[X];
            for (int i = 0; i < X; i++)
            {
                numbers[i] = i + 1; // 数字从1开始，而不是0
            }

            // 使用Fisher-Yates算法进行洗牌
            for (int i = X - 1; i > 0; i--)
            {
                // Range(int, int) excludes its maximum, so j runs from 0 to i. Allowing j == i
                // lets an element keep its place, which Fisher–Yates needs for every order to be
                // equally likely. For X = 3, i = 2 picks from {0,1,2} and i = 1 picks from {0,1}.
                int j = UnityEngine.Random.Range(0, i + 1);
                // 交换numbers[i]和numbers[j]
                (numbers[i], numbers[j]) = (numbers[j], numbers[i]);
            }

            // The result holds each value from 1 to X exactly once, in shuffled order.
            return numbers;
        }

        /// <summary>
        /// 计算包括子包的包体字节总量
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="excludeExtention"></param>
        /// <returns></returns>
        public static int GetFolderSize(string folderPath, string excludeExtention = "")
        {
            // The total is kept as an int, and each file's long length is cast to int before it is
            // added.
            int size = 0;
            DirectoryInfo di = new DirectoryInfo(folderPath);
            // Subfolders are counted first, by recursion. Each recursive call gets "" as the
            // exclusion, so a named extension is skipped only in the top folder. Because
            // FileInfo.Extension is "" for a file without an extension, such files are skipped at
            // every depth.
            DirectoryInfo[] childDirs = di.GetDirectories();
            foreach (DirectoryInfo childDir in childDirs)
            {
                //子包必须采用ab包形式，否则无法做到动态解析
                size += GetFolderSize(childDir.FullName, "");
            }

            FileInfo[] files = di.GetFiles();
            foreach (FileInfo file in files)
            {
                // Extension includes the leading dot and is compared exactly, so ".meta" excludes
                // "a.meta" but "meta" or ".META" does not.
                if (file.Extension != excludeExtention)
                {
                    int fileBytes = (int)file.Length;
                    size = size + fileBytes;
                }
            }

            return size;
        }

        /// <summary>
        /// 解压并检索出 MainFileFullPath，供后续做处理
        /// </summary>
        /// <param name="packageFullUrl">zip包的绝对url</param>
        /// <param name="targetDirPath"></param>
        /// <returns></returns>
        public static IEnumerator UnzipBindingSrcPackage(string packageFullUrl, string targetDirPath, Action<string> doneActionWithMainFileFullPath, Action<string> failAction)
        {
            // The target folder is created before extraction and is later scanned for the .bind
            // file, so extraction and scanning use the same folder.
            DirectoryInfo di = new DirectoryInfo(targetDirPath);
            if (!di.Exists)
            {
                di.Create();
            }
            // This stays empty until a .bind file is found; without one failAction reports the
            // missing licence instead of passing the folder on as if it were the file.
            string mainFileUrl = "";
            try
            {
                // The full path gets a trailing separator so the StartsWith test below cannot
                // accept a sibling folder whose name merely begins with the target's, such as
                // "target2" for "target".
                string baseFullPath = Path.GetFullPath(targetDirPath);
                if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFullPath += Path.DirectorySeparatorChar;
                }
                // A missing or unreadable archive makes ZipFile.Read throw, and the catch below
                // reports it through failAction.
                using (ZipFile zip = ZipFile.Read(packageFullUrl))
                {
                    if (zip != null && zip.Count > 0)
                    {
                        foreach (var zipEntry in zip)
                        {
                            //只解压落在目标目录内的条目
                            string entryFullPath = Path.GetFullPath(Path.Combine(baseFullPath, zipEntry.FileName));
                            if (!entryFullPath.StartsWith(baseFullPath, StringComparison.Ordinal))
                            {
                                continue;
                            }
                            // The entry is written under targetDirPath with its stored relative
                            // path, replacing any existing file.
                            zipEntry.Extract(targetDirPath, ExtractExistingFileAction.OverwriteSilently);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The message text is prefixed to the exception message. yield break then ends the
                // coroutine, so doneActionWithMainFileFullPath is not called.
                failAction?.Invoke("导入解压失败。" + ex.Message);
                yield break;
            }
            // C# forbids yield return inside a try block that has a catch, so the first pause
            // comes after it; the scan waits one frame after extraction.
            yield return 0;
            //主文件（带bind扩展名，内含到主资源包目录的相对路径）检索
            FileInfo[] fArr = di.GetFiles();
            if (fArr != null && fArr.Length > 0)
            {
                for (int i = 0; i < fArr.Length; i++)
                {
                    if (fArr[i].Extension == ".bind")
                    {
                        // The path is built from targetDirPath as passed in, not from the full
                        // path, so a relative target gives a relative result.
                        mainFileUrl = Path.Combine(targetDirPath, fArr[i].Name);
                        break;
                    }
                }
            }
            if (!string.IsNullOrEmpty(mainFileUrl))
            {
                // Backslashes become forward slashes, so the callback always receives
                // '/'-separated paths.
                mainFileUrl = mainFileUrl.Replace("\\", "/");
                doneActionWithMainFileFullPath?.Invoke(mainFileUrl);
            }
            else
            {
                failAction?.Invoke("资源包证书不存在。");
            }

            // A last pause after a callback has been invoked; the coroutine ends after it.
            yield return 0;
        }

        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns></returns>
        public static long GetTimeStamp()
        {
            // Returns whole seconds since 1970. Convert.ToInt64 rounds to the nearest value with
            // ties to even, so 12.5 s gives 12 and 13.5 s gives 14, whereas GetLongTimeStamp
            // truncates.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
        }

        /// <summary>
        /// 时间戳起点（1970-01-01 UTC）
        /// </summary>
        private static DateTime timeStampStartTime = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Returns milliseconds since 1970 UTC; the cast drops the fractional part.
        /// </summary>
        public static long GetLongTimeStamp()
        {
            return (long)(DateTime.UtcNow - timeStampStartTime).TotalMilliseconds;
        }
        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns></returns>
        public static long GetLongTimeStamp(System.DateTime dateTime)
        {
            // DateTime subtraction ignores Kind, so a local-time argument is measured as if it
            // were UTC. Moments before 1970 give negative values.
            return (long)(dateTime - timeStampStartTime).TotalMilliseconds;
        }


        /// <summary>
        /// 时长（整数秒）转换成时分秒格式
        /// </summary>
        /// <param name="_duration"></param>
        /// <returns></returns>
        public static string ParseDurationToHMS(float _duration)
        {
            // For 3725.9 s the hours are (int)1.03 = 1, giving "01". Hours are not wrapped, so
            // 360000 s gives "100".
            string strH = ((int)(_duration / 3600)).ToString("00");
            // (int)(3725.9 / 60) = 62 and 62 % 60 = 2 gives "02"; the seconds are (int)(3725.9 %
            // 60) = (int)5.9 = 5, so the result is "01:02:05".
            string strM = ((int)(_duration / 60) % 60).ToString("00");
            string strS = ((int)(_duration % 60)).ToString("00");
            return strH + ":" + strM + ":" + strS;
        }

        /// <summary>
        /// 输入时间戳，返回 HH:mm:ss 格式
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static string ConvertLongTimeStampToTime(long timestamp)
        {
            // Only the UTC time of day is kept: 3,723,000 ms gives "01:02:03", and 90,000,000 ms
            // (25 hours) gives "01:00:00".
            return timeStampStartTime.AddMilliseconds(timestamp).ToString($"HH:mm:ss");
        }


        /// <summary>
        /// 根据目前项目第二版定义的 url 构成，拼接完整路径
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetTotalUrl(string urlTemp, bool localFileInStreamingAssetsFolder = true)
        {
            //事先声明：这里设计本来就是不提供打开上层目录、网络磁盘目录文件的功能
            urlTemp = GeneralUtility.ReplaceISVR(urlTemp);

            //将 [GTF], [IANI], [STRUCT] 等关键字转system目标url                
            urlTemp = ReplacePlatformTagIfBeingBundleSrc(urlTemp);

            //如果是http或exe指令路径，则原样返回
            if (!GeneralUtility.IsHttpUrl(urlTemp))
            {
                // The url reaches this switch only after ReplaceISVR, so a server-rooted url
                // already starts with the server root and usually skips it.
                // localFileInStreamingAssetsFolder picks streamingAssetsPath or persistentDataPath
                // as the prefix. Path.Combine returns its second argument unchanged when that
                // argument is rooted.
                switch (Application.platform)
                {
                    // Only paths starting with "/storage/emulated/" are exempt by name. Any other
                    // rooted path such as "/sdcard/a.png" still survives, because Path.Combine
                    // keeps rooted second arguments.
                    case RuntimePlatform.Android:
                        //4.4.5 为自包含机型，放弃 detectPlatform == DetectPlatform.MeiZu_MX5 特例
                        if (!urlTemp.StartsWith("/storage/emulated/"))
                        {
                            if (localFileInStreamingAssetsFolder)
                                urlTemp = System.IO.Path.Combine(Application.streamingAssetsPath, urlTemp);
                            else
                                urlTemp = System.IO.Path.Combine(Application.persistentDataPath, urlTemp);
                        }
                        break;
                    // A colon marks the url as already absolute; "a/b.png" becomes
                    // streamingAssetsPath combined with "a/b.png".
                    case RuntimePlatform.WebGLPlayer:
                        //文件地址不含 : 时，采用前置拼接StreamingAssets路径，否则认为是个绝对地址
                        if (!urlTemp.Contains(":"))
                        {
                            if (localFileInStreamingAssetsFolder)
                                urlTemp = System.IO.Path.Combine(Application.streamingAssetsPath, urlTemp);
                            else
                                urlTemp = System.IO.Path.Combine(Application.persistentDataPath, urlTemp);
                        }
                        break;
                    // On these platforms a leading '/' marks an absolute path, so "/Users/x/a.png"
                    // is kept and "a.png" gets the folder prefix.
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.IPhonePlayer:
                    case RuntimePlatform.LinuxPlayer:
                        //文件地址不以 / 开头时，采用前置拼接StreamingAssets路径，否则认为是个绝对地址
                        if (!urlTemp.StartsWith("/"))
                        {
                            if (localFileInStreamingAssetsFolder)
                                urlTemp = System.IO.Path.Combine(Application.streamingAssetsPath, urlTemp);
                            else
                                urlTemp = System.IO.Path.Combine(Application.persistentDataPath, urlTemp);
                        }
                        break;
                    // A drive letter such as "D:/res/a.png" contains a colon and is kept; a
                    // relative path gets the folder prefix.
                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor:
                        //文件地址不含 : 时，采用前置拼接StreamingAssets路径，否则认为是个绝对地址
                        if (!urlTemp.Contains(":"))
                        {
                            if (localFileInStreamingAssetsFolder)
                                urlTemp = System.IO.Path.Combine(Application.streamingAssetsPath, urlTemp);
                            else
                                urlTemp = System.IO.Path.Combine(Application.persistentDataPath, urlTemp);
                        }
                        break;
                    // Any other platform uses the same colon rule as Windows.
                    default:
                        if (!urlTemp.Contains(":"))
                        {
                            if (localFileInStreamingAssetsFolder)
                                urlTemp = System.IO.Path.Combine(Application.streamingAssetsPath, urlTemp);
                            else
                                urlTemp = System.IO.Path.Combine(Application.persistentDataPath, urlTemp);
                        }
                        break;
                }
            }
            // Web and custom-scheme urls come back after only the ISVR and platform-tag rewrites.
            return urlTemp;
        }

        /// <summary>
        /// 判断当前url对应的资源，在当前操作系统是否支持加载
        /// </summary>
        /// <param name="_srcTargetOS"></param>
        /// <returns></returns>
        public static bool ISSourceSupportCurOS(string _srcTargetOS)
        {
            // _srcTargetOS is read as one flag character per OS, indexed by the integer value of
            // curOSNum. For "1101" and an OS value of 2, the flag is '0', so the result is false.
            // A string too short to reach that index also gives false.
            if (_srcTargetOS.Length > (int)SystemSetting.curOSNum && _srcTargetOS[(int)SystemSetting.curOSNum] != '0')
                return true;//支持当前操作系统
            return false;
        }
        #region 证书解析
        /// <summary>
        /// 从证书目录中，获取包资源根目录全路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetBundleSrcRootFolderPath(string urlTemp)
        {
            // Returns the folder two levels up from the file, so "/pkg/bind/x.bind" gives the full
            // path of "/pkg". For a file directly in a root folder, Directory.Parent is null and
            // reading FullName throws.
            return (new FileInfo(urlTemp.Replace("\\", "/"))).Directory.Parent.FullName;
        }

        /// <summary>
        /// 移除 url 中的 当前操作系统名
        /// </summary>
        /// <param name="url"></param>
        /// <param name="srcType"></param>
        /// <returns></returns>
        static string RemoveOSNameInBundleSrcUrl(string url, string srcType)
        {
            // The OS names are tried in a fixed order and only the first one found is removed. The
            // match ignores case, so srcType + "/android/" is also stripped, leaving srcType +
            // "/". Replace rewrites every occurrence of that first match.
            string osstr = srcType + "/WebGL/";
            //浏览器对大小写不敏感，这里也需要对应
            if (url.Contains(osstr, StringComparison.OrdinalIgnoreCase))
                return url.Replace(osstr, srcType + "/", StringComparison.OrdinalIgnoreCase);

            osstr = srcType + "/Android/";
            //浏览器对大小写不敏感，这里也需要对应
            if (url.Contains(osstr, StringComparison.OrdinalIgnoreCase))
                return url.Replace(osstr, srcType + "/", StringComparison.OrdinalIgnoreCase);

            osstr = srcType + "/Windows/";
            //浏览器对大小写不敏感，这里也需要对应
            if (url.Contains(osstr, StringComparison.OrdinalIgnoreCase))
                return url.Replace(osstr, srcType + "/", StringComparison.OrdinalIgnoreCase);

            osstr = srcType + "/IOS/";
            //浏览器对大小写不敏感，这里也需要对应
            if (url.Contains(osstr, StringComparison.OrdinalIgnoreCase))
                return url.Replace(osstr, srcType + "/", StringComparison.OrdinalIgnoreCase);

            osstr = srcType + "/Linux/";
            //浏览器对大小写不敏感，这里也需要对应
            if (url.Contains(osstr, StringComparison.OrdinalIgnoreCase))
                return url.Replace(osstr, srcType + "/", StringComparison.OrdinalIgnoreCase);

            osstr = srcType + "/MacOS/";
            //浏览器对大小写不敏感，这里也需要对应
            if (url.Contains(osstr, StringComparison.OrdinalIgnoreCase))
                return url.Replace(osstr, srcType + "/", StringComparison.OrdinalIgnoreCase);

            return url;
        }
        /// <summary>
        /// 从证书目录中，获取缩略图 url
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetBundleSrcThumbnailUrlFromTagPlatformUrl(string urlTemp)
        {
            // Separators are normalised first, so all later Contains, EndsWith and Replace checks
            // see only '/'.
            string result = urlTemp.Replace("\\", "/");

            // A url ending in a tag is expanded to its OS folder and file name; a url with the tag
            // in the middle goes to the switch below.
            if (IsBundleSrcTagUrl(result))
            {
                result = LinkSuffixForBundleSrcTagUrl(result);
            }
            else
            {
                //不带操作系统标记，说明要进行包分操作系统

                var srcType = GetStandardBundleTypeTag(result);
                // Every tagged case only strips the OS folder; the case comes from the first tag
                // GetStandardBundleTypeTag finds.
                switch (srcType)
                {
                    case SourceType_SP.Struct:
                        {
                            //出于浏览器大小写不敏感，这种地方可能不兼容
                            result = RemoveOSNameInBundleSrcUrl(result, srcType);
                            break;
                        }
                    case SourceType_SP.Iani:
                        {
                            //出于浏览器大小写不敏感，这种地方可能不兼容
                            result = RemoveOSNameInBundleSrcUrl(result, srcType);
                            break;
                        }
                    case SourceType_SP.Sani:
                        {
                            //出于浏览器大小写不敏感，这种地方可能不兼容
                            result = RemoveOSNameInBundleSrcUrl(result, srcType);
                            break;
                        }
                    case SourceType_SP.Tfw:
                        {
                            //出于浏览器大小写不敏感，这种地方可能不兼容
                            result = RemoveOSNameInBundleSrcUrl(result, srcType);
                            break;
                        }
                    case SourceType_SP.Gtf:
                        {
                            //出于浏览器大小写不敏感，这种地方可能不兼容
                            result = RemoveOSNameInBundleSrcUrl(result, srcType);
                            break;
                        }
                    case SourceType_SP.Cuso:
                        {
                            //出于浏览器大小写不敏感，这种地方可能不兼容
                            result = RemoveOSNameInBundleSrcUrl(result, srcType);
                            break;
                        }
                    case SourceType_SP.Cuss:
                        {
                            //出于浏览器大小写不敏感，这种地方可能不兼容
                            result = RemoveOSNameInBundleSrcUrl(result, srcType);
                            break;
                        }
                    case SourceType_SP.Kmap:
                        {
                            //出于浏览器大小写不敏感，这种地方可能不兼容
                            result = RemoveOSNameInBundleSrcUrl(result, srcType);
                            break;
                        }
                    case SourceType_SP.Cms:
                        {
                            //出于浏览器大小写不敏感，这种地方可能不兼容
                            result = RemoveOSNameInBundleSrcUrl(result, srcType);
                            break;
                        }
                    case SourceType_SP.Cab:
                        {
                            //出于浏览器大小写不敏感，这种地方可能不兼容
                            result = RemoveOSNameInBundleSrcUrl(result, srcType);
                            break;
                        }
                    default:
                        {
                            // The default branch is reached when no tag was found, and
                            // ReplacePlatformTagIfBeingBundleSrc then returns the url unchanged.
                            result = ReplacePlatformTagIfBeingBundleSrc(result);
                            break;
                        }
                }
            }
            return result;
        }

        /// <summary>
        /// 从证书目录中，获取配置文件 url
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetBundleSrcConfigUrlFromTagPlatformUrl(string urlTemp)
        {
            // Unlike the thumbnail getter, a url ending in a tag is not expanded here; it only has
            // any OS folder stripped after its separators are normalised.
            string result = urlTemp.Replace("\\", "/");
            var srcType = GetStandardBundleTypeTag(result);
            switch (srcType)
            {
                case SourceType_SP.Struct:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        result = RemoveOSNameInBundleSrcUrl(result, srcType);
                        break;
                    }
                case SourceType_SP.Iani:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        result = RemoveOSNameInBundleSrcUrl(result, srcType);
                        break;
                    }
                case SourceType_SP.Sani:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        result = RemoveOSNameInBundleSrcUrl(result, srcType);
                        break;
                    }
                case SourceType_SP.Tfw:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        result = RemoveOSNameInBundleSrcUrl(result, srcType);
                        break;
                    }
                case SourceType_SP.Gtf:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        result = RemoveOSNameInBundleSrcUrl(result, srcType);
                        break;
                    }
                case SourceType_SP.Cuso:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        result = RemoveOSNameInBundleSrcUrl(result, srcType);
                        break;
                    }
                case SourceType_SP.Cuss:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        result = RemoveOSNameInBundleSrcUrl(result, srcType);
                        break;
                    }
                case SourceType_SP.Kmap:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        result = RemoveOSNameInBundleSrcUrl(result, srcType);
                        break;
                    }
                case SourceType_SP.Cms:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        result = RemoveOSNameInBundleSrcUrl(result, srcType);
                        break;
                    }
                case SourceType_SP.Cab:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        result = RemoveOSNameInBundleSrcUrl(result, srcType);
                        break;
                    }
                default:
                    {
                        result = ReplacePlatformTagIfBeingBundleSrc(result);
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// 判断当前平台版本是否不低于指定版本（格式 x.y.z）
        /// </summary>
        /// <param name="editorVersion"></param>
        /// <returns></returns>
        public static bool PlatformVersionIsHigherThanVersion(string editorVersion)
        {
            // Only an "x.y.z" string is compared, part by part, against SystemSetting.versionL1,
            // versionL2 and versionL3. For a platform version of 2.3.1: "1.9.9" gives true,
            // "2.3.0" gives true, "2.4.0" gives false, and "2.x.0" gives false because a part does
            // not parse.
            string[] levels = editorVersion.Split('.');
            if (levels.Length == 3)
            {
                int level = 0;
                if (!int.TryParse(levels[0], out level))
                {
                    return false;
                }
                if (level > SystemSetting.versionL1)
                {
                    return false;
                }
                if (level < SystemSetting.versionL1)
                {
                    return true;
                }
                if (!int.TryParse(levels[1], out level))
                {
                    return false;
                }
                if (level > SystemSetting.versionL2)
                {
                    return false;
                }
                if (level < SystemSetting.versionL2)
                {
                    return true;
                }
                if (!int.TryParse(levels[2], out level))
                {
                    return false;
                }
                if (level > SystemSetting.versionL3)
                {
                    return false;
                }
            }
            // Equal versions give true. So does any string that does not split into exactly three
            // parts, such as "2.3" or "".
            return true;
        }

        /// <summary>
        /// 获取 _extMediaUrl 在 bundleUrlTemp 中的绝对路径。拥护 SystemSetting.curOSNum 中 .OS_FULL 标记
        /// </summary>
        /// <param name="bundleUrlTemp"></param>
        /// <param name="_extMediaUrl"></param>
        /// <returns></returns>
        public static string GetBundleSrcExtMediaUrlFromTagPlatformUrl(string bundleUrlTemp, string _extMediaUrl)
        {
            // The bundle url is normalised to '/' and its OS folder stripped before the media path
            // is attached to its folder.
            string urlTemp = bundleUrlTemp.Replace("\\", "/");
            var srcType= GetStandardBundleTypeTag(urlTemp);
            switch (srcType)
            {
                case SourceType_SP.Struct:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        urlTemp = RemoveOSNameInBundleSrcUrl(urlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Iani:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        urlTemp = RemoveOSNameInBundleSrcUrl(urlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Sani:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        urlTemp = RemoveOSNameInBundleSrcUrl(urlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Tfw:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        urlTemp = RemoveOSNameInBundleSrcUrl(urlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Gtf:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        urlTemp = RemoveOSNameInBundleSrcUrl(urlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Cuso:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        urlTemp = RemoveOSNameInBundleSrcUrl(urlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Cuss:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        urlTemp = RemoveOSNameInBundleSrcUrl(urlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Kmap:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        urlTemp = RemoveOSNameInBundleSrcUrl(urlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Cms:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        urlTemp = RemoveOSNameInBundleSrcUrl(urlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Cab:
                    {
                        //出于浏览器大小写不敏感，这种地方可能不兼容
                        urlTemp = RemoveOSNameInBundleSrcUrl(urlTemp, srcType);
                        break;
                    }
                default:
                    {
                        urlTemp = ReplacePlatformTagIfBeingBundleSrc(urlTemp);
                        break;
                    }
            }
            // _extMediaUrl is resolved against the folder of the bundle url, so ".../x.cfg" with
            // "media/a.mp4" gives ".../media/a.mp4". A rooted _extMediaUrl is returned as it is by
            // Path.Combine.
            return Path.Combine(Path.GetDirectoryName(urlTemp), _extMediaUrl);
        }

        /// <summary>
        /// 获取程序集url 在 绝对url中的绝对 url，拥护 SystemSetting.curOSNum 中 .OS_FULL 标记
        /// </summary>
        /// <param name="urlTemp">配置文件绝对url</param>
        /// <returns></returns>
        public static string GetBundleSrcAssemblyUrlFromTagPlatformUrl(string urlTemp)
        {
            // After the OS folder is stripped, the bundle extension is swapped for "Dll.bytes", so
            // "dir/model.struct" becomes "dir/modelDll.bytes".
            string path = urlTemp.Replace("\\", "/");
            var srcType = GetStandardBundleTypeTag(path);
            switch (srcType)
            {
                case SourceType_SP.Struct:
                    {
                        path = RemoveOSNameInBundleSrcUrl(path, srcType);
                        // Replace is case-sensitive and rewrites every occurrence, so ".STRUCT" is
                        // left as it is.
                        path = path.Replace(".struct", "Dll.bytes");
                        break;
                    }
                case SourceType_SP.Iani:
                    {
                        path = RemoveOSNameInBundleSrcUrl(path, srcType);
                        path = path.Replace(".iani", "Dll.bytes");
                        break;
                    }
                case SourceType_SP.Sani:
                    {
                        path = RemoveOSNameInBundleSrcUrl(path, srcType);
                        path = path.Replace(".sani", "Dll.bytes");
                        break;
                    }
                case SourceType_SP.Tfw:
                    {
                        path = RemoveOSNameInBundleSrcUrl(path, srcType);
                        path = path.Replace(".tfw", "Dll.bytes");
                        break;
                    }
                case SourceType_SP.Gtf:
                    {
                        path = RemoveOSNameInBundleSrcUrl(path, srcType);
                        path = path.Replace(".gtf", "Dll.bytes");
                        break;
                    }
                case SourceType_SP.Cuso:
                    {
                        path = RemoveOSNameInBundleSrcUrl(path, srcType);
                        path = path.Replace(".cuso", "Dll.bytes");
                        break;
                    }
                case SourceType_SP.Cuss:
                    {
                        path = RemoveOSNameInBundleSrcUrl(path, srcType);
                        path = path.Replace(".cuss", "Dll.bytes");
                        break;
                    }
                case SourceType_SP.Kmap:
                    {
                        path = RemoveOSNameInBundleSrcUrl(path, srcType);
                        path = path.Replace(".kmap", "Dll.bytes");
                        break;
                    }
                case SourceType_SP.Cms:
                    {
                        path = RemoveOSNameInBundleSrcUrl(path, srcType);
                        path = path.Replace(".cms", "Dll.bytes");
                        break;
                    }
                case SourceType_SP.Cab:
                    {
                        path = RemoveOSNameInBundleSrcUrl(path, srcType);
                        path = path.Replace(".cab", "Dll.bytes");
                        break;
                    }
            }
            // With no switch default, a url without a tag comes back with only its separators
            // normalised.
            return path;
        }
        /// <summary>
        /// 包资源证书中，将包标记 [] 或 #OS 形式的 url 转当前操作系统的 url。shall ft solid。mygod
        /// </summary>
        /// <param name="bindAbsUrl"></param>
        /// <returns></returns>
        public static string ReplacePlatformTagIfBeingBundleSrc(string UrlTemp)
        {
            // A url without any tag is returned untouched, so GetTotalUrl and the getters can pass
            // every url through here.
            if (string.IsNullOrEmpty(GetStandardBundleTypeTag(UrlTemp))) return UrlTemp;

            string path;
            // A url ending in a tag gets its OS folder and file name added. A url containing a tag
            // elsewhere has its OS folder replaced with the current one.
            if (IsBundleSrcTagUrl(UrlTemp))
            {
                path = LinkSuffixForBundleSrcTagUrl(UrlTemp);
            }
            else
            {
                //包资源处理
                path = ReplaceBundleSrcPlatformTagToCurOS(UrlTemp);
            }
            return path;
        }

        /// <summary>
        /// Rewrites the OS folder after srcType to the name of SystemSetting.curOSNum.
        /// </summary>
        static string ReplaceCurOSNameInBundleSrcUrl(string url, string srcType)
        {
            // A url that already names the current OS after srcType, in any case, is returned
            // unchanged.
            if (url.Contains(srcType + "/" + SystemSetting.curOSNum.ToString() + "/", StringComparison.OrdinalIgnoreCase))
                return url;

            // The OS names are tried in the order WebGL, Android, IOS, Windows, Linux, MacOS, and
            // only the first match is rewritten. With curOSNum Android, srcType + "/windows/a"
            // becomes srcType + "/Android/a".
            string osstr = srcType + "/WebGL/";
            //浏览器对大小写不敏感，这里也需要对应
            if (url.Contains(osstr, StringComparison.OrdinalIgnoreCase))
                return url.Replace(osstr, srcType + "/" + SystemSetting.curOSNum.ToString() + "/", StringComparison.OrdinalIgnoreCase);

            osstr = srcType + "/Android/";
            //浏览器对大小写不敏感，这里也需要对应
            if (url.Contains(osstr, StringComparison.OrdinalIgnoreCase))
                return url.Replace(osstr, srcType + "/" + SystemSetting.curOSNum.ToString() + "/", StringComparison.OrdinalIgnoreCase);

            osstr = srcType + "/IOS/";
            //浏览器对大小写不敏感，这里也需要对应
            if (url.Contains(osstr, StringComparison.OrdinalIgnoreCase))
                return url.Replace(osstr, srcType + "/" + SystemSetting.curOSNum.ToString() + "/", StringComparison.OrdinalIgnoreCase);

            osstr = srcType + "/Windows/";
            //浏览器对大小写不敏感，这里也需要对应
            if (url.Contains(osstr, StringComparison.OrdinalIgnoreCase))
                return url.Replace(osstr, srcType + "/" + SystemSetting.curOSNum.ToString() + "/", StringComparison.OrdinalIgnoreCase);

            osstr = srcType + "/Linux/";
            //浏览器对大小写不敏感，这里也需要对应
            if (url.Contains(osstr, StringComparison.OrdinalIgnoreCase))
                return url.Replace(osstr, srcType + "/" + SystemSetting.curOSNum.ToString() + "/", StringComparison.OrdinalIgnoreCase);

            osstr = srcType + "/MacOS/";
            //浏览器对大小写不敏感，这里也需要对应
            if (url.Contains(osstr, StringComparison.OrdinalIgnoreCase))
                return url.Replace(osstr, srcType + "/" + SystemSetting.curOSNum.ToString() + "/", StringComparison.OrdinalIgnoreCase);

            return url;
        }

        /// <summary>
        /// 包资源证书中，将包标记 [] 形式的 url 转当前操作系统的 url。shall ft solid。mygod
        /// </summary>
        /// <param name="UrlTemp"></param>
        /// <returns></returns>
        static string ReplaceBundleSrcPlatformTagToCurOS(string UrlTemp)
        {
            // Returns the input unchanged when no branch rewrites it.
            string path = UrlTemp;

            var srcType = GetStandardBundleTypeTag(UrlTemp);
            // Every tagged case delegates to ReplaceCurOSNameInBundleSrcUrl, so tagged urls get
            // the OS-folder form, never the '#' or '[ ]' forms below.
            switch (srcType)
            {
                case SourceType_SP.Struct:
                    {
                        path = ReplaceCurOSNameInBundleSrcUrl(UrlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Iani:
                    {
                        path = ReplaceCurOSNameInBundleSrcUrl(UrlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Sani:
                    {
                        path = ReplaceCurOSNameInBundleSrcUrl(UrlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Tfw:
                    {
                        path = ReplaceCurOSNameInBundleSrcUrl(UrlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Gtf:
                    {
                        path = ReplaceCurOSNameInBundleSrcUrl(UrlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Cuso:
                    {
                        path = ReplaceCurOSNameInBundleSrcUrl(UrlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Cuss:
                    {
                        path = ReplaceCurOSNameInBundleSrcUrl(UrlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Kmap:
                    {
                        path = ReplaceCurOSNameInBundleSrcUrl(UrlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Cms:
                    {
                        path = ReplaceCurOSNameInBundleSrcUrl(UrlTemp, srcType);
                        break;
                    }
                case SourceType_SP.Cab:
                    {
                        path = ReplaceCurOSNameInBundleSrcUrl(UrlTemp, srcType);
                        break;
                    }
                // Untagged urls are rewritten only for Windows, Android and WebGL. Windows uses
                // the "#Windows" marker, while Android and WebGL use "[Android]" and "[WebGL]".
                default:
                    {
                        //以下用于当前浏览器支持方式。操作系统免于进入包资源路径
                        if (SystemSetting.curOSNum == OSNum.Windows)
                        {
                            // The checks run in order and only the first match is applied, so a
                            // url holding both "#Android" and "[WebGL]" only has "#Android"
                            // replaced.
                            if (UrlTemp.Contains("#Android"))
                            {
                                path = UrlTemp.Replace("#Android", "#Windows");
                            }
                            else if (UrlTemp.Contains("[WebGL]"))
                            {
                                path = UrlTemp.Replace("[WebGL]", "#Windows");
                            }
                            else if (!UrlTemp.Contains("#") && !UrlTemp.Contains("."))
                            {
                                // A url with no '#' and no '.' gets the marker added to its parent
                                // folder: "a/b/c" becomes "a/b#Windows" combined with "c".
                                path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(UrlTemp) + "#Windows", System.IO.Path.GetFileName(UrlTemp));
                            }
                            else
                            {
                                path = UrlTemp;
                            }
                        }
                        else if (SystemSetting.curOSNum == OSNum.Android)
                        {
                            // On Android every known marker, "#Windows", "[WebGL]" or "#Android",
                            // is turned into "[Android]".
                            if (UrlTemp.Contains("#Windows"))
                            {
                                path = UrlTemp.Replace("#Windows", "[Android]");
                            }
                            else if (UrlTemp.Contains("[WebGL]"))
                            {
                                path = UrlTemp.Replace("[WebGL]", "[Android]");
                            }
                            else if (UrlTemp.Contains("#Android"))
                            {
                                path = UrlTemp.Replace("#Android", "[Android]");
                            }
                            else if (!UrlTemp.Contains("#"))
                            {
                                // Unlike the Windows branch, a '.' does not stop this: "a/b/c.png"
                                // becomes "a/b[Android]" combined with "c.png".
                                path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(UrlTemp) + "[Android]", System.IO.Path.GetFileName(UrlTemp));
                            }
                            else
                            {
                                path = UrlTemp;
                            }
                        }
                        else if (SystemSetting.curOSNum == OSNum.WebGL)
                        {
                            // On WebGL, "#Windows" and "#Android" become "[WebGL]"; a url already
                            // holding "[WebGL]" and no '#' gets another marker added to its folder
                            // by the next branch.
                            if (UrlTemp.Contains("#Windows"))
                            {
                                path = UrlTemp.Replace("#Windows", "[WebGL]");
                            }
                            else if (UrlTemp.Contains("#Android"))
                            {
                                path = UrlTemp.Replace("#Android", "[WebGL]");
                            }
                            else if (!UrlTemp.Contains("#"))
                            {
                                path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(UrlTemp) + "[WebGL]", System.IO.Path.GetFileName(UrlTemp));
                            }
                            else
                            {
                                path = UrlTemp;
                            }
                        }
                        else
                        {
                            // Platforms other than the three above keep untagged urls as they are.
                            path = UrlTemp;
                        }
                        break;
                    }
            }
            return path;
        }

        /// <summary>
        /// 包资源证书中，将包标记  形式的 url 转当前操作系统的 url。shall ft solid。mygod
        /// </summary>
        /// <param name="UrlTemp"></param>
        /// <returns></returns>
        static string LinkSuffixForBundleSrcTagUrl(string UrlTemp)
        {
            string path;
            //
            //去掉扩展部分[..]
            //
            var os = SystemSetting.curOSNum.ToString();
            var filename = System.IO.Path.GetFileName(UrlTemp);
            var srcType = GetStandardBundleTypeTag(UrlTemp);
            switch (srcType)
            {
                case SourceType_SP.Struct:
                    {
                        // Replace swaps every occurrence of the tag in the file name, not only the
                        // one at its end.
                        path = Path.Combine(UrlTemp, os, filename.Replace(SourceType_SP.Struct, ".struct"));
                        break;
                    }
                case SourceType_SP.Iani:
                    {
                        path = Path.Combine(UrlTemp, os, filename.Replace(SourceType_SP.Iani, ".iani"));
                        break;
                    }
                case SourceType_SP.Sani:
                    {
                        path = Path.Combine(UrlTemp, os, filename.Replace(SourceType_SP.Sani, ".sani"));
                        break;
                    }
                case SourceType_SP.Tfw:
                    {
                        path = Path.Combine(UrlTemp, os, filename.Replace(SourceType_SP.Tfw, ".tfw"));
                        break;
                    }
                case SourceType_SP.Gtf:
                    {
                        path = Path.Combine(UrlTemp, os, filename.Replace(SourceType_SP.Gtf, ".gtf"));
                        break;
                    }
                case SourceType_SP.Cuso:
                    {
                        path = Path.Combine(UrlTemp, os, filename.Replace(SourceType_SP.Cuso, ".cuso"));
                        break;
                    }
                case SourceType_SP.Cuss:
                    {
                        path = Path.Combine(UrlTemp, os, filename.Replace(SourceType_SP.Cuss, ".cuss"));
                        break;
                    }
                case SourceType_SP.Kmap:
                    {
                        path = Path.Combine(UrlTemp, os, filename.Replace(SourceType_SP.Kmap, ".kmap"));
                        break;
                    }
                case SourceType_SP.Cms:
                    {
                        path = Path.Combine(UrlTemp, os, filename.Replace(SourceType_SP.Cms, ".cms"));
                        break;
                    }
                case SourceType_SP.Cab:
                    {
                        path = Path.Combine(UrlTemp, os, filename.Replace(SourceType_SP.Cab, ".cab"));
                        break;
                    }
                default:
                    {
                        path = UrlTemp;
                        break;
                    }
            }
            // Path.Combine may add backslashes, so they are normalised to '/' for the callers.
            path = path.Replace("\\", "/");
            return path;
        }


        /// <summary>
        /// The tags are tested with Contains in a fixed order and the first found is returned, so a
        /// url with several tags is classed by the earliest in this list. An empty string means the
        /// url is not a bundle url, and ReplacePlatformTagIfBeingBundleSrc relies on that.
        /// </summary>
        static string GetStandardBundleTypeTag(string _urlTemp)
        {
            if (_urlTemp.Contains(SourceType_SP.Struct))
            {
                return SourceType_SP.Struct;
            }
            else if (_urlTemp.Contains(SourceType_SP.Iani))
            {
                return SourceType_SP.Iani;
            }
            else if (_urlTemp.Contains(SourceType_SP.Sani))
            {
                return SourceType_SP.Sani;
            }
            else if (_urlTemp.Contains(SourceType_SP.Tfw))
            {
                return SourceType_SP.Tfw;
            }
            else if (_urlTemp.Contains(SourceType_SP.Gtf))
            {
                return SourceType_SP.Gtf;
            }
            else if (_urlTemp.Contains(SourceType_SP.Cuso))
            {
                return SourceType_SP.Cuso;
            }
            else if (_urlTemp.Contains(SourceType_SP.Cuss))
            {
                return SourceType_SP.Cuss;
            }
            else if (_urlTemp.Contains(SourceType_SP.Kmap))
            {
                return SourceType_SP.Kmap;
            }
            else if (_urlTemp.Contains(SourceType_SP.Cms))
            {
                return SourceType_SP.Cms;
            }
            else if (_urlTemp.Contains(SourceType_SP.Cab))
            {
                return SourceType_SP.Cab;
            }
            else
            {
                // Callers use "" to mean no tag; the switches send it to their default branch.
                return "";
            }
        }

        /// <summary>
        /// 替换 [ISVR]/ 或 [ISVR]
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string ReplaceISVR(string url)
        {
            // A prefix of ISVR followed by "/" becomes the server root with exactly one '/'
            // between the root and the rest, whether or not serverStaticUrlRoot already ends in
            // '/'.
            if (url.StartsWith(SourceType_SP.ISVR + "/"))
            {
                // Replace rewrites every occurrence, not only the prefix, so a repeated ISVR later
                // in the url is rewritten as well.
                if (SystemSetting.Instance.serverStaticUrlRoot.EndsWith("/"))
                    return url.Replace(SourceType_SP.ISVR + "/", SystemSetting.Instance.serverStaticUrlRoot);
                else
                    return url.Replace(SourceType_SP.ISVR, SystemSetting.Instance.serverStaticUrlRoot);
            }
            else if (url.StartsWith(SourceType_SP.ISVR))
            {
                // Without a following '/', the slash is supplied when the root lacks one, so ISVR
                // + "img" becomes root + "/img".
                if (SystemSetting.Instance.serverStaticUrlRoot.EndsWith("/"))
                    return url.Replace(SourceType_SP.ISVR, SystemSetting.Instance.serverStaticUrlRoot);
                else
                    return url.Replace(SourceType_SP.ISVR, SystemSetting.Instance.serverStaticUrlRoot + "/");
            }
            else
                return url;
        }

        /// <summary>
        /// Looks only at the end of the url, unlike GetStandardBundleTypeTag. This separates a url
        /// that names a tagged folder from one that only passes through it.
        /// </summary>
        static bool IsBundleSrcTagUrl(string _urlTemp)
        {
            if (_urlTemp.EndsWith(SourceType_SP.Struct))
            {
                return true;
            }
            else if (_urlTemp.EndsWith(SourceType_SP.Iani))
            {
                return true;
            }
            else if (_urlTemp.EndsWith(SourceType_SP.Sani))
            {
                return true;
            }
            else if (_urlTemp.EndsWith(SourceType_SP.Tfw))
            {
                return true;
            }
            else if (_urlTemp.EndsWith(SourceType_SP.Gtf))
            {
                return true;
            }
            else if (_urlTemp.EndsWith(SourceType_SP.Cuso))
            {
                return true;
            }
            else if (_urlTemp.EndsWith(SourceType_SP.Cuss))
            {
                return true;
            }
            else if (_urlTemp.EndsWith(SourceType_SP.Kmap))
            {
                return true;
            }
            else if (_urlTemp.EndsWith(SourceType_SP.Cms))
            {
                return true;
            }
            else if (_urlTemp.EndsWith(SourceType_SP.Cab))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        //强制只取当前模型的bound
        public static void BackToGroundIfBeUnderGround(GameObject gObj, float offset)
        {
            // The bounds cover all enabled renderers under gObj in world space, and the object is
            // moved only when their bottom is below y = 0.
            Bounds bounds = GetBounds(gObj);
            if (bounds.min.y < 0)
            {
                // Only the pivot height is set, to half the bounds height plus offset: a model 2
                // units tall with offset 0.1 gets y = 1.1. Its bottom lands at offset only when
                // the pivot sits at the vertical centre of the bounds.
                gObj.transform.position = new Vector3(gObj.transform.position.x, bounds.extents.y+ offset, gObj.transform.position.z);
            }
        }

        /// <summary>
        ///  获取 指定 _targetGOs 集合下面所有带有mesh component 的bound
        /// </summary>
        /// <param name="_targetGOs"></param>
        /// <returns></returns>
        public static Bounds GetBounds(GameObject[] _targetGOs)
        {
            // A null or empty array returns default Bounds, a zero-size box at the origin.
            if (_targetGOs == null || _targetGOs.Length == 0) return default;
            Bounds totalBounds;
            totalBounds = default;
            int hasBoundsIndex = 0;
            for (int i = 0, count = _targetGOs.Length; i < count; i++)
            {
                // Objects are tested for a MeshRenderer, but each one's bounds come from
                // GetBounds(GameObject), which takes every kind of Renderer under it.
                MeshRenderer[] meshs = _targetGOs[i].GetComponentsInChildren<MeshRenderer>();
                if (meshs != null && meshs.Length > 0)
                {
                    // The first object with a mesh seeds the total, so the origin of default
                    // Bounds is not pulled into the result.
                    totalBounds = GetBounds(_targetGOs[i]);
                    hasBoundsIndex = i;
                    break;
                }
            }
            // Later objects with meshes are merged in. If no object has one, the loop finds
            // nothing and default Bounds is returned.
            for (int j = hasBoundsIndex + 1, jCount = _targetGOs.Length; j < jCount; j++)
            {
                MeshRenderer[] meshs = _targetGOs[j].GetComponentsInChildren<MeshRenderer>();
                if (meshs != null && meshs.Length > 0)
                {
                    totalBounds.Encapsulate(GetBounds(_targetGOs[j]));
                }
            }
            // The result covers every object that has a MeshRenderer somewhere under it.
            return totalBounds;
        }

        /// <summary>
        /// 获取 _targetGO 下面所有带有mesh component 的bound
        /// </summary>
        /// <param name="_targetGO"></param>
        /// <returns></returns>
        public static Bounds GetBounds(GameObject _targetGO)
        {
            // Unity's overloaded null test also catches destroyed objects, which likewise return
            // default Bounds.
            if (_targetGO == null) return default;
            // GetComponentsInChildren without arguments skips inactive GameObjects, so their
            // renderers never count.
            Renderer[] meshs = _targetGO.GetComponentsInChildren<Renderer>();
            if (meshs == null || meshs.Length == 0) return default;
            // The first renderer seeds the total even if it is disabled; later, only enabled
            // renderers are merged in.
            Bounds totalBounds = meshs[0].bounds;
            //再计算剩下的
            foreach (Renderer mesh in meshs)
            {
                //不是所有的mesh render 都启用了，比如 ik  wm 就只有 root 这GameObject启用，其他的禁用了
                if (mesh.enabled) totalBounds.Encapsulate(mesh.bounds);
            }
            // The returned bounds are in world space.
            return totalBounds;
        }

        /// <summary>
        /// 将字符串内容保存到文本文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="content">文件内容</param>
        /// <returns>是否保存成功</returns>
        public static bool SaveTextFile(string filePath, string content)
        {
            // Any exception while creating the folder or writing is logged and turned into false,
            // so callers only see the boolean.
            try
            {
                // 确保目录存在
                string directory = System.IO.Path.GetDirectoryName(filePath);
                // A bare file name has an empty directory part and is written relative to the
                // current folder without creating anything.
                if (!string.IsNullOrEmpty(directory) && !System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                }

                // 写入文件
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(filePath, false, new UTF8Encoding(false)))
                {
                    // The file is overwritten, not appended to. The encoding is UTF-8 without a
                    // byte-order mark.
                    writer.Write(content);
                }
                return true;
            }
            catch (Exception ex)
            {
                // The log line carries only the exception message, not the path.
                UnityEngine.Debug.LogError("保存文件失败: " + ex.Message);
                return false;
            }
        }
        public static bool CopyToClipboard(string content)
        {
            try
            {
                // Null or empty text returns false without touching the clipboard.
                if (string.IsNullOrEmpty(content))
                {
                    return false;
                }
                // GUIUtility.systemCopyBuffer writes the operating-system clipboard through Unity,
                // and any exception it raises is logged and reported as false.
                GUIUtility.systemCopyBuffer = content;
                return true;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("复制到剪贴板失败: " + ex.Message);
                return false;
            }
        }
    }
}
