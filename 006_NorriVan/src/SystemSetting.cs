using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.IO;
using UnityEngine.UI;
using GeneralLicense.Utility;

namespace NorriVan
{
    /// <summary>
    /// Awake points Instance at the newest instance. Adapter selection uses SendMessage on this
    /// component's own GameObject, so a component with an InitializeDataServerAdapter(string)
    /// method must sit on the same object for the message to reach anything.
    /// </summary>
    public class SystemSetting : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the most recently awoken instance; Update and ChangeServerIP read
        /// instance fields through it rather than through this.
        /// </summary>
        public static SystemSetting Instance;

        private string startingParam = "";
        /// <summary>
        /// Version string from the Inspector in the form "a.b.c". ParseCurVersion copies its three
        /// parts into versionL1 to versionL3, but only when it has exactly three parts.
        /// </summary>
        public string curVersionID = "";
        /// <summary>
        /// Occupancy flag for each binding slot, indexed by the slot number kept in
        /// LocalSrcBindingInfo.localNum; slot i corresponds to the PlayerPrefs key
        /// "bindingLocalSrcLicense" followed by i. Its length comes from the const bindingMaxCount,
        /// which the initializer can use even though it is declared further down.
        /// </summary>
        private bool[] bindingPosStatuses = new bool[bindingMaxCount];
        /// <summary>
        /// Bindings that passed ParseBindingLocalSrc. They are in slot order right after Awake and
        /// in binding order after later calls to BindLocalSrc.
        /// </summary>
        public List<LocalSrcBindingInfo> localSrcBindingInfoList = new List<LocalSrcBindingInfo>();
        public Color highlightColor = Color.white;
        public Color selectColor = Color.cyan;
        public Color tipsHighlightColor = Color.red;
        public Color highlightBackColor = new Color(1, 1, 1, 0.25f);
        public Color selectBackColor = new Color(0, 1, 1, 0.25f);
        public Color tipsHighlightBackColor = new Color(1, 0, 0, 0.25f);
        /// <summary>
        /// Ratio of the screen width to a 1920-pixel reference, set at the end of Awake; a
        /// 1280-pixel-wide screen gives about 0.667 and a 3840-pixel one gives 2.
        /// </summary>
        public float scaleFactor = 1;
        /// <summary>
        /// Seconds between license role checks in Update; with the default of 5, SetUserType runs
        /// at most once every five seconds while the license stays verified.
        /// </summary>
        public float intervalTime = 5;
        /// <summary>
        /// Name of an optional text file under Application.dataPath whose trimmed text replaces the
        /// command-line argument in Awake.
        /// </summary>
        private const string startingParamUrl = "StartingConfig.txt";

        /// <summary>
        /// Resource id taken from a "src" launch argument by ParseDataServerInfo; a non-empty value
        /// there turns on isOpenSrc and copies the id into openSrcID.
        /// </summary>
        public static string srcIDbyExtRequest = "";
        /// <summary>
        /// Launch argument string in query form with one leading "?" removed, for example
        /// "ext=A&amp;src=42"; ParseDataServerInfo splits it on '&amp;' and then on '='.
        /// </summary>
        public static string Args = string.Empty;

        public static bool isOpenSrc = false;
        public static string openSrcID;
        public static string openSrcName;
        public static string openSrcPath;
        public System.Action enterMainSceneAction;

        /// <summary>
        /// Defaults that stay in effect when curVersionID is empty or does not split into exactly
        /// three dot-separated parts.
        /// </summary>
        public static int versionL1 = 2;
        public static int versionL2 = 3;
        public static int versionL3 = 230901;

        public static string userAcount = "";
        public static string userName = "";
        public static string userRole = "";


        [Header("指定绑定单一资源,该资源在StreamingAssets文件中的相对路径")]
        /// <summary>
        /// 指定绑定单一资源,该资源在StreamingAssets文件中的相对路径
        /// </summary>
        public static bool isBindingSrc = false;
        public string bindingSrcID;
        public string bindingSrcName;
        /// <summary>
        /// Path relative to StreamingAssets, set in the Inspector; when it is non-empty, Awake
        /// replaces it with the full path and sets isBindingSrc.
        /// </summary>
        public string bindingSrcPath;


        public static bool isBindingLocalSrc = false;//是否绑定了本地资源
        /// <summary>
        /// Raised when at least one stored binding is valid at startup; BindLocalSrc and
        /// UnbindLocalSrc recompute it from the list count after each change.
        /// </summary>
        public static bool haveBindingLocalSrc = false;
        /// <summary>
        /// Number of local binding slots; it sizes bindingPosStatuses and limits which PlayerPrefs
        /// keys Awake reads, here suffixes 0, 1 and 2.
        /// </summary>
        public const int bindingMaxCount = 3;
        public string bindingLocalSrcName;
        public string bindingLocalSrcPath;


        /// <summary>
        /// 平台类型
        /// </summary>
        public static PlatformNum curPlatformNum = PlatformNum.PCMK;
        public static bool isEdittingMode = false;//是否处于编辑模式（用于教学系统制作器）

        /// <summary>
        /// Scene entries built from Scenes/src nodes; every ParseSystemSetting call appends to this
        /// list without clearing it, so entries from the local and remote setting files accumulate.
        /// </summary>
        public List<CussUnit> cussSceneUnits = new List<CussUnit>();


        //远程资源服务器的Url根地址
        public string serverStaticUrlRoot = "";
        //远程数据服务器的Url根地址
        public string serverRequestUrlRoot = "";
        //外部课程资源服务器地址（数据服务）
        public string extServerRequestUrlRoot = "";
        //远程资源服务器的IP地址
        public string serverSourceIP = "";
        //远程数据服务器的IP地址
        public string serverRequestIP = "";

        /// <summary>
        /// First label of a three-part host in ServerStaticUrlRoot, such as "a" for "a.b.c". While
        /// it is empty, ParseSystemSetting reads the plain Logo and IndexBG nodes and the About
        /// name fields; once set, it looks for a Version entry whose id matches it.
        /// </summary>
        private string secondDomainName = "";

        /// <summary>
        /// Default server list location; a ServerList node in the setting file replaces it.
        /// </summary>
        private string remoteServerListsUrl = "http://server.example:9800/ServerList.lib";

        /// <summary>
        /// Text of the VersionConfig node, kept exactly as read.
        /// </summary>
        public string remoteNewestVersionUrlPara = "";
        /// <summary>
        /// Set true at the end of each ParseSystemSetting run, so it turns true once the local
        /// setting file has been parsed and stays true afterwards.
        /// </summary>
        public bool loaded { get; private set; }
        //远程资源服务器的端口
        public static string serverSourcePort = "9800";
        //远程数据服务器的端口
        public static string serverRequestPort = "9801";
        //帮助界面的页面列表
        public static List<HelpPageData> helpPages = new List<HelpPageData>();
        /// <summary>
        /// Becomes true in JudgeHelpPageLoaded once every help page left in helpPages has a sprite;
        /// Update stops calling LoadHelp once it is true.
        /// </summary>
        public static bool helpPagesLoaded = false;
        //远程服务器列表
        public static List<RemoteServer> remoteServers = new List<RemoteServer>();
        //本地配置文件集
        private static XmlDocument localSystemSettingXmlDoc;
        //系统配置文件集
        public static XmlDocument LocalSystemSettingXmlDoc
        {
            get { return SystemSetting.localSystemSettingXmlDoc; }
            set { SystemSetting.localSystemSettingXmlDoc = value; }
        }
        //远程的服务设置文件集
        public static XmlDocument netSystemSettingXDoc;
        //本地课程列表集
        public static XmlDocument courseListLibXDoc = new XmlDocument();
        //远程课程列表集
        public static XmlDocument netCourseLibXDoc = new XmlDocument();
        //远程发现列表集
        public static XmlDocument netDiscoveryLibXDoc;
        //服务器中系统设置文件地址表达式
        public const string systemSettingUrl = "SystemSetting/SystemSetting.cff";
        //远程系统设置文件地址
        private static string netSystemSettingUrl;
        //服务器中课程列表文件地址
        public const string courseListFileUrl = "SystemSetting/CourseCatalog.lib";
        //远程课程列表文件地址
        private static string netCourseLibUrl;
        //缓存文件夹
        public static DirectoryInfo cacheDir;
        /// <summary>
        /// Cache folder under StreamingAssets. Unlike cacheDir it is never created here; it is only
        /// referenced and emptied by ClearStreamingCache.
        /// </summary>
        public static DirectoryInfo streamingCacheDir;
        //自定义文件夹
        public static DirectoryInfo customDir;
        //下载页面地址
        public string downloadPageUrl;
        //外部服务器ID与数据服务地址的对应表
        public Dictionary<string, string> dicFromServerIdToDataServerRequestUrlRoot;
        //当前外部服务器
        public ExtServer extServer;
        /// <summary>
        /// Display name stored together with extServer when the "ext" launch argument matches one
        /// of the five values handled in ParseDataServerInfo.
        /// </summary>
        public string curExtServerName;
        public const string tfServerIP = "server.example";
        public const string defaultLocalServerIP = "192.168.0.100";
        public System.Action configFileLoadedAction;
        public bool coursesLoaded;
        //子节点
        private XmlNode rootNode;

        //设置状态
        //服务数据拷贝状态
        public static bool copiedToPersistent = false;
        /// <summary>
        /// Set true when the local setting load ends, whether it succeeded or failed, so code
        /// waiting on it never stalls on a missing file; check localSystemSettingXmlDoc to tell the
        /// two cases apart.
        /// </summary>
        public static bool systemSettingLoaded = false;
        public static bool courseListLoaded = false;
        /// <summary>
        /// Set true after the remote setting is parsed or its download fails. Update waits for it
        /// before loading help when both server IPs are known, and always on WebGL.
        /// </summary>
        public static bool netSystemSettingLoaded = false;
        public static bool netCourseListLoaded = false;
        public static bool netDiscoverDocLoaded = false;
        //主场景状态
        public static bool mainSceneLoaded = false;
        //课程列表解析状态
        public static bool courseListParsed = false;
        //需要加载的课程的总数量
        public static int willLoadingCourseCount = 0;
        //已加载的课程的总数量
        public static int courseLoadedCount = 0;
        //当前用户类型
        public static UserType curUserType { get; private set; }

        /// <summary>
        /// Guards the one-time platform detection in Update; it stays false until the controller
        /// manager reports an interactive type that the switch handles.
        /// </summary>
        private bool platformNumSet = false;

        //机械臂控制的登录码
        public static string loginCode;

        /// <summary>
        /// Set in Start from Application.platform; platforms the switch does not list leave it at
        /// its default value.
        /// </summary>
        public static OSNum curOSNum;

        //---公共
        /// <summary>
        /// 系统Logo和首页背景
        /// </summary>
        public static Sprite systemLogo, systemIndexBG;

        //---关于界面
        /// <summary>
        /// 平台名称
        /// </summary>
        public static string about_platformName;
        /// <summary>
        /// 平台版本
        /// </summary>
        public static string about_version;
        /// <summary>
        /// 授权文件
        /// </summary>
        public static string about_authorizeFileUrl;
        /// <summary>
        /// 授权物体名称
        /// </summary>
        public static string about_authorizeObjectName;
        /// <summary>
        /// 序列号
        /// </summary>
        public static string about_serialNum;
        /// <summary>
        /// 建设站点
        /// </summary>
        public static string about_websiteUrl;
        /// <summary>
        /// 微信公众号二维码地址
        /// </summary>
        public static string about_weChatPicUrl;
        /// <summary>
        /// 微信公众号二维码Sprite
        /// </summary>
        public static Sprite about_weChatSprite;
        /// <summary>
        /// 版权信息
        /// </summary>
        public static string about_copyright;

        /// <summary>
        /// Time.time of the last license role check, compared against intervalTime in Update.
        /// </summary>
        private float preTime = 0;

        /// <summary>
        /// Becomes true when LoadHelp starts; nothing here resets it, so LoadHelp runs at most once
        /// per instance.
        /// </summary>
        bool helpLoading = false;


        /// <summary>
        /// The order of steps matters. The version and statics are reset before anything reads
        /// them. Args must be set before the remote setting leads to ParseDataServerInfo. The
        /// bindings are restored before the loader coroutine starts.
        /// </summary>
        private void Awake()
        {            
            if (Instance != null) Instance = null;
            Instance = this;

            // Copies the Inspector version string into the static version parts; a part that is
            // not an integer makes int.Parse throw here, outside the try block below.
            ParseCurVersion();

            // Static fields survive scene reloads, so the load flags, lists and documents left by
            // an earlier instance are cleared before new loading begins.
            ResetStatic();

            // A new random code is made on each start and kept as decimal text.
            loginCode = GenerateLoginCode().ToString();


            //判断启动参数或启动配置文件
            try
            {
                // The first command-line argument is used by default. A non-empty
                // StartingConfig.txt in the data folder replaces it, unless its text starts with
                // "//", which leaves the command-line value in effect. The file text is trimmed, so
                // a trailing newline does not end up in the last value.
                Args = ParseExeArg();

                {
                    string configFilePath = Path.Combine(Application.dataPath, startingParamUrl);
                    if (File.Exists(configFilePath))
                    {
                        StreamReader sr = new StreamReader(configFilePath);

                        string paramLine = sr.ReadToEnd().Trim();
                        if (!string.IsNullOrEmpty(paramLine) && !paramLine.StartsWith("//"))
                        {
                            Args = paramLine;
                            Debug.Log("从启动参数配置文件中读取到参数：" + Args);
                        }
                    }
                    else
                    {
                        Debug.Log("未启用启动参数配置文件功能");
                    }

                    
                }

                // Strips one leading "?" so that a URL query such as "?ext=A&src=42" becomes
                // "ext=A&src=42", which is the form ParseDataServerInfo splits.
                if(Args.StartsWith("?"))
                {
                    Args = Args.Remove(0, 1);
                }
            }
            catch (System.Exception e)
            {
                // A failure while reading the argument or the file is only logged, and Args keeps
                // whatever value it had reached by then.
                Debug.Log("外部信息获取有误。" + e.Message);
            }


            #region 本地绑定的资源集

            // Each slot's stored license is decoded again on every start. A license that no longer
            // decodes, or whose file is gone or has a different size, has its key deleted and its
            // slot marked free, so BindLocalSrc can reuse that slot.
            for (int i = 0; i < bindingMaxCount; i++)
            {
                var licText = PlayerPrefs.GetString("bindingLocalSrcLicense" + i);

                if (!string.IsNullOrEmpty(licText))
                {
                    LocalSrcBindingInfo localSrcBindingInfo = ParseBindingLocalSrc(licText);

                    if (localSrcBindingInfo != null)
                    {

                        Debug.Log("LocalSrcBindingInfo:" + localSrcBindingInfo.path);
                        // The slot index is not part of the license text, so it is restored here
                        // from the key suffix.
                        localSrcBindingInfo.localNum = i;//将位置序号赋给该资源信息
                        localSrcBindingInfoList.Add(localSrcBindingInfo);
                        bindingPosStatuses[i] = true;
                    }
                    else
                    {
                        PlayerPrefs.DeleteKey("bindingLocalSrcLicense" + i);
                        bindingPosStatuses[i] = false;
                    }
                }
                else
                {
                    bindingPosStatuses[i] = false;
                }
            }

            // The flag is only raised here; lowering it is handled by UnbindLocalSrc.
            if (localSrcBindingInfoList != null && localSrcBindingInfoList.Count > 0)
            {
                haveBindingLocalSrc = true;
            }
            #endregion

            if (!string.IsNullOrEmpty(bindingSrcPath))
            {
                Debug.Log("绑定唯一资源：" + bindingSrcPath);
                isBindingSrc = true;
                // The Inspector value is joined onto the StreamingAssets path, so it must be a
                // relative path there, not an absolute one.
                bindingSrcPath = Path.Combine(Application.streamingAssetsPath, bindingSrcPath);
            }

            Debug.Log("系统文件开始加载");
            // Loading runs asynchronously; callers learn of its progress through
            // copiedToPersistent, systemSettingLoaded, courseListLoaded and the other static
            // flags.
            StartCoroutine(InitializeLocalSystemConfigFiles());


            scaleFactor = Screen.width / 1920f;
        }

        /// <summary>
        /// 生成登录码
        /// </summary>
        private static int GenerateLoginCode()
        {
            byte[] bytes = new byte[4];
            using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            // Four random bytes are read as an unsigned integer and reduced modulo 65535, so the
            // code lies between 0 and 65534; bytes that form 70000 give 70000 % 65535 = 4465. The
            // remainder is always below 65535, so the cast to int cannot overflow.
            return (int)(System.BitConverter.ToUInt32(bytes, 0) % 65535);
        }

        private void ParseCurVersion()
        {
            if (curVersionID != "")
            {
                string[] splits = curVersionID.Split('.');
                if (splits.Length == 3)
                {
                    versionL1 = int.Parse(splits[0]);
                    versionL2 = int.Parse(splits[1]);
                    versionL3 = int.Parse(splits[2]);
                }
            }
        }

        //解析参数方法
        private string ParseExeArg()
        {
            // GetCommandLineArgs puts the executable path at index 0, so index 1 is the first real
            // argument. With no arguments the empty string is returned, and Args stays empty
            // unless the config file supplies a value.
            string[] args = System.Environment.GetCommandLineArgs();

            if (args.Length > 1)
            {
                return args[1];
            }
            return "";
        }

        /// <summary>
        /// 重置静态值
        /// </summary>
        private void ResetStatic()
        {
            // Clears the flags and collections that Awake and the loaders fill, so a later
            // instance starts from the same state as the first one.
            helpPagesLoaded = false;
            helpPages.Clear();
            copiedToPersistent = false;
            systemSettingLoaded = false;
            courseListLoaded = false;
            netSystemSettingLoaded = false;
            netCourseListLoaded = false;
            netDiscoverDocLoaded = false;
            mainSceneLoaded = false;
            courseListParsed = false;
            willLoadingCourseCount = 0;
            courseLoadedCount = 0;
            remoteServers.Clear();

            // The local and remote documents are set to null so that the null checks in Update and
            // ChangeServerIP treat them as not loaded yet. courseListLibXDoc keeps its previous
            // document until LoadSystemConfigFiles replaces it.
            localSystemSettingXmlDoc = null;
            netSystemSettingXDoc = null;
            netCourseLibXDoc = null;
            isOpenSrc = false;
            openSrcID = "";
            openSrcName = "";
            openSrcPath = "";

        }

        private void Start()
        {
            // Limits skinned meshes to four bone influences per vertex for the whole application.
            QualitySettings.skinWeights = SkinWeights.FourBones;

            #region 获取OS类型
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsServer:
                    curOSNum = OSNum.Windows;
                    break;
                case RuntimePlatform.Android:
                    curOSNum = OSNum.Android;
                    break;
                case RuntimePlatform.WebGLPlayer:
                    curOSNum = OSNum.WebGL;
                    break;
                case RuntimePlatform.LinuxPlayer:
                case RuntimePlatform.LinuxEditor:
                case RuntimePlatform.LinuxServer:
                    curOSNum = OSNum.Linux;
                    break;
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXServer:
                    curOSNum = OSNum.MacOS;
                    break;
                case RuntimePlatform.IPhonePlayer:
                    curOSNum = OSNum.IOS;
                    break;
            }
            #endregion
        }

        /// <summary>
        /// Waits one frame after Awake, prepares the persistent folders and file copies, and then
        /// calls LoadSystemConfigFiles. The copies are made only when missing, so edits saved later
        /// by SaveCffFile or SaveCourseListFile survive restarts. A changed file in StreamingAssets
        /// is not picked up until ClearSetting deletes the persistent copies.
        /// </summary>
        IEnumerator InitializeLocalSystemConfigFiles()
        {
            yield return 0;

            //persistentDataPath内创建SystemSetting文件夹（如果文件夹不存在的话）         
            DirectoryInfo systemSettingDir = new DirectoryInfo(Path.Combine(Application.persistentDataPath, "SystemSetting"));

            // The SystemSetting folder must exist before the writes below, because both copied
            // files live in it and File.WriteAllBytes does not create folders.
            if (systemSettingDir.Exists == false)
            {
                systemSettingDir.Create();
                Debug.Log("系统设置文件夹已创建");
            }


            #region 将本地的系统配置文件拷贝到persistent 目录        
            string tempUrlInPersistent = Path.Combine(Application.persistentDataPath, systemSettingUrl);
            if (!File.Exists(tempUrlInPersistent))
            {
                // UnityWebRequest is used to read from StreamingAssets because on some platforms,
                // such as Android, that folder is inside the package and cannot be read with File
                // APIs.
                // Only a successful read is written; a failed one leaves no persistent copy, so the
                // load below takes its error path and the next start tries the copy again.
                UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get(Path.Combine(Application.streamingAssetsPath, systemSettingUrl));
                yield return www.SendWebRequest();
                if (www.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
                {
                    File.WriteAllBytes(tempUrlInPersistent, www.downloadHandler.data);
                }

                Debug.Log("系统配置文件本地化完成");
            }
            else
            {
                Debug.Log("系统配置文件已本地化");
            }

            // The course catalog follows the same copy rule as the setting file: it is copied only
            // when missing and written only on a successful read.
            tempUrlInPersistent = Path.Combine(Application.persistentDataPath, courseListFileUrl);
            if (!File.Exists(tempUrlInPersistent))
            {
                UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get(Path.Combine(Application.streamingAssetsPath, courseListFileUrl));
                yield return www.SendWebRequest();
                if (www.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
                {
                    File.WriteAllBytes(tempUrlInPersistent, www.downloadHandler.data);
                }
                Debug.Log("本地课程库文件本地化完成");
            }
            else
            {
                Debug.Log("本地课程库文件已本地化");
            }
            #endregion

            #region 创建缓存文件夹
            // Persistent cache for downloaded resources; ClearCache(string) expects the files here
            // to be named by the hash of their source url.
            cacheDir = new DirectoryInfo(Path.Combine(Application.persistentDataPath, "SrcCache"));

            if (cacheDir.Exists == false)
            {
                cacheDir.Create();
                Debug.Log("Cache文件夹已创建");
            }
            
            streamingCacheDir = new DirectoryInfo(Path.Combine(Application.streamingAssetsPath, "SrcCache"));
            #endregion

            #region 创建自定义文件夹
            customDir = new DirectoryInfo(Path.Combine(Application.persistentDataPath, "Custom"));

            if (customDir.Exists == false)
            {
                customDir.Create();
                Debug.Log("customDir文件夹已创建");
            }
            #endregion

            // copiedToPersistent is raised only after every folder exists, and only then are the
            // files read.
            yield return 0;
            copiedToPersistent = true;
            LoadSystemConfigFiles();
        }

        /// <summary>
        /// 读取系统中的数据信息
        /// </summary>
        private void LoadSystemConfigFiles()
        {
            Debug.Log("Start LoadSystemConfigFiles");
            // On WebGL both files are read straight from StreamingAssets; on other platforms the
            // persistent copies made by InitializeLocalSystemConfigFiles are read, including any
            // edits saved there earlier.
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                // Both the success and the failure callback set systemSettingLoaded, so the flag
                // means the attempt has ended, not that it succeeded.
                StartCoroutine(ResManager.Instance.LoadOnceTxtFromStreamingAssetsPath(systemSettingUrl, (string str) =>
                {
                    localSystemSettingXmlDoc = new XmlDocument();
                    localSystemSettingXmlDoc.LoadXml(str);
                    ParseSystemSetting(localSystemSettingXmlDoc);
                    SystemSetting.systemSettingLoaded = true;
                }, (string str) =>
                {
                    SystemSetting.systemSettingLoaded = true;
                }));

                // The catalog is only loaded into courseListLibXDoc here; courseListLoaded marks
                // the end of the attempt just as the setting flag does.
                StartCoroutine(ResManager.Instance.LoadOnceTxtFromStreamingAssetsPath(courseListFileUrl, (string str) =>
                {

                    courseListLibXDoc = new XmlDocument();
                    courseListLibXDoc.LoadXml(str);
                    courseListLoaded = true;
                }, (string str) =>
                {
                    courseListLoaded = true;
                }));

            }
            else
            {
                StartCoroutine(ResManager.Instance.LoadOnceTxtFrompPersistentDataPathPath(systemSettingUrl, (string str) =>
                {
                    localSystemSettingXmlDoc = new XmlDocument();
                    localSystemSettingXmlDoc.LoadXml(str);
                    ParseSystemSetting(localSystemSettingXmlDoc);
                    SystemSetting.systemSettingLoaded = true;
                }, (string str) =>
                {
                    SystemSetting.systemSettingLoaded = true;
                }));

                StartCoroutine(ResManager.Instance.LoadOnceTxtFrompPersistentDataPathPath(courseListFileUrl, (string str) =>
                {
                    courseListLibXDoc = new XmlDocument();
                    courseListLibXDoc.LoadXml(str);
                    courseListLoaded = true;
                }, (string str) =>
                {
                    courseListLoaded = true;
                }));
            }
        }

        /// <summary>
        /// Joins a root and a relative url with a single slash between them. A root ending in "/"
        /// plus "/Lib.xml" drops the extra slash, and a root without a trailing slash plus
        /// "Lib.xml" gets one added. When exactly one side already has the slash, the two are
        /// concatenated unchanged. The parameter hides the field of the same name, so only the
        /// value passed in is used.
        /// </summary>
        string CombineServerUrl(string serverStaticUrlRoot, string relativeURL)
        {
            // With an empty root the url is built on a fixed default host and port, adding a slash
            // only when the relative part lacks one.
            if (string.IsNullOrEmpty(serverStaticUrlRoot))
            {
                if (relativeURL.StartsWith("/"))
                {
                    return "http://" + "server.example" + ":" + "9800" + relativeURL;
                }
                else
                {
                    return "http://" + "server.example" + ":" + "9800" + "/" + relativeURL;
                }
            }

            if (serverStaticUrlRoot.EndsWith("/"))
            {
                if (relativeURL.StartsWith("/"))
                {
                    return serverStaticUrlRoot + relativeURL.Remove(0, 1);
                }
            }
            else
            {
                if (!relativeURL.StartsWith("/"))
                {
                    return serverStaticUrlRoot + "/" + relativeURL;
                }
            }
            return serverStaticUrlRoot + relativeURL;
        }

        /// <summary>
        /// 解析系统配置文件
        /// </summary>
        /// <param name="xmlDoc"></param>
        private void ParseSystemSetting(XmlDocument xmlDoc)
        {
            // Expects a Root element; a document without one leaves rootNode null, and the next
            // SelectSingleNode call throws. This runs for the local file and again for the remote
            // one, so later values overwrite earlier ones and the list-building steps append.
            rootNode = xmlDoc.SelectSingleNode("Root");
            #region 共同解析
            XmlNode xNode;

            // secondDomainName is set further down in this same method, so during the first parse
            // it is still empty; a three-part host found then only affects the next parse, such as
            // that of the remote setting file.
            if(string.IsNullOrEmpty(secondDomainName))
            {
                xNode = rootNode.SelectSingleNode("System/Logo");
                if (xNode != null && !string.IsNullOrEmpty(xNode.InnerText))
                {
                    StartCoroutine(ResManager.Instance.LoadImgFromStreamingAssetsPath(xNode.InnerText, SetSystemLogo));
                }

                xNode = rootNode.SelectSingleNode("System/IndexBG");
                if (xNode != null && !string.IsNullOrEmpty(xNode.InnerText))
                {
                    StartCoroutine(ResManager.Instance.LoadImgFromStreamingAssetsPath(xNode.InnerText, SetSystemIndexBG));
                }
            }
            else
            {
                // Looks for a Version element under System/Index whose id attribute equals the
                // second-level label. Its logoUrl attribute gives the logo and its text gives the
                // index background.
                xNode = rootNode.SelectSingleNode("System/Index/Version[@id='" + secondDomainName + "']");
                if (xNode != null)
                {
                    XmlElement xe = xNode as XmlElement;
                    if (xNode.Attributes["logoUrl"] != null && xNode.Attributes["logoUrl"].Value != "")
                    {
                        StartCoroutine(ResManager.Instance.LoadImgFromStreamingAssetsPath(xNode.Attributes["logoUrl"].Value, (Texture2D tex2D) =>
                        {
                            if (tex2D != null)
                            {
                                systemLogo = Sprite.Create(tex2D, new Rect(0, 0, tex2D.width, tex2D.height), Vector2.zero);
                            }
                        }));
                    }
                    if (!string.IsNullOrEmpty(xNode.InnerText))
                    {
                        StartCoroutine(ResManager.Instance.LoadImgFromStreamingAssetsPath(xe.InnerText, SetSystemIndexBG));
                    }

                    // The matching Version element must carry name and authorize attributes, or
                    // reading .Value from the missing attribute throws.
                    SystemSetting.about_platformName = xe.Attributes["name"].Value;
                    SystemSetting.about_authorizeFileUrl = xe.Attributes["authorize"].Value;
                    SystemSetting.about_authorizeObjectName = xe.Attributes["authorize"].Value;

                }
                else
                {
                    // With a second-level label but no matching Version, only the background falls
                    // back to System/IndexBG; the logo keeps its earlier value.
                    xNode = rootNode.SelectSingleNode("System/IndexBG");
                    if (xNode != null && !string.IsNullOrEmpty(xNode.InnerText))
                    {
                        StartCoroutine(ResManager.Instance.LoadImgFromStreamingAssetsPath(xNode.InnerText, SetSystemIndexBG));
                    }
                    else
                    {
                        Debug.Log("rootNode.SelectSingleNode(\"System/IndexBG\") ===== null");
                    }
                }

                
            }
            
            xNode = rootNode.SelectSingleNode("System/About");
            if (xNode != null)
            {
                SetAboutInfo(xNode);
            }
            else
            {
                Debug.Log("rootNode.SelectSingleNode(\"Root/System/About\")  ===== null:");
            }

            #region 帮助
            xNode = rootNode.SelectSingleNode("System/Helps");
            if (xNode != null)
            {
                SetHelpsInfo(xNode);
            }
            else
            {
                Debug.Log("该系统配置文件未包含Helps节点");
            }
            #endregion


            #region 服务器资源列表
            // A ServerList node's text replaces the list location, and the list is fetched on
            // every parse that has the node, appending to remoteServers each time.
            xNode = rootNode.SelectSingleNode("ServerList");
            if (xNode != null)
            {
                if (xNode.InnerText != remoteServerListsUrl)
                {
                    remoteServerListsUrl = xNode.InnerText;
                }
                LoadRemoteServersList();
            }
            else if (remoteServerListsUrl == null)
            {
                Debug.Log("该系统配置文件未包含ServerList节点");
                remoteServerListsUrl = "http://server.example:9800/ServerList.lib";

                LoadRemoteServersList();

            }
            #endregion

            #region 当前资源服务Url
            xNode = rootNode.SelectSingleNode("ServerStaticUrlRoot");
            if (xNode != null && xNode.InnerText != "")
            {
                serverStaticUrlRoot = xNode.InnerText;
                string[] urlmessage = serverStaticUrlRoot.Replace("http://", "").Split(':');
                serverSourceIP = urlmessage[0];
                string _port = urlmessage[1];
                if (_port.EndsWith("/") || _port.EndsWith("\\"))
                {
                    serverSourcePort = _port.Remove(_port.Length - 1);
                }
                else
                {
                    serverSourcePort = _port;
                }

                string[] strArry = serverSourceIP.Split('.');
                //检测二级域名
                if (strArry.Length == 3)
                {
                    secondDomainName = strArry[0];
                    Debug.Log("存在二级域名：" + secondDomainName);
                }
            }
            #endregion

            #region 当前资源数据服务Url
            // Same parsing as for the static root, applied to the request root, but without the
            // second-level domain check.
            xNode = rootNode.SelectSingleNode("ServerRequestUrlRoot");
            if (xNode != null && xNode.InnerText != "")
            {
                serverRequestUrlRoot = xNode.InnerText;
                string[] urlmessage = serverRequestUrlRoot.Replace("http://", "").Split(':');
                serverRequestIP = urlmessage[0];
                string _port = urlmessage[1];
                if (urlmessage[1].EndsWith("/") || urlmessage[1].EndsWith("\\"))
                {
                    serverRequestPort = _port.Remove(_port.Length - 1);
                }
                else
                {
                    serverRequestPort = _port;
                }
            }
            #endregion

            #region 外部请求的资源集合
            // Every ExtServerRequestUrlRoot element with an id becomes an entry mapping that id to
            // its text, which the "ext" launch argument looks up later. Dictionary.Add throws on a
            // repeated id. The dictionary is rebuilt only when such elements exist, so otherwise
            // entries from an earlier parse remain.
            XmlNodeList xnl = rootNode.SelectNodes("ExtServerRequestUrlRoot");
            if (xnl != null && xnl.Count > 0)
            {
                dicFromServerIdToDataServerRequestUrlRoot = new Dictionary<string, string>();
                for (int i = 0, iMax = xnl.Count; i < iMax; i++)
                {
                    if ((xnl[i] as XmlElement).HasAttribute("id"))
                    {
                        dicFromServerIdToDataServerRequestUrlRoot.Add(xnl[i].Attributes["id"].Value, xnl[i].InnerText);
                    }
                }
            }

            // When no element carries an id, the text of the first ExtServerRequestUrlRoot element
            // becomes the external data root directly.
            if (dicFromServerIdToDataServerRequestUrlRoot == null || dicFromServerIdToDataServerRequestUrlRoot.Count == 0)
            {
                xNode = rootNode.SelectSingleNode("ExtServerRequestUrlRoot");
                if (xNode != null && xNode.InnerText != "")
                {
                    extServerRequestUrlRoot = xNode.InnerText;
                }
            }
            #endregion

            #region 当前最新版本的地址Url
            xNode = rootNode.SelectSingleNode("VersionConfig");
            if (xNode != null && xNode.InnerText != "")
            {
                remoteNewestVersionUrlPara = xNode.InnerText;
            }
            #endregion


            #region 远程系统设置地址
            // The remote setting is fetched only when a static root is known, and its path is
            // joined onto that root. Once it loads, it goes through this same parse and then
            // ParseDataServerInfo chooses the adapter, so within this class adapter selection runs
            // only after a successful remote setting download.
            xNode = rootNode.SelectSingleNode("NetSystemSetting");
            if (xNode != null && serverStaticUrlRoot != "")
            {
                netSystemSettingUrl = CombineServerUrl(serverStaticUrlRoot, xNode.InnerText);

                StartCoroutine(ResManager.Instance.LoadOnceTxtFromStreamingAssetsPath(netSystemSettingUrl, content =>
                {
                    LoadNetSystemSetting(content);

                    ParseDataServerInfo();
                }, error =>
                {
                    netSystemSettingLoaded = true;
                    Debug.Log(error);
                }));
            }
            #endregion

            #region 远程课程库地址
            // The remote catalog is handed to LoadNetCourseLib; a failed download still sets
            // netCourseListLoaded so that waiting code finishes.
            xNode = rootNode.SelectSingleNode("NetCourseLib");
            if (xNode != null && serverStaticUrlRoot != "")
            {
                netCourseLibUrl = CombineServerUrl(serverStaticUrlRoot, xNode.InnerText);
                StartCoroutine(ResManager.Instance.LoadOnceTxtFromStreamingAssetsPath(netCourseLibUrl, LoadNetCourseLib, (string error) =>
                {
                    netCourseListLoaded = true;
                    Debug.Log(error);
                }));
            }

            // The download page is joined onto the static root; with an empty root,
            // CombineServerUrl uses its default host instead.
            xNode = rootNode.SelectSingleNode("Download");
            if (xNode != null)
            {
                downloadPageUrl = CombineServerUrl(serverStaticUrlRoot, xNode.InnerText);
            }
            #endregion
            #region cuss中的scene列表

            // Each Scenes/src element needs name, url and para attributes; a missing one makes
            // .Value on null throw and stops the rest of the parse.
            XmlNodeList xnl_cusss = rootNode.SelectNodes("Scenes/src");
            for (int i = 0, iMax = xnl_cusss.Count; i < iMax; i++)
            {
                CussUnit _curCussUnit = new CussUnit();
                _curCussUnit.name = xnl_cusss[i].Attributes["name"].Value;
                _curCussUnit.url = xnl_cusss[i].Attributes["url"].Value;
                _curCussUnit.para = xnl_cusss[i].Attributes["para"].Value;

                // A non-empty thumbnail attribute is used as given. Otherwise a folder url ending
                // in "[cuss]" maps to a png of the same base name inside that folder, and a
                // ".cuss" url maps to the same path ending in ".png": "Scenes/Lab[cuss]" gives
                // "Scenes/Lab[cuss]/Lab.png" and "Scenes/Lab.cuss" gives "Scenes/Lab.png". Replace
                // changes every occurrence in the url, and any other url leaves thumbnailUrl
                // unset.
                if ((xnl_cusss[i] as XmlElement).HasAttribute("thumbnail"))
                {
                    if (string.IsNullOrEmpty(xnl_cusss[i].Attributes["thumbnail"].Value))
                    {
                        if (_curCussUnit.url.EndsWith("[cuss]"))
                        {
                            _curCussUnit.thumbnailUrl = _curCussUnit.url + "/" + Path.GetFileName(_curCussUnit.url).Replace("[cuss]", ".png");
                        }
                        else if (_curCussUnit.url.EndsWith(".cuss"))
                        {
                            _curCussUnit.thumbnailUrl = _curCussUnit.url.Replace(".cuss", ".png");
                        }
                    }
                    else
                    {
                        _curCussUnit.thumbnailUrl = xnl_cusss[i].Attributes["thumbnail"].Value;
                    }
                }
                else
                {
                    if (_curCussUnit.url.EndsWith("[cuss]"))
                    {
                        _curCussUnit.thumbnailUrl = _curCussUnit.url + "/" + Path.GetFileName(_curCussUnit.url).Replace("[cuss]", ".png");
                    }
                    else if (_curCussUnit.url.EndsWith(".cuss"))
                    {
                        _curCussUnit.thumbnailUrl = _curCussUnit.url.Replace(".cuss", ".png");
                    }
                }
                cussSceneUnits.Add(_curCussUnit);
            }

            #endregion


            #endregion


            loaded = true;
        }

        void LoadNetSystemSetting(string content)
        {
            // netSystemSettingLoaded is raised only after ParseSystemSetting returns, so by the
            // time Update loads help, helpPages already holds the pages from both files.
            netSystemSettingXDoc = new XmlDocument();
            netSystemSettingXDoc.LoadXml(content);
            ParseSystemSetting(netSystemSettingXDoc);
            netSystemSettingLoaded = true;
        }

        void LoadNetCourseLib(string content)
        {
            // Keeps the remote catalog separate from courseListLibXDoc; nothing here merges the
            // two.
            netCourseLibXDoc = new XmlDocument();
            netCourseLibXDoc.LoadXml(content);
            netCourseListLoaded = true;
        }

        void LoadNetDiscoveryLib(string content)
        {
            netDiscoveryLibXDoc = new XmlDocument();
            netDiscoveryLibXDoc.LoadXml(content);
            netDiscoverDocLoaded = true;
        }

        /// <summary>
        /// Launch arguments are read on WebGL and the desktop players (Windows, Linux). Everywhere
        /// else, and when Args is empty, the "isvr" adapter is requested.
        /// </summary>
        void ParseDataServerInfo()
        {
            // WindowsEditor is treated like the desktop players here, but the Linux editor and all
            // macOS targets fall through to the default adapter.
            if (Application.platform == RuntimePlatform.WebGLPlayer || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.LinuxPlayer)
            {

                if (!string.IsNullOrEmpty(Args))
                {
                    // "ext=A&src=42" yields the pairs ("ext","A") and ("src","42"). Splitting on
                    // '=' keeps only the text up to a second '='. Each item without '=' sends its
                    // own default-adapter message, so "a&b" sends it twice.
                    string[] args = Args.Split('&');
                    foreach (var item in args)
                    {
                        string[] pair = item.Split('=');
                        if (pair.Length > 1)
                        {
                            switch (pair[0])
                            {
                                // A token key is accepted and ignored.
                                case "token":
                                    break;
                                case "ext":
                                    // The ext value first selects a data root from the id map read
                                    // from the setting file; when the id is absent from the map,
                                    // the external root is left unchanged.
                                    if (dicFromServerIdToDataServerRequestUrlRoot != null)
                                    {
                                        if (dicFromServerIdToDataServerRequestUrlRoot.ContainsKey(pair[1]))
                                        {
                                            extServerRequestUrlRoot = dicFromServerIdToDataServerRequestUrlRoot[pair[1]];
                                        }
                                    }
                                    Debug.Log("SystemSetting.Instance.extServerRequestUrlRoot:" + extServerRequestUrlRoot);
                                    // Only these five values choose an adapter; any other ext
                                    // value sends no adapter message at all.
                                    switch (pair[1])
                                    {
                                        case "ilabx":
                                            extServer = ExtServer.ilabx;
                                            curExtServerName = "国家虚拟仿真实验教学课程共享平台";
                                            gameObject.SendMessage("InitializeDataServerAdapter", "ilabx");
                                            break;
                                        case "ilabxtest":
                                            extServer = ExtServer.ilabxtest;
                                            curExtServerName = "国家虚拟仿真实验教学课程共享平台(测试专用）";
                                            gameObject.SendMessage("InitializeDataServerAdapter", "ilabxtest");
                                            break;
                                        case "tfstatic":
                                            extServer = ExtServer.tfstatic;
                                            curExtServerName = "示例虚拟现实教学平台";
                                            gameObject.SendMessage("InitializeDataServerAdapter", "tfstatic");
                                            break;
                                        case "isvr":
                                            extServer = ExtServer.isvr;
                                            curExtServerName = "虚拟仿真资源平台";
                                            gameObject.SendMessage("InitializeDataServerAdapter", "isvr");
                                            break;
                                        case "smartedu":
                                            extServer = ExtServer.smartedu;
                                            curExtServerName = "国家智慧教育公共服务平台";
                                            gameObject.SendMessage("InitializeDataServerAdapter", "smartedu");
                                            break;
                                    }

                                    break;
                                case "src":
                                    srcIDbyExtRequest = pair[1];

                                    break;
                            }
                        }
                        else
                        {
                            gameObject.SendMessage("InitializeDataServerAdapter", "isvr");
                        }
                    }

                    // A src value seen anywhere in the arguments marks that resource to be opened,
                    // whatever order the pairs came in.
                    if (!string.IsNullOrEmpty(srcIDbyExtRequest))
                    {
                        isOpenSrc = true;
                        openSrcID = srcIDbyExtRequest;
                    }

                }
                else
                {
                    gameObject.SendMessage("InitializeDataServerAdapter", "isvr");
                }
            }
            else
            {
                gameObject.SendMessage("InitializeDataServerAdapter", "isvr");
            }
        }

        private void Update()
        {
            // Waits until the controller manager reports a handled interactive type, so
            // CtrllerManager.instance must exist on every frame until then. Mouse-and-keyboard
            // counts as Web on WebGL and as PCMK elsewhere; all wand and glove types count as
            // CAVE.
            if (!platformNumSet)
            {
                switch (GeneralCtrller.CtrllerManager.instance.interactiveType)
                {
                    case GeneralCtrller.InteractiveType.PCMK:
                        if (Application.platform == RuntimePlatform.WebGLPlayer)
                        {
                            curPlatformNum = PlatformNum.Web;
                        }
                        else
                        {
                            curPlatformNum = PlatformNum.PCMK;
                        }

                        platformNumSet = true;
                        break;
                    case GeneralCtrller.InteractiveType.OnlyWand:
                    case GeneralCtrller.InteractiveType.WandLCD:
                    case GeneralCtrller.InteractiveType.WandLB:
                    case GeneralCtrller.InteractiveType.WandVue:
                    case GeneralCtrller.InteractiveType.WandLCDVue:
                    case GeneralCtrller.InteractiveType.WandKB:
                    case GeneralCtrller.InteractiveType.WandNun:
                    case GeneralCtrller.InteractiveType.WandMultiVue:
                    case GeneralCtrller.InteractiveType.WandMultiLCD:
                    case GeneralCtrller.InteractiveType.Glove:
                    case GeneralCtrller.InteractiveType.GloveLCD:
                    case GeneralCtrller.InteractiveType.GloveVue:
                    case GeneralCtrller.InteractiveType.GloveKB:
                        curPlatformNum = PlatformNum.CAVE;
                        platformNumSet = true;
                        break;
                    case GeneralCtrller.InteractiveType.ViveController:
                        curPlatformNum = PlatformNum.VR;
                        platformNumSet = true;
                        break;
                    case GeneralCtrller.InteractiveType.Android:
                        curPlatformNum = PlatformNum.Android;
                        platformNumSet = true;
                        break;
                    case GeneralCtrller.InteractiveType.VREdge:
                        curPlatformNum = PlatformNum.RhinoEdge;
                        platformNumSet = true;
                        break;
                }
            }



            // Help images load once. Off WebGL with both server IPs known, they load after the
            // remote setting; with either IP empty, as soon as the local document exists. On WebGL
            // they load only after the remote setting.
            if (!helpPagesLoaded)
            {
                if (Application.platform != RuntimePlatform.WebGLPlayer)
                {
                    if (Instance.serverRequestIP != "" && Instance.serverSourceIP != "")
                    {
                        if (netSystemSettingLoaded && !helpLoading)
                        {
                            LoadHelp();
                        }
                    }
                    else if (localSystemSettingXmlDoc != null && !helpLoading)
                    {
                        LoadHelp();
                    }
                }
                else if (netSystemSettingLoaded && !helpLoading)
                {
                    LoadHelp();
                }
            }


            // The license poll below is skipped on WebGL.
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                return;
            }
            if (Time.time - preTime > intervalTime)
            {
                preTime = Time.time;
                // The role comes from the verified license and is read again every intervalTime
                // seconds, overwriting any value set earlier through SetUserType(UserType).
                if (GeneralLicense.PlatformLicenseManager.Instance != null && GeneralLicense.PlatformLicenseManager.Instance.verified)
                {
                    SetUserType(LicenseUtility.PlatformLicense.CustomRole);
                }
            }

        }

        public void SaveCourseListFile()
        {
            // Overwrites the persistent catalog with courseListLibXDoc as UTF-8 without a byte
            // order mark; it relies on the SystemSetting folder created by
            // InitializeLocalSystemConfigFiles.
            StreamWriter sw = new StreamWriter(Path.Combine(Application.persistentDataPath, courseListFileUrl), false, new System.Text.UTF8Encoding(false));
            courseListLibXDoc.Save(sw);
            sw.Close();
            sw.Dispose();
        }

        public void SaveCffFile()
        {
            // Writes only when the persistent copy already exists, so it never creates the file;
            // localSystemSettingXmlDoc must be non-null in that case.
            if (File.Exists(Application.persistentDataPath + "/SystemSetting/SystemSetting.cff"))
            {
                StreamWriter sw = new StreamWriter(Application.persistentDataPath + "/SystemSetting/SystemSetting.cff", false, new System.Text.UTF8Encoding(false));
                localSystemSettingXmlDoc.Save(sw);
                sw.Close();
                sw.Dispose();
            }
        }

        /// <summary>
        /// 设置当前用户类型
        /// </summary>
        /// <param name="_userType"></param>
        internal void SetUserType(UserType _userType)
        {
            curUserType = _userType;
            Debug.Log("当前用户类型 ：" + curUserType.ToString());
        }

        /// <summary>
        /// 设置当前用户类型
        /// </summary>
        /// <param name="_roleType"></param>
        internal void SetUserType(GeneralLicense.Utility.RoleType _roleType)
        {
            // Role values that are not listed leave curUserType as it was.
            switch (_roleType)
            {
                case GeneralLicense.Utility.RoleType.General:
                    curUserType = UserType.General;
                    break;
                case GeneralLicense.Utility.RoleType.Teacher:
                    curUserType = UserType.Teacher;
                    break;
                case GeneralLicense.Utility.RoleType.Developer:
                    curUserType = UserType.Developer;
                    break;
                case GeneralLicense.Utility.RoleType.God:
                    curUserType = UserType.God;
                    break;
            }
        }

        /// <summary>
        /// 设置平台Logo和首页背景图
        /// </summary>
        /// <param name="tex2D"></param>
        private void SetSystemLogo(Texture2D tex2D)
        {
            // A null texture from a failed load keeps the previous sprite. The zero pivot puts the
            // sprite origin at its bottom-left corner.
            if (tex2D != null)
            {
                systemLogo = Sprite.Create(tex2D, new Rect(0, 0, tex2D.width, tex2D.height), Vector2.zero);
            }
        }

        private void SetSystemIndexBG(Texture2D tex2D)
        {
            if (tex2D != null)
            {
                systemIndexBG = Sprite.Create(tex2D, new Rect(0, 0, tex2D.width, tex2D.height), Vector2.zero);
            }
        }


        /// <summary>
        /// 设置关于信息
        /// </summary>
        /// <param name="_aboutXN"></param>
        private void SetAboutInfo(XmlNode _aboutXN)
        {
            about_version = _aboutXN.SelectSingleNode("Version").InnerText;

            // With a second-level label, the name and authorize values come from the matching
            // Version element, which ParseSystemSetting reads before calling this method.
            if (string.IsNullOrEmpty(secondDomainName))
            {
                about_platformName = _aboutXN.SelectSingleNode("Name").InnerText;
                about_authorizeFileUrl = _aboutXN.SelectSingleNode("Authorize").InnerText;
                about_authorizeObjectName = _aboutXN.SelectSingleNode("Authorize").InnerText;
            }

            // WebGL gets a fixed text in place of a machine code.
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                about_serialNum = "ImageSpace";
            }
            else
            {
                about_serialNum = LicenseUtility.GetMachineCode();
            }

            about_websiteUrl = _aboutXN.SelectSingleNode("Website").InnerText;
            about_weChatPicUrl = _aboutXN.SelectSingleNode("WeChat").InnerText;
            about_copyright = _aboutXN.SelectSingleNode("Copyright").InnerText;

            // The image is loaded from the url text of the WeChat node, and the sprite is made
            // only if a texture arrives.
            StartCoroutine(ResManager.Instance.LoadImgFromStreamingAssetsPath(about_weChatPicUrl, (Texture2D tex2D) =>
            {
                if (tex2D != null)
                {
                    about_weChatSprite = Sprite.Create(tex2D, new Rect(0, 0, tex2D.width, tex2D.height), Vector2.zero);
                }
            }));
        }

        /// <summary>
        /// 设置帮助信息
        /// </summary>
        /// <param name="_helpXN"></param>
        private void SetHelpsInfo(XmlNode _helpXN)
        {
            // A Help element is kept only when both id and url are non-empty; name may be empty.
            // Pages from the local and the remote setting file are both appended, so the same page
            // can appear twice.
            XmlNodeList xnl = _helpXN.SelectNodes("Help");
            if (xnl != null && xnl.Count > 0)
            {
                for (int i = 0, iMax = xnl.Count; i < iMax; i++)
                {
                    XmlElement xe = xnl[i] as XmlElement;
                    string _id = "", _name = "", _url = "";
                    if (xe.HasAttribute("id"))
                    {
                        _id = xe.GetAttribute("id");
                    }
                    if (xe.HasAttribute("name"))
                    {
                        _name = xe.GetAttribute("name");
                    }
                    if (xe.HasAttribute("url"))
                    {
                        _url = xe.GetAttribute("url");
                    }
                    if (_url != "" && _id != "")
                    {
                        HelpPageData curHPD = new HelpPageData();
                        curHPD.id = _id;
                        curHPD.name = _name;
                        curHPD.url = _url;
                        helpPages.Add(curHPD);
                    }


                }
            }
        }
        private void LoadHelp()
        {
            helpLoading = true;
            // Starts one image load per page; the count is read once, before any callback runs. A
            // failed image removes its page so it no longer blocks completion, and every callback
            // judges completion again.
            for (int j = 0, jMax = helpPages.Count; j < jMax; j++)
            {
                HelpPageData hpd = helpPages[j];
                // hpd is declared inside the loop, so each callback sees its own page rather than
                // the last one.
                StartCoroutine(ResManager.Instance.LoadImgFromStreamingAssetsPath(hpd.url, (Texture2D tex2D) =>
                {
                    if (tex2D == null)
                    {
                        helpPages.Remove(hpd);
                    }
                    else
                    {
                        hpd.pageSprite = Sprite.Create(tex2D, new Rect(0, 0, tex2D.width, tex2D.height), Vector2.zero);
                    }
                    JudgeHelpPageLoaded();
                }));
            }
            // With no help pages no callback runs, so the empty list is judged here.
            if (helpPages.Count == 0)
            {
                JudgeHelpPageLoaded();
            }
        }

        /// <summary>
        /// 判断帮助页面是否均已加载完成
        /// </summary>
        void JudgeHelpPageLoaded()
        {
            // Starts true and combines every page's sprite check with AND. An empty list leaves it
            // true; with three pages of which two have loaded it stays false until the third
            // callback sets that sprite or removes the page.
            helpPagesLoaded = true;
            for (int i = 0, iMax = helpPages.Count; i < iMax; i++)
            {
                helpPagesLoaded = helpPagesLoaded && helpPages[i].pageSprite != null;
            }
        }

        /// <summary>
        /// 设置远程资源服务器信息
        /// </summary>
        /// <param name="_serverListXN"></param>
        private void SetRemoteServersInfo(XmlNode _serverListXN)
        {
            XmlNodeList xnl = _serverListXN.SelectNodes("Help");
            if (xnl != null && xnl.Count > 0)
            {
                for (int i = 0, iMax = xnl.Count; i < iMax; i++)
                {
                    XmlElement xe = xnl[i] as XmlElement;
                    string _id = "", _name = "", _url = "";
                    if (xe.HasAttribute("id"))
                    {
                        _id = xe.GetAttribute("id");
                    }
                    if (xe.HasAttribute("name"))
                    {
                        _name = xe.GetAttribute("name");
                    }
                    if (xe.HasAttribute("url"))
                    {
                        _url = xe.GetAttribute("url");
                    }
                    if (_url != "" && _id != "")
                    {
                        HelpPageData curHPD = new HelpPageData();
                        curHPD.id = _id;
                        curHPD.name = _name;
                        curHPD.url = _url;
                        helpPages.Add(curHPD);
                        Debug.Log("hpd.url : " + curHPD.url);
                    }


                }
            }
        }

        //加载远程资源服务列表
        private void LoadRemoteServersList()
        {
            // Each root/server element becomes one RemoteServer, with spaces removed from the
            // address and port attributes; attributes that are absent leave the RemoteServer
            // defaults. Entries are appended, and a failed download is ignored without a log.
            StartCoroutine(ResManager.Instance.LoadOnceTxtFromStreamingAssetsPath(remoteServerListsUrl, (string str) =>
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(str);
                XmlNodeList xnl = xmlDoc.SelectNodes("root/server");
                if (xnl != null)
                {
                    for (int i = 0, iMax = xnl.Count; i < iMax; i++)
                    {
                        XmlElement xe = xnl[i] as XmlElement;

                        RemoteServer curRemoteServer = new RemoteServer();
                        if (xe.HasAttribute("org"))
                        {
                            curRemoteServer.org = xe.GetAttribute("org");
                        }
                        if (xe.HasAttribute("name"))
                        {
                            curRemoteServer.name = xe.GetAttribute("name");
                        }
                        if (xe.HasAttribute("sourceIP"))
                        {
                            curRemoteServer.sourceIP = xe.GetAttribute("sourceIP").Replace(" ", "");
                        }
                        if (xe.HasAttribute("sourcePort"))
                        {
                            curRemoteServer.sourcePort = xe.GetAttribute("sourcePort").Replace(" ", "");
                        }
                        if (xe.HasAttribute("requestIP"))
                        {
                            curRemoteServer.requestIP = xe.GetAttribute("requestIP").Replace(" ", "");
                        }
                        if (xe.HasAttribute("requestPort"))
                        {
                            curRemoteServer.requestPort = xe.GetAttribute("requestPort").Replace(" ", "");
                        }
                        remoteServers.Add(curRemoteServer);
                    }
                }
                else
                {
                    Debug.Log("没有找到远程服务器列表文件");
                }
            }, (string str) =>
            {
            }));
        }

        static public void ClearCache()
        {

            Debug.Log("清空Cache缓存资源 ：" + Path.Combine(Application.persistentDataPath, "SrcCache"));
            // Deletes only the files directly inside SrcCache; subfolders and the folder itself
            // remain, and cacheDir is reassigned on every call.
            cacheDir = new DirectoryInfo(Path.Combine(Application.persistentDataPath, "SrcCache"));
            if (cacheDir.Exists)
            {
                FileInfo[] caches = cacheDir.GetFiles();

                foreach (FileInfo fi in caches)
                {
                    fi.Delete();
                };

                Debug.Log("Cache缓存已删除");
            }

            Debug.Log("Cache缓存资源已清空");
        }


        static public void ClearStreamingCache()
        {
            Debug.Log("清空streamingCacheDir缓存资源 ：" + Path.Combine(Application.streamingAssetsPath, "SrcCache"));

            // Works the same way as ClearCache, but on the StreamingAssets cache folder.
            streamingCacheDir = new DirectoryInfo(Path.Combine(Application.streamingAssetsPath, "SrcCache"));
            if (streamingCacheDir.Exists)
            {
                FileInfo[] caches = streamingCacheDir.GetFiles();

                foreach (FileInfo fi in caches)
                {
                    fi.Delete();
                };

                Debug.Log("StreamingCacheDir缓存已删除");
            }

            Debug.Log("StreamingCacheDir缓存资源已清空");
        }

        static public void ClearCache(string srcOriUrl)
        {
            // A cached resource file is named by the string form of Hash128.Compute applied to its
            // original url, so the same url always maps to the same file name.
            Hash128 srcCachedHash128 = Hash128.Compute(srcOriUrl);

            Debug.Log("清空Cache缓存资源 ：" + Path.Combine(Application.persistentDataPath, "SrcCache"));
            FileInfo srcCache = new FileInfo(Path.Combine(Application.persistentDataPath, "SrcCache", srcCachedHash128.ToString()));


            if (srcCache.Exists)
            {
                srcCache.Delete();

                Debug.Log("当前资源的缓存已删除");
            }
            else
            {
                Debug.Log("当前资源未缓存");
            }
        }

        static public void ClearSetting()
        {
            Debug.Log("清空系统设置：" + Path.Combine(Application.persistentDataPath, "SystemSetting"));

            // Removing the persistent copies makes the next start copy both files from
            // StreamingAssets again.
            DirectoryInfo srcDir = new DirectoryInfo(Path.Combine(Application.persistentDataPath, "SystemSetting"));
            if (srcDir.Exists)
            {
                FileInfo[] srcCaches = srcDir.GetFiles();

                foreach (FileInfo fi in srcCaches)
                {
                    fi.Delete();
                };

                Debug.Log("系统设置已删除");
            }

            Debug.Log("系统设置已清空");
        }

        static public void ResetCache()
        {
            Debug.Log("重置系统设置");

            // Clears the persistent cache and the persistent settings; the StreamingAssets cache
            // is not touched.
            ClearCache();

            ClearSetting();

            Debug.Log("系统设置已重置");
        }

        public void ChangeServerIP(InputField _serverSourceIPIF, InputField _serverRequestIPIF, InputField _serverSourcePortIF, InputField _serverRequestPortIF, System.Action<string> failAction)
        {
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                return;
            }
            // Reads the four field texts and hands them to the string overload, which does all the
            // checks.
            ChangeServerIP(_serverSourceIPIF.text, _serverRequestIPIF.text, _serverSourcePortIF.text, _serverRequestPortIF.text, failAction);
        }

        public void ChangeServerIP(string _serverSourceIP, string _serverRequestIP, string _serverSourcePort, string _serverRequestPort, System.Action<string> failAction)
        {
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                return;
            }
            // The checks run in argument order and stop at the first empty value. Both address
            // checks report the same message, and both port checks share another.
            if (string.IsNullOrEmpty(_serverSourceIP))
            {
                if (failAction != null)
                {
                    failAction.Invoke("资源IP地址不合法");
                }
                return;
            }
            if (string.IsNullOrEmpty(_serverRequestIP))
            {
                if (failAction != null)
                {
                    failAction.Invoke("资源IP地址不合法");
                }
                return;
            }
            if (string.IsNullOrEmpty(_serverSourcePort))
            {
                if (failAction != null)
                {
                    failAction.Invoke("资源端口号不合法");
                }
                return;
            }
            if (string.IsNullOrEmpty(_serverRequestPort))
            {
                if (failAction != null)
                {
                    failAction.Invoke("资源端口号不合法");
                }
                return;
            }


            _serverSourceIP = _serverSourceIP.Replace(" ", "");
            _serverSourcePort = _serverSourcePort.Replace(" ", "");
            Instance.serverStaticUrlRoot = "http://" + _serverSourceIP + ":" + _serverSourcePort + "/";
            serverSourceIP = _serverSourceIP;
            serverSourcePort = _serverSourcePort;

            _serverRequestIP = _serverRequestIP.Replace(" ", "");
            _serverRequestPort = _serverRequestPort.Replace(" ", "");
            Instance.serverRequestUrlRoot = "http://" + _serverRequestIP + ":" + _serverRequestPort + "/";
            serverRequestIP = _serverRequestIP;
            serverRequestPort = _serverRequestPort;

            // The changes reach disk only when the document was loaded and SaveCffFile finds the
            // persistent file; otherwise they last only for this run.
            if (localSystemSettingXmlDoc != null)
            {
                XmlNode xNode = localSystemSettingXmlDoc.SelectSingleNode("Root/ServerStaticUrlRoot");
                if (xNode != null)
                {
                    xNode.InnerText = Instance.serverStaticUrlRoot;
                }
                xNode = localSystemSettingXmlDoc.SelectSingleNode("Root/ServerRequestUrlRoot");
                if (xNode != null)
                {
                    xNode.InnerText = Instance.serverRequestUrlRoot;
                }


                SaveCffFile();
            }
            else
            {
                Debug.Log("localSystemSettingXmlDoc = null");
            }
        }


        public void BindLocalSrc(string srcPackagePath, System.Action doneAction, System.Action<string> failedAction)
        {
            // The package is extracted into a folder under persistentDataPath named after the
            // package file without its extension. The unzip callback passes the path of the config
            // file whose text is the license. failedAction is also handed to the unzip routine for
            // its own failures.
            string taskFolderPath = Path.Combine(Application.persistentDataPath, Path.GetFileNameWithoutExtension(srcPackagePath));

            StartCoroutine(GeneralUtility.UnzipBindingSrcPackage(srcPackagePath, taskFolderPath, (string configFilePath) =>
            {
                StreamReader sr = new StreamReader(configFilePath, System.Text.Encoding.UTF8);
                string licenseText = sr.ReadToEnd();
                sr.Close();


                // The first free slot is chosen before the license is decoded. If all slots are
                // taken, tempInt stays -1 and the fail callback reports it.
                int tempInt = -1;
                for (int i = 0; i < bindingMaxCount; i++)
                {
                    if (bindingPosStatuses[i] == false)
                    {
                        tempInt = i;
                        break;
                    }
                }

                if (tempInt >= 0 && tempInt < bindingMaxCount)
                {
                    Debug.Log("licenseText:" + licenseText);
                    LocalSrcBindingInfo localSrcBindingInfo = ParseBindingLocalSrc(licenseText);//解码许可串，返回LocalSrcBindingInfo数据信息
                    if (localSrcBindingInfo != null)
                    {
                        // A full list fails here even when a free slot was found above.
                        if (localSrcBindingInfoList.Count < bindingMaxCount)
                        {
                            // Binding a package whose decoded path is already bound reuses that
                            // entry's slot. The list keeps the old entry, and only the stored
                            // license text for that slot is replaced.
                            bool isExist = false;
                            for (int i = 0; i < localSrcBindingInfoList.Count; i++)
                            {
                                if (localSrcBindingInfoList[i].path == localSrcBindingInfo.path)
                                {
                                    isExist = true;
                                    tempInt = localSrcBindingInfoList[i].localNum;
                                    localSrcBindingInfo.localNum = tempInt;
                                    bindingPosStatuses[tempInt] = true;
                                    break;
                                }
                            }

                            if (!isExist)
                            {
                                localSrcBindingInfo.localNum = tempInt;
                                localSrcBindingInfoList.Add(localSrcBindingInfo);
                                bindingPosStatuses[tempInt] = true;
                            }

                            // The encrypted license text is stored as is, so Awake can check it
                            // again on the next start.
                            PlayerPrefs.SetString("bindingLocalSrcLicense" + tempInt, licenseText);

                            if (localSrcBindingInfoList.Count > 0)
                            {
                                haveBindingLocalSrc = true;
                            }
                            else
                            {
                                haveBindingLocalSrc = false;
                            }

                            doneAction?.Invoke();
                        }
                        else
                        {
                            failedAction?.Invoke("超出可绑定的最大资源数【" + bindingMaxCount + "】");
                        }
                    }
                    else
                    {
                        failedAction?.Invoke("绑定资源的信息错误，请联系官方发布单机资源包");
                    }
                }
                else
                {
                    failedAction?.Invoke("超出可绑定的最大资源数【" + bindingMaxCount + "】");
                }
            }, failedAction));

        }

        /// <summary>
        /// 解析绑定的本地资源信息
        /// </summary>
        /// <param name="_licenseText"></param>
        /// <returns></returns>
        private LocalSrcBindingInfo ParseBindingLocalSrc(string _licenseText)
        {
            // The license is AES-decrypted with a fixed key and read as JSON. The entry is
            // accepted only when its name folder resolves inside persistentDataPath and the file
            // at name/path exists with a byte length equal to size; in every other case null is
            // returned.
            LocalSrcBindingInfo info = JsonUtility.FromJson<LocalSrcBindingInfo>(EncodeHelper.AESDecrypt(_licenseText, "BINDING_KEY_PLACEHOLDER"));

            if (info != null)
            {
                if (!IsUnderPersistentDataPath(Path.Combine(Application.persistentDataPath, info.name)))
                {
                    return null;
                }
                FileInfo srcF = new FileInfo(Path.Combine(Application.persistentDataPath, info.name, info.path));
                if (srcF.Exists && srcF.Length == info.size)
                {
                    return info;
                }
                return null;

            }
            else
            {
                return null;
            }
        }

        private static bool IsUnderPersistentDataPath(string path)
        {
            // Both paths are made absolute, which resolves ".." parts, and a separator is appended
            // to the base, so a sibling folder whose name merely begins with the base name does
            // not match. Case is ignored; a name of "../X" resolves outside the base and returns
            // false.
            string basePath = Path.GetFullPath(Application.persistentDataPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, System.StringComparison.OrdinalIgnoreCase);
        }

        public void UnbindLocalSrc(LocalSrcBindingInfo _localSrcBindingInfo, System.Action doneAction, System.Action<string> failedAction)
        {
            if (haveBindingLocalSrc)
            {
                if (localSrcBindingInfoList.Contains(_localSrcBindingInfo))
                {
                    // Writing an empty license frees the slot for the next start, because Awake
                    // treats empty text as a free slot.
                    PlayerPrefs.SetString("bindingLocalSrcLicense" + _localSrcBindingInfo.localNum, "");
                    string pathRoot = Path.Combine(Application.persistentDataPath, _localSrcBindingInfo.name);
                    Debug.Log("解绑文件路径的根路径：" + pathRoot);
                    // The folder is deleted recursively only when it resolves inside
                    // persistentDataPath; otherwise the binding is still removed but its files
                    // stay.
                    if (IsUnderPersistentDataPath(pathRoot))
                    {
                        new DirectoryInfo(pathRoot).Delete(true);
                    }

                    // Guards the array index before the slot is marked free again.
                    if (_localSrcBindingInfo.localNum < bindingPosStatuses.Length)
                    {
                        bindingPosStatuses[_localSrcBindingInfo.localNum] = false;
                    }

                    localSrcBindingInfoList.Remove(_localSrcBindingInfo);
                    if (localSrcBindingInfoList.Count > 0)
                    {
                        haveBindingLocalSrc = true;
                    }
                    else
                    {
                        haveBindingLocalSrc = false;
                    }
                    if (doneAction != null)
                    {
                        doneAction();
                    }
                }
                else if (failedAction != null)
                {
                    failedAction("当前列表不存在该资源");
                }
            }
            else if (failedAction != null)
            {
                failedAction("未绑定本地资源.");
            }
        }
    }
}
