/*
 * Loads one interactive animation bundle at a time into a window, applies overrides from a
 * companion XML file, builds one toggle per animation section and keeps the play, pause and reset
 * buttons and a progress slider in step with the playing animation. LoadSimpleAniSrc starts an
 * asynchronous bundle load. On success LoadSimpleAniSrcUI takes the spawned object and goes
 * through OverrideInfoOrder to OverrideSimpleAniInfo, and each shown path there ends in
 * InitializeUI. When there is no TFSimpleAni, LoadSimpleAniSrcUI calls InitializeUI directly. The
 * fields mySimpleAni, myGO, simpleAniSrc and myXDoc are shared across these steps, and the
 * external data server methods read myXDoc, so they need the XML to have been parsed first.
 */
using System.Collections;
using System.IO;
using System.Xml;
using DG.Tweening;
using GeneralCtrller;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.SimpleAni
{
    /// <summary>
    /// Window component for a single animation. Update polls the active source every frame, so the
    /// button state and the slider follow the animation rather than the clicks.
    /// </summary>
    public class SimpleAniViewer : MonoBehaviour, IGetSrcInfoForExtDataServerFromConfigXML
    {
        /// <summary>
        /// LoadSimpleAniSrc compares this reference with the incoming one to decide whether to
        /// reuse what is already loaded or reload.
        /// </summary>
        private TFSimpleAni mySimpleAni;//一次浏览过程中只能有一个交互动画。
        /// <summary>
        /// Assigned only in OverrideSimpleAniInfo. HaveExtDataServerInfo and
        /// GetSrcInfoForExtDataServerFromConfigXML dereference it without a null check.
        /// </summary>
        private XmlDocument myXDoc; //用来从配置文件中读取交互动画附属信息
        /// <summary>
        /// Spawned animation object. It stays null while loading or after a failed load, which is
        /// why Show and Hide check it.
        /// </summary>
        private GameObject myGO;

        /// <summary>
        /// Starts as the parent cell's source in Awake, is replaced by the component on the loaded
        /// object, and is nulled by DestroyCurSimpleAni.
        /// </summary>
        private SimpleAniSrc simpleAniSrc;//超类，不同类型的动画对应不同的类型。
        private string curPara=""; //执行的参数

        public RectTransform aniSectionTogglePrefab;//动画段的toogle的预设
        public RectTransform aniSectionToggleParent;
        private Slider timeSlider;

        private RectTransform myRectTran;
        private CanvasGroup myCanvasGroup;

        private Button playBtn;
        private Button pauseBtn;
        private Button resetBtn;
        
        private void Awake()
        {
            // Needs a TFSimpleAniUICell on this object or a parent; without one, the member access
            // on the null result throws.
            simpleAniSrc = GetComponentInParent<TFSimpleAniUICell>().curSimpleAniSrc;
            myCanvasGroup = GetComponent<CanvasGroup>();
        }
        // Start is called before the first frame update
        void Start()
        {
            // The buttons and the slider are found by child name, so renaming those children in
            // the prefab breaks Start.
            playBtn = transform.Find("PlayBtn").GetComponent<Button>();
            playBtn.onClick.AddListener(() => 
            {
                // The visibility swap below is immediate feedback only; Update resets both buttons
                // from aniBody.isPlaying on the next frame.
                simpleAniSrc?.ContinuePlay();
                pauseBtn.gameObject.SetActive(true);
                playBtn.gameObject.SetActive(false);
            });
            pauseBtn = transform.Find("PauseBtn").GetComponent<Button>();
            pauseBtn.onClick.AddListener(() => 
            {
                simpleAniSrc?.Pause();
                pauseBtn.gameObject.SetActive(false);
                playBtn.gameObject.SetActive(true);
            });
            resetBtn = transform.Find("ResetBtn").GetComponent<Button>();
            resetBtn.onClick.AddListener(() => 
            {
                if (simpleAniSrc != null)
                {
                    // When sections exist, reset restarts the current section; otherwise it
                    // restarts from index 0.
                    if (simpleAniSrc.aniBody?.aniSections != null && simpleAniSrc.aniBody.aniSections.Length > 0)
                    {
                        simpleAniSrc.PlayFromStart(simpleAniSrc.aniBody.CurAniSectionNum);
                    }
                    else
                    {
                        simpleAniSrc.PlayFromStart(0);
                    }
                }
            });

            myRectTran = GetComponent<RectTransform>();
            timeSlider=transform.Find("Slider").GetComponent<Slider>();
        }

        // Update is called once per frame
        void Update()
        {
            if(simpleAniSrc != null)
            {
                // The slider mirrors the source's Progress each frame, so user drags on it are
                // overwritten.
                timeSlider.value = simpleAniSrc.Progress;
                if (simpleAniSrc.aniBody != null)
                {
                    pauseBtn.gameObject.SetActive(simpleAniSrc.aniBody.isPlaying);
                    playBtn.gameObject.SetActive(!simpleAniSrc.aniBody.isPlaying);

                    // Play is disabled once progress reaches 1, so a finished animation can only
                    // be restarted through reset or a section toggle.
                    if (simpleAniSrc.aniBody.progress < 1)
                    {
                        playBtn.interactable = true;
                    }
                    else
                    {
                        playBtn.interactable = false;
                    }
                }
            }
        }
        /// <summary>
        /// Ignores the request when there is no body or no sections, or when num is not below the
        /// section count.
        /// </summary>
        void SwitchAniSection(int num) //切换动画分段
        {
            if(simpleAniSrc?.aniBody!=null && simpleAniSrc.aniBody.aniSections != null && num< simpleAniSrc.aniBody.aniSections.Length)
            {
                simpleAniSrc.PlayFromStart(num);
            }
        }
        public void LoadSimpleAniSrc(TFSimpleAni _simpleAni)
        {
            // The same TFSimpleAni instance is simply shown again, with no reload and no new XML
            // pass.
            if (mySimpleAni != null && mySimpleAni == _simpleAni)
            {
                //如果这个交互动画已经被加载过。就使用已经加载过的交互动画。
                OpenWindow();
                ShowSimpleAniSrc();
                return;
            }

            // The previous animation is destroyed before the new one starts loading, so only one
            // spawned object exists per viewer.
            DestroyCurSimpleAni();
            mySimpleAni = _simpleAni;
            mySimpleAni.Loading = true;
            // The success callback builds the UI before setting the flags. The failure callback
            // also sets Loaded to true, so Loaded means the attempt finished, and LoadedFail tells
            // the two outcomes apart.
            ResManager.Instance.LoadBundleObjFromStreamingAssetsPath(_simpleAni.Url, (obj) =>
            {
                LoadSimpleAniSrcUI(obj);

                _simpleAni.Loading = false;
                _simpleAni.Loaded = true;
            }, ProgressWin.Instance.ShowProgress, (str) =>
            {
                _simpleAni.LoadedFail = true;
                _simpleAni.Loading = false;
                _simpleAni.Loaded = true;

                TipsWinManager.Instance.ShowTips("加载失败。" + str, 0);
            });
        }
        internal void ShowSimpleAniSrc()
        {
            // 还在载入或载入失败的资源没有物体：再次打开时只显示卡片
            if (myGO != null) myGO.SetActive(true);
        }
        internal void HideSimpleAniSrc()
        {
            // 载入失败的资源没有物体：别的资源获得焦点时也会隐藏它
            if (myGO != null) myGO.SetActive(false);
        }
        internal void LoadSimpleAniSrcUI(Object _srcObj) //生成交互动画
        {
            // Records the spawned object on the TFSimpleAni as well, so other code holding the
            // TFSimpleAni can reach it.
            myGO = _srcObj as GameObject;
            simpleAniSrc = myGO.GetComponent<SimpleAniSrc>();

            if (mySimpleAni != null)
            {
                mySimpleAni.MyMainBody = myGO;
                // InitializeUI is not called here. OverrideInfoOrder reaches it on every path,
                // possibly after a coroutine, so ParseParameter can run before the UI exists.
                curPara = mySimpleAni.Para;
                //复写动画段名称
                OverrideInfoOrder();

                //提取参数并执行
                ParseParameter(curPara);
            }
            else
            {
                Debug.Log("字符串为空");
                // Without a TFSimpleAni there is no URL to derive an XML path from, so the
                // override step is skipped.
                InitializeUI();
            }
        }

        private void InitializeUI()
        {
            // Called once per load at the end of the override chain. It rebuilds the section
            // toggles, attaches data recorders and may start an external login.
            myGO.SetActive(true);
            OpenWindow();

            //根据动画段动态生成按钮
            if (simpleAniSrc?.aniBody != null && simpleAniSrc.aniBody.aniSections != null && simpleAniSrc.aniBody.aniSections.Length > 0)
            {
                //动态挂载小动画Toggle
                var aniSectionTogglePatent = aniSectionToggleParent.GetComponent<ToggleGroup>();
                var curNum = simpleAniSrc.aniBody.aniSections.Length;
                //删除上一个动画的分段Toggle（Destroy 在帧末生效，默认执行的是新建的第一个）
                for (int i = 0, oldNum = aniSectionToggleParent.childCount; i < oldNum; i++)
                {
                    Destroy(aniSectionToggleParent.GetChild(i).gameObject);
                }
                // Holds the first new toggle so it can be switched on quietly after the loop.
                Toggle firstToggle = null;
                for (int i = 0; i < curNum; i++)
                {
                    // A C# for loop shares one variable across iterations, so without this copy
                    // every listener would see the final value of i.
                    int iTemp = i;//给匿名方法准备的
                    var curToggle = Instantiate(aniSectionTogglePrefab, aniSectionToggleParent).GetComponent<Toggle>();
                    if (i == 0) firstToggle = curToggle;
                    // ShowName may already hold a name from the XML showName override applied
                    // before this method runs.
                    curToggle.GetComponentInChildren<Text>().text = simpleAniSrc.aniBody.aniSections[i].ShowName;
                    curToggle.group = aniSectionTogglePatent;
                    // Toggles in the ToggleGroup also fire with false when another toggle takes
                    // over, and only the true transition switches section.
                    curToggle.onValueChanged.AddListener((b) =>
                    {
                        if (b)
                        {
                            SwitchAniSection(iTemp);
                        }
                    });
                }

                //启动动画时，默认执行第一个
                firstToggle.SetIsOnWithoutNotify(true);
                // The toggle was set without notification, so section 0 is started explicitly
                // here; this keeps it from playing twice.
                SwitchAniSection(0);
            }

            //为动画挂载数据记录器
            var csm = simpleAniSrc.GetComponent<ICommonMissionSrc>();
            if (csm != null)
            {
                csm.AddSrcOpDataContainer();
                if (mySimpleAni != null)
                {
                    //如果是本交互需要积分，且该交互是通过多媒体加载进来的，就执行复写。
                    bool isScoreSource = mySimpleAni.OriUrl.StartsWith("[ISVR]") && !string.IsNullOrEmpty(mySimpleAni.ID) && csm.HaveSteps();
                    csm.InitializeUI(transform.parent.GetComponent<RectTransform>(), isScoreSource);
                    mySimpleAni.IsScoreSource = isScoreSource;
                }
                else
                {
                    csm.InitializeUI(transform.parent.GetComponent<RectTransform>(), false);
                }
            }
            else
            {
                var gen = simpleAniSrc.GetComponent<IGeneralSrcInfo>();
                if (gen != null)
                {
                    gen.AddSrcOpDataContainer();
                    gen.InitializeUI(transform.parent.GetComponent<RectTransform>(), false);
                }
            }

            // Logs in to the external data server only when an adapter is present and has not
            // logged in yet.
            if (SystemSetting.Instance != null)//专门针对ISVR的复写，一定是这种情况
            {
                //自定义数据服务器要执行登录流程
                var dsab = SystemSetting.Instance.gameObject.GetComponent<DataServerAdapterBase>();
                if (dsab != null)
                {
                    if (dsab.haveLogined == false)
                    {
                        dsab.LoginExtDataServer();
                    }
                }
            }
        }
        //解析参数
        void ParseParameter(string _para)
        {
            // Splits on '|' into entries and each entry on ':'. For example, "speed:2|loop" yields
            // "speed:2" and "loop". Both the one-piece and the two-piece cases only log that the
            // key is undefined, so no value is applied, and entries with more than one ':' are
            // passed over silently.
            if (_para.Length == 0)
            {
                Debug.Log("无参数启动交互动画！");
                return;
            }

            var paraArr = _para.Split('|');
            for (int i = 0; i < paraArr.Length; i++)
            {
                var keyValue = paraArr[i].Split(':');
                if (keyValue == null)
                {
                    Debug.Log(simpleAniSrc.name + "交互动画的第" + i + "个参数用：拆分后为空");
                    continue;
                }

                if (keyValue.Length == 1)
                {
                    //参数没有被定义，导致无法解析到键值对
                    var key = keyValue[0];
                    Debug.Log(key + "参数没有被定义！");
                }
                else if (keyValue.Length == 2)
                {
                    var key = keyValue[0];
                    Debug.Log(key + "参数没有被定义！");
                }
            }
        }
        //复写动画段信息
        void OverrideInfoOrder(string _infoUrl = "")
        {
            Debug.Log("外部加载配置文件复写交互动画步骤信息");
            if (_infoUrl == "")
            {
                // The default config path swaps the extension, so "lesson/a.sani" becomes
                // "lesson/a.xml".
                _infoUrl = mySimpleAni.Url.Replace(".sani", ".xml");
            }
            // 与其他包资源同一规则：去掉操作系统目录，"[sani]" 结尾的包目录取其中的 <名>.xml
            _infoUrl = GeneralUtility.GetBundleSrcConfigUrlFromTagPlatformUrl(_infoUrl);
            if (_infoUrl.EndsWith("[sani]"))
            {
                // For example, "dir/foo[sani]" has the file name "foo[sani]", which becomes
                // "foo.xml", giving "dir/foo[sani]/foo.xml".
                _infoUrl = Path.Combine(_infoUrl, Path.GetFileNameWithoutExtension(_infoUrl).Replace("[sani]", ".xml"));
            }
            // Anything not ending in ".xml" skips the overrides, and the UI is built with the
            // bundle's own values.
            if (_infoUrl.EndsWith(".xml"))
            {
                // A successful load hands the text to OverrideSimpleAniInfo; a failed load still
                // builds the UI, without overrides.
                StartCoroutine(ResManager.Instance.LoadOnceTxtFromStreamingAssetsPath(_infoUrl,
                OverrideSimpleAniInfo,
                (msg) =>
                {
                    Debug.Log(mySimpleAni.Name + "的复写配置文件不存在！" + msg);
                    InitializeUI();
                }));
            }
            else
            {
                Debug.Log("配置文件扩展名不是xml");
                InitializeUI();
            }
        }
        void OverrideSimpleAniInfo(string xmlContent)
        {
            myXDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the XML are not fetched
            // while parsing.
            myXDoc.XmlResolver = null;
            myXDoc.LoadXml(xmlContent);
            var theBody = simpleAniSrc.aniBody;
            // A body-less source skips the overrides, but its UI is still built.
            if (theBody == null) { InitializeUI(); return; }
            var rootNode = myXDoc.SelectSingleNode("simpleAniSrc");
            // A newer editorVersion only shows a warning, and processing continues.
            if (rootNode != null && (rootNode as XmlElement).HasAttribute("editorVersion") //内容资源有新版本，兼容性会存在问题
                && !GeneralUtility.PlatformVersionIsHigherThanVersion(rootNode.Attributes["editorVersion"].Value))
            {
                TipsWinManager.Instance.ShowTips("本资源用较高版本编辑器制作，若运行有误或兼容性存在问题，请升级ISVR客户端（本程序）", 0);
            }
            // 根元素不对的配置文件不复写，同配置文件不存在时一样直接初始化界面
            if (null == rootNode)
            {
                InitializeUI();
                return;
            }
            // The XPath is absolute from the document, unlike the later actor lookups, which are
            // relative to rootNode.
            var aniSections = myXDoc.SelectNodes("simpleAniSrc/aniBody/aniSection");

            if (aniSections != null)
            {
                var num = aniSections.Count;
                for (int i = 0; i < num; i++)
                {
                    var curS = aniSections[i] as XmlElement;
                    // Sections are matched by the num attribute, not by position. For example,
                    // <aniSection num="1" showName="Step 2"/> renames aniSections[1]; a
                    // non-numeric num, or one at or above the section count, is ignored.
                    if (int.TryParse(curS.GetAttribute("num"), out int num2))
                    {
                        if (num2 < theBody.aniSections.Length)
                        {
                            theBody.aniSections[num2].ShowName = curS.GetAttribute("showName");
                        }
                    }
                }
            }
            else
            {
                Debug.Log("simpleAniSrc/aniBody/aniSection路径没有XMLNode");
            }

            // The same pattern repeats for each actor type below. tranPath is resolved relative to
            // the animation root, a missing path or component skips the node, and actorName and
            // mediaName are overwritten only when the attribute is present.
            aniSections = rootNode.SelectNodes("extAudioActor");
            if (aniSections != null && aniSections.Count > 0)
            {
                var num = aniSections.Count;
                for (int i = 0; i < num; i++)
                {
                    var curS = aniSections[i] as XmlElement;
                    if (curS.HasAttribute("tranPath"))
                    {
                        var curPath = aniSections[i].Attributes["tranPath"].Value;
                        if (!string.IsNullOrEmpty(curPath))
                        {
                            Transform extT = simpleAniSrc.transform.Find(curPath);
                            if (null != extT)
                            {
                                var extAudioActor = extT.GetComponent<GeneralExtAudioActor>();
                                if (null != extAudioActor)
                                {
                                    if (curS.HasAttribute("actorName"))
                                    {
                                        extAudioActor.actorName = curS.Attributes["actorName"].Value;
                                    }
                                    if (curS.HasAttribute("mediaName"))
                                    {
                                        extAudioActor.extAudio.mediaName = curS.Attributes["mediaName"].Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Picture actors use the same tranPath matching as the audio actors above.
            aniSections = rootNode.SelectNodes("extPictureActor");
            if (aniSections != null && aniSections.Count > 0)
            {
                var num = aniSections.Count;
                for (int i = 0; i < num; i++)
                {
                    var curS = aniSections[i] as XmlElement;
                    if (curS.HasAttribute("tranPath"))
                    {
                        var curPath = aniSections[i].Attributes["tranPath"].Value;
                        if (!string.IsNullOrEmpty(curPath))
                        {
                            Transform extT = simpleAniSrc.transform.Find(curPath);
                            if (null != extT)
                            {
                                var extHelper = extT.GetComponent<GeneralExtPictureActor>();
                                if (null != extHelper)
                                {
                                    if (curS.HasAttribute("actorName"))
                                    {
                                        extHelper.actorName = curS.Attributes["actorName"].Value;
                                    }
                                    if (curS.HasAttribute("mediaName"))
                                    {
                                        extHelper.extPicture.mediaName = curS.Attributes["mediaName"].Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The plural picture actor is a separate component type with its own extPictures
            // field.
            aniSections = rootNode.SelectNodes("extPicturesActor");
            if (aniSections != null && aniSections.Count > 0)
            {
                var num = aniSections.Count;
                for (int i = 0; i < num; i++)
                {
                    var curS = aniSections[i] as XmlElement;
                    if (curS.HasAttribute("tranPath"))
                    {
                        var curPath = aniSections[i].Attributes["tranPath"].Value;
                        if (!string.IsNullOrEmpty(curPath))
                        {
                            Transform extT = simpleAniSrc.transform.Find(curPath);
                            if (null != extT)
                            {
                                var extHelper = extT.GetComponent<GeneralExtPicturesActor>();
                                if (null != extHelper)
                                {
                                    if (curS.HasAttribute("actorName"))
                                    {
                                        extHelper.actorName = curS.Attributes["actorName"].Value;
                                    }
                                    if (curS.HasAttribute("mediaName"))
                                    {
                                        extHelper.extPictures.mediaName = curS.Attributes["mediaName"].Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Text actors follow the same attribute rules.
            aniSections = rootNode.SelectNodes("extTextActor");
            if (aniSections != null && aniSections.Count > 0)
            {
                var num = aniSections.Count;
                for (int i = 0; i < num; i++)
                {
                    var curS = aniSections[i] as XmlElement;
                    if (curS.HasAttribute("tranPath"))
                    {
                        var curPath = aniSections[i].Attributes["tranPath"].Value;
                        if (!string.IsNullOrEmpty(curPath))
                        {
                            Transform extT = simpleAniSrc.transform.Find(curPath);
                            if (null != extT)
                            {
                                var extHelper = extT.GetComponent<GeneralExtTextActor>();
                                if (null != extHelper)
                                {
                                    if (curS.HasAttribute("actorName"))
                                    {
                                        extHelper.actorName = curS.Attributes["actorName"].Value;
                                    }
                                    if (curS.HasAttribute("mediaName"))
                                    {
                                        extHelper.extText.mediaName = curS.Attributes["mediaName"].Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Video actors take the same two attributes plus fileName.
            aniSections = rootNode.SelectNodes("extVideoActor");
            if (aniSections != null && aniSections.Count > 0)
            {
                var num = aniSections.Count;
                for (int i = 0; i < num; i++)
                {
                    var curS = aniSections[i] as XmlElement;
                    if (curS.HasAttribute("tranPath"))
                    {
                        var curPath = aniSections[i].Attributes["tranPath"].Value;
                        if (!string.IsNullOrEmpty(curPath))
                        {
                            Transform extT = simpleAniSrc.transform.Find(curPath);
                            if (null != extT)
                            {
                                var extHelper = extT.GetComponent<GeneralExtVideoActor>();
                                if (null != extHelper)
                                {
                                    if (curS.HasAttribute("actorName"))
                                    {
                                        extHelper.actorName = curS.Attributes["actorName"].Value;
                                    }
                                    if (curS.HasAttribute("mediaName"))
                                    {
                                        extHelper.extVideo.mediaName = curS.Attributes["mediaName"].Value;
                                    }
                                    // Only the file name part is kept. For example,
                                    // "clips/intro.mp4" is stored as "intro.mp4", and an empty
                                    // fileName leaves absoluteUrl unchanged.
                                    if (curS.HasAttribute("fileName") && curS.Attributes["fileName"].Value != "")
                                    {
                                        extHelper.extVideo.absoluteUrl =
                                            Path.GetFileName(curS.Attributes["fileName"].Value);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //给可能存在的数据采集器复写
            var mySrcInfoRecorder = simpleAniSrc.GetComponent<ICommonMissionSrc>();
            // Each recorder is overridden only if its own child element exists under the root.
            if (mySrcInfoRecorder != null)
            {
                var srcInfoForOverride = rootNode.SelectSingleNode("commonMissionSrc");
                if (srcInfoForOverride != null)
                {
                    mySrcInfoRecorder.OverrideSrcInfo(srcInfoForOverride);
                }
            }
            var myGeneralSrcInfo = simpleAniSrc.GetComponent<IGeneralSrcInfo>();
            if (myGeneralSrcInfo != null)
            {
                var srcInfoForOverride = rootNode.SelectSingleNode("generalSrcInfo");
                if (srcInfoForOverride != null)
                {
                    myGeneralSrcInfo.OverrideSrcInfo(srcInfoForOverride);
                }
            }

            //获取可能存在的外部数据服务器信息
            GetSrcInfoForExtDataServerFromConfigXML();

            InitializeUI();
        }

        //检查配置文件是否有对应的ID存在
        public bool HaveExtDataServerInfo(string serverID)
        {
            // Only direct children of the root are searched. It returns true on the first matching
            // id and false when there are none.
            var allSrcInfoExts = myXDoc.DocumentElement.SelectNodes("srcInfoForExtDataServer");
            if (allSrcInfoExts != null && allSrcInfoExts.Count > 0)
            {
                var num = allSrcInfoExts.Count;
                for (int i = 0; i < num; i++)
                {
                    var curEx = allSrcInfoExts[i] as XmlElement;
                    if (curEx.HasAttribute("id"))
                    {
                        if (curEx.GetAttribute("id") == serverID)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
        }
        //复写外部数据服务器的附属信息
        public void GetSrcInfoForExtDataServerFromConfigXML()
        {
            // Every DataServerAdapterBase on the SystemSetting object receives the spawned object
            // and the same node list.
            var allSrcInfoExts = myXDoc.DocumentElement.SelectNodes("srcInfoForExtDataServer");
            if (allSrcInfoExts != null && allSrcInfoExts.Count > 0 && SystemSetting.Instance != null)
            {
                var allBeOK =
                    SystemSetting.Instance.gameObject.GetComponents<DataServerAdapterBase>();
                if (allBeOK != null && allBeOK.Length > 0)
                {
                    var num = allBeOK.Length;
                    for (int i = 0; i < num; i++)
                    {
                        allBeOK[i].GetSrcInfoForExtDataServer(myGO, allSrcInfoExts);
                    }
                }
                else
                {
                    Debug.Log("dsab == null");
                }
            }
            else
            {
                Debug.Log("配置文件中没有找到srcInfoForExtDataServer。");
            }
        }
        void DestroyCurSimpleAni()
        {
            // Resets the shared state so the next load starts clean. mySimpleAni is left for the
            // caller to reassign.
            if (simpleAniSrc != null)
            {
                Destroy(myGO);

                simpleAniSrc = null;
                myGO = null;
                curPara = "";
            }
        }


        public void ResetAni()
        {
            // Update writes Progress back to the slider on the next frame whenever a source is
            // loaded, so this value holds only while none is.
            timeSlider.value = 0;
        }

        public void OpenWindow()
        {
            gameObject.SetActive(true);

            // Both tweens last 0.3 seconds, the same delay that CloseWindow uses before
            // deactivating.
            myCanvasGroup.DOFade(1, 0.3f);
            myRectTran.DOScale(new Vector3(1, 1, 1), 0.3f);
        }
        public void CloseWindow()
        {
            myCanvasGroup.DOFade(0, 0.3f);
            myRectTran.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.3f);

            // Deactivation waits for the 0.3 second close tweens, so the fade is visible before
            // the object disappears.
            StartCoroutine(DelaySetActiveBeFalse(0.3f));
        }
        IEnumerator DelaySetActiveBeFalse(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);

            gameObject.SetActive(false);
        }
    }
}
