/*
 * Loads a course scene resource, finds its CustomSceneSrc root, optionally overrides actor names
 * and URLs from an XML config file stored beside the resource, then builds one button per listed
 * actor and sets up mission or general source info. Control runs LoadCustomSceneSrc, then the
 * loader's callback LoadUIOfCurCustomSceneSrc, then OverrideInfoOrder, then OverridePartInfo when
 * a config is found, and every path ends in InitializeUI, which reports completion through the
 * TFCustomScene flags. The fields myCustomScene, myCustomSceneSrc, myGO and myXDoc carry state
 * between these calls, and DestroyCurCustomScene clears it before the next load. OpenWindow and
 * CloseWindow animate the panel with DOTween, while ShowCustomSceneSrc and HideCustomObjSrc toggle
 * the loaded scene object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Xml;
using UnityEngine.UI;
using GeneralBehaviour;
using DG.Tweening;
using NorriVan.Course;
using NorriVan.Player;
using NorriVan;
using GeneralCtrller;
using IETool;


namespace NorriVan.CustomScene
{ 
    public partial class CustomSceneViewer : MonoBehaviour,IGetSrcInfoForExtDataServerFromConfigXML
    {
        internal string customScenePath;

        /// <summary>
        /// Course entry being loaded; its Loading, Loaded and LoadedFail flags are how this class
        /// reports progress. It stays null when TFCustomSceneUICell.Start drives the viewer in the
        /// editor without a course, and several branches below test for that case.
        /// </summary>
        private TFCustomScene myCustomScene;
        /// <summary>
        /// Parameter string copied from the course entry and handed to ParseParameter;
        /// DestroyCurCustomScene resets it to empty.
        /// </summary>
        private string curPara = "";
        /// <summary>
        /// Recomputed in InitializeUI; when false, source actor buttons that point at another .cuss
        /// file are disabled.
        /// </summary>
        bool isFirstOpeningCuss = true;

        /// <summary>
        /// Config document, filled either by LoadCustomSceneXML or by OverridePartInfo;
        /// HaveExtDataServerInfo and GetSrcInfoForExtDataServerFromConfigXML read its
        /// DocumentElement, so one of those must have run first.
        /// </summary>
        private XmlDocument myXDoc;
        /// <summary>
        /// Root object of the found scene source, kept so it can be shown, hidden and destroyed
        /// later.
        /// </summary>
        private GameObject myGO;
        /// <summary>
        /// Scene root chosen in LoadUIOfCurCustomSceneSrc; it stays null when no CustomSceneSrc is
        /// found.
        /// </summary>
        private CustomSceneSrc myCustomSceneSrc;

        /// <summary>
        /// Container whose children are the actor buttons; InitializeUI clears it and refills it on
        /// every call.
        /// </summary>
        public RectTransform uiContentParent;
        /// <summary>
        /// Besides serving as the event button template, its rect height is used as the row height
        /// for every button in DelayToUpdateLayout.
        /// </summary>
        public RectTransform eventActorRTPrefab;
        public RectTransform srcActorRTPrefab;
        public RectTransform extMediaActorRTPrefab;

        private RectTransform myRectTran;
        private CanvasGroup myCanvasGroup;

        /// <summary>
        /// Number of buttons created by the last InitializeUI, which sets the panel height.
        /// </summary>
        private int uiActorsCount = 0;

        // 在 Awake 中取得：OpenWindow 要用 CanvasGroup，场景可能在 Start 之前就已载入
        void Awake()
        {
            myRectTran = GetComponent<RectTransform>();
            myCanvasGroup = transform.GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// Entry point for a course load: the previous scene is destroyed first so the
        /// FindObjectsOfType search in the success callback does not pick up the old root. Progress
        /// goes to ProgressWin, and success continues in LoadUIOfCurCustomSceneSrc.
        /// </summary>
        internal void LoadCustomSceneSrc(TFCustomScene _customScene)
        {
            //销毁当前已有的场景
            DestroyCurCustomScene();

            //读取课程场景
            myCustomScene = _customScene;
            myCustomScene.Loading = true;

            CussesManager.Instance.LoadCussSrc(_customScene.Url,true, LoadUIOfCurCustomSceneSrc, ProgressWin.Instance.ShowProgress, (string str) =>
            {
                // Loaded is set on failure too, so Loaded means finished rather than succeeded;
                // callers tell the two apart through LoadedFail.
                myCustomScene.LoadedFail = true;
                myCustomScene.Loading = false;
                myCustomScene.Loaded = true;
            });

        }

        /// <summary>
        /// Parses config text supplied by the editor path in TFCustomSceneUICell.Start; with
        /// XmlResolver set to null, the parser does not fetch any external DTD or entity it
        /// references.
        /// </summary>
        internal void LoadCustomSceneXML(string xmlContent)
        {
            myXDoc = new XmlDocument();
            myXDoc.XmlResolver = null;
            myXDoc.LoadXml(xmlContent);
        }

        /// <summary>
        /// Chooses the scene root among every loaded CustomSceneSrc and then branches on whether a
        /// course entry exists.
        /// </summary>
        internal void LoadUIOfCurCustomSceneSrc()
        {
            //先找到场景
            CustomSceneSrc[] myCustomSceneSrcs = FindObjectsOfType<CustomSceneSrc>();
            // With several roots present, only one whose object name starts with "CussRoot" is
            // taken, the first match in the returned order; if none matches, or none exists at
            // all, myCustomSceneSrc keeps whatever it held before, which is null after
            // DestroyCurCustomScene.
            if (myCustomSceneSrcs.Length>1)
            {
                for (int i = 0; i < myCustomSceneSrcs.Length; i++)
                {
                    if (myCustomSceneSrcs[i].transform.name.StartsWith("CussRoot"))
                    {
                        myCustomSceneSrc = myCustomSceneSrcs[i];
                        break;
                    }
                }
            }
            else if (myCustomSceneSrcs.Length==1)
            {
                myCustomSceneSrc = myCustomSceneSrcs[0];
            }
            

            //场景如果不是自定义场景,得用配置文件复写，得完整才能展示和关闭UI
            if (null != myCustomScene)
            {
                // A course scene without a CustomSceneSrc ends as a failed load, so Loading is
                // cleared on this path too.
                if (null != myCustomSceneSrc)
                {
                    // myGO is the same object as the scene source, and the course entry gets it as
                    // its main body.
                    myGO = myCustomSceneSrc.gameObject;
                    myCustomScene.MyMainBody = myGO;
                    curPara = myCustomScene.Para;

                    Debug.Log(" myCustomScene.Url : " + myCustomScene.Url);

                    //从课程设置中获取
                    myCustomSceneSrc.SetSrcUrl(myCustomScene.Url);
                    Debug.Log(" myCustomSceneSrc.srcUrl:" + myCustomSceneSrc.GetComponent<GeneralCtrller.ITFSrcCellInfo>().GetSrcUrl());
                    // OverrideInfoOrder may start a coroutine, so ParseParameter on the next line
                    // can run before the config is applied and before InitializeUI.
                    OverrideInfoOrder();
                    ParseParameter(curPara);
                }
                else
                {
                    myCustomScene.LoadedFail = true;
                    myCustomScene.Loading = false;
                    myCustomScene.Loaded = true;
                }
            }
            //自定义场景
            else
            {
                Debug.Log("null == myCustomSceneSrc");
                // Without a course entry there is no URL to derive a config from, so the UI is
                // built at once from the found source and from any XML given earlier to
                // LoadCustomSceneXML.
                InitializeUI();
            }
        }

        /// <summary>
        /// Final step of every load path: it reactivates the scene, opens the window, rebuilds the
        /// buttons, schedules the layout, sets up mission or general source UI, logs into the data
        /// server and marks the course entry loaded.
        /// </summary>
        private void InitializeUI()
        {

            if (null != myGO)
            {
                    myGO.SetActive(true);
            }

            // Counts scene cells under the grandparent; more than one means another scene is
            // already open, so this one is treated as reached by a jump. For example, two cells
            // give false, and .cuss source buttons are then disabled.
            if (transform.parent.parent.GetComponentsInChildren<TFCustomSceneUICell>().Length>1)
            {
                isFirstOpeningCuss = false;
            }
            else
            {
                isFirstOpeningCuss = true;
            }
            OpenWindow();



            // childCount is read once and Destroy is deferred to the end of the frame, so every
            // old button is removed even while indices stay valid; the count starts again.
            for (int i = 0, icount = uiContentParent.childCount;i < icount;i++)
            {
                Destroy(uiContentParent.GetChild(i).gameObject);
            }
            uiActorsCount = 0;

            if (null != myCustomSceneSrc)
            {
                for (int j=0;j< myCustomSceneSrc.cussActors.Length;j++)
                {
                    //UI封装舍弃了工具栏和九宫格，改为点击直接触发加载
                    int iTemp = j;
                    // Matches the exact runtime type name, with and without the namespace, so a
                    // derived type with another name falls to the default case and gets no button.
                    switch (myCustomSceneSrc.cussActors[j].GetType().ToString())
                    {
                        case "GeneralEventActor":
                        case "GeneralCtrller.GeneralEventActor":
                            {
                                GeneralEventActor eventActor = myCustomSceneSrc.cussActors[j] as GeneralEventActor;
                                // Inside the switch, continue moves on to the next actor, so a
                                // hidden actor gets no button and is not counted.
                                if (!eventActor.showUIInViewList)continue;

                                RectTransform rt = Instantiate(eventActorRTPrefab, uiContentParent);
                                rt.GetComponent<Button>().onClick.AddListener(()=>
                                {
                                    eventActor.ExecuteClickEvent();
                                });
                                if (string.IsNullOrEmpty(eventActor.actorName))
                                {
                                    rt.GetComponentInChildren<Text>().text = "交互事件";
                                }   
                                else
                                {
                                    rt.GetComponentInChildren<Text>().text = eventActor.actorName;
                                }
                                // Gives the actor a callback that refreshes the button's
                                // interactable state from IsInteractable whenever the actor
                                // invokes it.
                                eventActor.SetUIUpdatingAction(()=> { rt.GetComponent<Button>().interactable = eventActor.IsInteractable(); });
                                uiActorsCount++;
                            }
                            continue;
                        case "GeneralSourceActor":
                        case "GeneralCtrller.GeneralSourceActor":
                            {
                                GeneralSourceActor gsa = myCustomSceneSrc.cussActors[iTemp] as GeneralSourceActor;
                                if (!gsa.showUIInViewList) continue;

                                RectTransform rt = Instantiate(srcActorRTPrefab, uiContentParent);

                                // A jumped-to scene may not open a further scene: a source whose
                                // URL extension is exactly ".cuss" gets a disabled button with no
                                // click handler, and it still counts toward the height.
                                if (!isFirstOpeningCuss && Path.GetExtension(gsa.srcUrl) == ".cuss")
                                {
                                    rt.GetComponentInChildren<Text>().text = "跳转而来的场景不能去别的场景";
                                    rt.GetComponent<Button>().interactable = false;
                                }
                                else
                                {
                                    rt.GetComponent<Button>().onClick.AddListener(() =>
                                    {
                                        gsa.Load();
                                    });
                                    if (string.IsNullOrEmpty(gsa.actorName))
                                    {
                                        rt.GetComponentInChildren<Text>().text = "点击打开资源";
                                    }
                                    else
                                    {
                                        rt.GetComponentInChildren<Text>().text = gsa.actorName;
                                    }
                                }
                                uiActorsCount++;
                            }
                            continue;
                        
                        case "GeneralCtrller.GeneralExtAudioActor":
                        case "GeneralCtrller.GeneralExtPictureActor":
                        case "GeneralCtrller.GeneralExtPicturesActor":
                        case "GeneralCtrller.GeneralExtTextActor":
                        case "GeneralCtrller.GeneralExtUrlMediaActor":
                        case "GeneralCtrller.GeneralExtVideoActor":
                            {
                                // All six media types share the GeneralExtMediaActor base, so one
                                // branch and one prefab serve them.
                                GeneralExtMediaActor extActor = myCustomSceneSrc.cussActors[j] as GeneralExtMediaActor;
                                if (!extActor.showUIInViewList) continue;

                                RectTransform rt = Instantiate(extMediaActorRTPrefab, uiContentParent);

                                rt.GetComponent<Button>().onClick.AddListener(() =>
                                {
                                    (myCustomSceneSrc.cussActors[iTemp] as GeneralExtMediaActor).Load();
                                });
                                if (string.IsNullOrEmpty(myCustomSceneSrc.cussActors[iTemp].actorName))
                                {
                                    rt.GetComponentInChildren<Text>().text = "拓展媒体";
                                }
                                else
                                {
                                    rt.GetComponentInChildren<Text>().text = myCustomSceneSrc.cussActors[iTemp].actorName;
                                }
                                uiActorsCount++;
                            }
                            continue;
                        default:
                            {
                                // Actors of any other type are only logged and add nothing to the
                                // list.
                                Debug.Log(myCustomSceneSrc.cussActors[j].GetType().ToString() + "类型不在UI显示");
                            }
                            continue;

                    }
                }
            }
            
            //调整layout,有一定的限制，以及优化问题，先采用计算的方式。
            StartCoroutine(DelayToUpdateLayout());

            
            // Without a found scene source there is no mission or source info to set up; the data
            // server login and the loaded state below still run.
            ICommonMissionSrc cms = null != myCustomSceneSrc ? myCustomSceneSrc.GetComponent<ICommonMissionSrc>() : null;
            
            // A mission source takes precedence; IGeneralSrcInfo is consulted only when the root
            // has no ICommonMissionSrc.
            if (null != cms)
            {
                if (null != myCustomScene)
                {
                    Debug.Log("myCustomScene.OriUrl:"+myCustomScene.OriUrl);
                    Debug.Log("myCustomScene.ID:"+ myCustomScene.ID);
                }

                //不管什么情况都添加容器用于记录步骤数据
                cms.AddSrcOpDataContainer();

                if (null != myCustomScene)
                {
                    // Scoring requires all three conditions. For example, an OriUrl beginning with
                    // "[ISVR]" and a non-empty ID, but no steps, still gives a non-scoring UI and
                    // IsScoreSource false.
                    if (myCustomScene.OriUrl.StartsWith("[ISVR]")
                        && !string.IsNullOrEmpty(myCustomScene.ID) && cms.HaveSteps())
                    {
                        cms.InitializeUI(transform.parent.GetComponent<RectTransform>(), true);
                        myCustomScene.IsScoreSource = true;
                    }
                    else
                    {
                        cms.InitializeUI(transform.parent.GetComponent<RectTransform>(), false);
                        myCustomScene.IsScoreSource = false;
                    }
                }
                else //如果是点击学习场景进来的（非课堂）
                {
                    // Without a course entry the UI is non-scoring and no IsScoreSource flag is
                    // set.
                    cms.InitializeUI(transform.parent.GetComponent<RectTransform>(), false);
                }
                    
            }
            else if (null != myCustomSceneSrc) //通用资源
            {
                IGeneralSrcInfo gsi = myCustomSceneSrc.GetComponent<IGeneralSrcInfo>();
                if(null!=gsi)
                {
                    //不管什么情况都添加容器用于记录步骤数据
                    gsi.AddSrcOpDataContainer();
                    gsi.InitializeUI(transform.parent.GetComponent<RectTransform>(),false);
                }
            }

            
            //初始化数据源
            if (null!= SystemSetting.Instance)
            {
                // The login is attempted only while the adapter reports that it is not logged in,
                // so later loads do not log in again.
                DataServerAdapterBase dsab = SystemSetting.Instance.gameObject.GetComponent<DataServerAdapterBase>();
                if (null != dsab && !dsab.haveLogined )
                {
                    dsab.LoginExtDataServer();
                }
            }
            

            //加载完成
            if (null != myCustomScene)
            {
                // LoadedFail is left untouched here, so a later success does not clear an earlier
                // failure flag on the same entry.
                myCustomScene.Loaded = true;
                myCustomScene.Loading = false;
            }

        }

        /// <summary>
        /// Splits "name:value|name:value" pairs and only logs them; no parameter is applied. For
        /// example, "a:1|b" logs entries "a" and "b", while an entry with more than one colon is
        /// not logged.
        /// </summary>
        private void ParseParameter(string _para)
        {
            if (_para == "")
            {
                Debug.Log("无参数启动交互动画！");
                return;
            }

            Debug.Log(_para);
            string[] paraArray = _para.Split('|');
            if (null != paraArray)
            {
                for (int i = 0, iCount = paraArray.Length; i < iCount; i++)
                {
                    string[] str = paraArray[i].Split(':');
                    if (null == str)
                    {
                        Debug.Log(myCustomSceneSrc.name + "结构参数的第" + i + "个参数用：拆分后为空");
                    }
                    else if (str.Length == 1)
                    {
                        Debug.Log(str[0] + "参数没有被定义！");
                    }
                    else if (str.Length == 2)
                    {
                        Debug.Log(str[0] + "参数没有被定义！");
                    }
                }
            }
        }

        //得先创建出对象才能初始化对象数据
        private void OverrideInfoOrder(string _infoUrl = "")
        {
            // The default config URL is the course URL with ".cuss" replaced by ".xml", e.g.
            // "dir/Scene.cuss" becomes "dir/Scene.xml"; every occurrence in the string is
            // replaced.
            if (_infoUrl == "")
            {
                //先得找xml,拓展名换为xml就行了，带路径，且已经file//
                //跳转场景时【platformdownpath】的资源时才有url
                _infoUrl = myCustomScene.Url.Replace(".cuss", ".xml");
            }
            _infoUrl = GeneralUtility.GetBundleSrcConfigUrlFromTagPlatformUrl(_infoUrl);
            // A folder-form URL ending in "[cuss]" gets the config name appended inside it:
            // "dir/Scene[cuss]" has no extension, so its file name "Scene[cuss]" becomes
            // "Scene.xml", giving "dir/Scene[cuss]/Scene.xml".
            if (_infoUrl.EndsWith("[cuss]")){
                _infoUrl = Path.Combine(_infoUrl, Path.GetFileNameWithoutExtension(_infoUrl).Replace("[cuss]", ".xml"));
            }
            _infoUrl = _infoUrl.Trim();
            Debug.Log("OverrideInfoOrder_infoUrl：" + _infoUrl);
            // Only a .xml URL is fetched; success continues in OverridePartInfo, while a missing
            // file or a wrong extension goes straight to InitializeUI, so each branch still ends
            // in building the UI.
            if (_infoUrl.EndsWith(".xml")){
                StartCoroutine(ResManager.Instance.LoadOnceTxtFromStreamingAssetsPath(_infoUrl, OverridePartInfo, delegate (string msg)
                {
                    Debug.Log(myCustomScene.Name + "的复写配置文件不存在！" + msg);
                    InitializeUI();
                }));
            }        
            else{
                Debug.Log("配置文件扩展名不是xml");
                InitializeUI();
            }          
        }

        /// <summary>
        /// Replaces myXDoc with the fetched config, whose root must be customSceneSrc. Each section
        /// finds its target by a tranPath relative to the scene root and overwrites only the
        /// attributes that are present, keeping the prefab values otherwise.
        /// </summary>
        private void OverridePartInfo(string xmlContent)
        {
            myXDoc = new XmlDocument();
            myXDoc.XmlResolver = null;
            myXDoc.LoadXml(xmlContent);

            //读取srcInfoForExtDataServer先用xml自带的判定功能
            XmlNode xlnOfCussSrc = myXDoc.SelectSingleNode("customSceneSrc");
            //是XmlNode不是XmlElement，取不到特性
            if (xlnOfCussSrc!=null && (xlnOfCussSrc as XmlElement).HasAttribute("editorVersion")){
                // The version tip is informational only; processing continues either way.
                if (!GeneralUtility.PlatformVersionIsHigherThanVersion(xlnOfCussSrc.Attributes["editorVersion"].Value)){
                    TipsWinManager.Instance.ShowTips("本资源用较高版本编辑器制作，若运行有误或兼容性存在问题，请升级ISVR客户端（本程序）");
                }
            }
            // 根元素不对的配置文件不复写，同配置文件不存在时一样直接初始化界面
            if (null == xlnOfCussSrc)
            {
                InitializeUI();
                return;
            }

            // Each of the first three sections falls back to an alternative element name when the
            // primary name yields no nodes.
            XmlNodeList xlNodeList = xlnOfCussSrc.SelectNodes("sourceActor");
            if(xlNodeList==null|| xlNodeList.Count==0)
            {
                xlNodeList = xlnOfCussSrc.SelectNodes("cussSrcActor");
            }
            if (xlNodeList != null && xlNodeList.Count > 0)
            {
                for (int i = 0, icount = xlNodeList.Count; i < icount; i++)
                {
                    //element可以取节点的特性
                    XmlElement element = xlNodeList[i] as XmlElement;
                    if (element.HasAttribute("tranPath"))
                    {
                        string str = xlNodeList[i].Attributes["tranPath"].Value;
                        if (!String.IsNullOrEmpty(str))
                        {
                            // Transform.Find takes a slash-separated path below the root, e.g.
                            // "Group/Door"; a path that finds nothing, or an object without the
                            // expected component, is skipped.
                            Transform t = myCustomSceneSrc.transform.Find(str);
                            if (null != t)
                            {
                                GeneralSourceActor gsa = t.GetComponent<GeneralSourceActor>();
                                if (null != gsa)
                                {
                                    if (element.HasAttribute("actorName"))
                                    gsa.actorName = xlNodeList[i].Attributes["actorName"].Value;

                                    if (element.HasAttribute("srcUrl"))
                                    gsa.srcUrl = xlNodeList[i].Attributes["srcUrl"].Value;
                                    else
                                        Debug.Log("srcUrl == null");
                                }
                                else
                                {
                                    Debug.Log("null == gsa");
                                }
                            }
                            else
                            {
                                Debug.Log("null == t");
                            }
                        }
                        else
                        {
                            Debug.Log("string.IsNullOrEmpty(str)");
                        }
                    }
                    else
                    {
                        Debug.Log("没有tranPath");
                    }
                }
            }

            // Both the eventActor and eventTrigger sections target GeneralEventActor and change
            // only actorName.
            xlNodeList = xlnOfCussSrc.SelectNodes("eventActor");
            if (xlNodeList == null || xlNodeList.Count == 0)
            {
                xlNodeList = xlnOfCussSrc.SelectNodes("cussEventActor");
            }
            if (xlNodeList != null && xlNodeList.Count > 0)
            {
                for (int i = 0, icount = xlNodeList.Count; i < icount; i++)
                {
                    XmlElement element = xlNodeList[i] as XmlElement;
                    if (element.HasAttribute("tranPath"))
                    {
                        string str = xlNodeList[i].Attributes["tranPath"].Value;

                        if (!String.IsNullOrEmpty(str))
                        {
                            Transform t = myCustomSceneSrc.transform.Find(str);
                            if (null != t)
                            {
                                GeneralEventActor gea = t.GetComponent<GeneralEventActor>();
                                if (null != gea && element.HasAttribute("actorName"))
                                {
                                    gea.actorName = xlNodeList[i].Attributes["actorName"].Value;
                                }
                            }
                        }


                    }
                }
            }


            xlNodeList = xlnOfCussSrc.SelectNodes("eventTrigger");
            if (xlNodeList == null || xlNodeList.Count == 0)
            {
                xlNodeList = xlnOfCussSrc.SelectNodes("cussEventTrigger");
            }
            if (xlNodeList != null && xlNodeList.Count > 0)
            {
                for (int i = 0, icount = xlNodeList.Count; i < icount; i++)
                {
                    XmlElement element = xlNodeList[i] as XmlElement;
                    if (element.HasAttribute("tranPath"))
                    {
                        string str = xlNodeList[i].Attributes["tranPath"].Value;

                        if (!String.IsNullOrEmpty(str))
                        {
                            Transform t = myCustomSceneSrc.transform.Find(str);
                            if (null != t)
                            {
                                GeneralEventActor gea = t.GetComponent<GeneralEventActor>();
                                if (null != gea && element.HasAttribute("actorName"))
                                {
                                    gea.actorName = xlNodeList[i].Attributes["actorName"].Value;
                                }
                            }
                        }
                    }
                }
            }


            // The media sections have no alternative element names; each sets actorName and the
            // mediaName of the actor's media object.
            xlNodeList = xlnOfCussSrc.SelectNodes("extAudioActor");
            if (xlNodeList != null && xlNodeList.Count > 0)
            {
                for (int i = 0, icount = xlNodeList.Count; i < icount; i++)
                {
                    XmlElement element = xlNodeList[i] as XmlElement;
                    if (element.HasAttribute("tranPath"))
                    {
                        string str = xlNodeList[i].Attributes["tranPath"].Value;

                        if (!String.IsNullOrEmpty(str))
                        {
                            Transform t = myCustomSceneSrc.transform.Find(str);
                            if (null != t)
                            {
                                GeneralExtAudioActor gdaa = t.GetComponent<GeneralExtAudioActor>();
                                if (null != gdaa)
                                {
                                    if (element.HasAttribute("actorName"))
                                        gdaa.actorName = xlNodeList[i].Attributes["actorName"].Value;
                                    if (element.HasAttribute("mediaName"))
                                        gdaa.extAudio.mediaName = xlNodeList[i].Attributes["mediaName"].Value;
                                }
                            }
                        }
                    }
                }
            }


            xlNodeList = xlnOfCussSrc.SelectNodes("extPictureActor");
            if (xlNodeList != null && xlNodeList.Count > 0)
            {
                for (int i = 0, icount = xlNodeList.Count; i < icount; i++)
                {
                    XmlElement element = xlNodeList[i] as XmlElement;
                    if (element.HasAttribute("tranPath"))
                    {
                        string str = xlNodeList[i].Attributes["tranPath"].Value;

                        if (!String.IsNullOrEmpty(str))
                        {
                            Transform t = myCustomSceneSrc.transform.Find(str);
                            if (null != t)
                            {
                                GeneralExtPictureActor gdpa = t.GetComponent<GeneralExtPictureActor>();
                                if (null != gdpa)
                                {
                                    if (element.HasAttribute("actorName"))
                                        gdpa.actorName = xlNodeList[i].Attributes["actorName"].Value;
                                    if (element.HasAttribute("mediaName"))
                                        gdpa.extPicture.mediaName = xlNodeList[i].Attributes["mediaName"].Value;

                                }
                            }
                        }
                    }
                }
            }


            xlNodeList = xlnOfCussSrc.SelectNodes("extPicturesActor");
            if (xlNodeList != null && xlNodeList.Count > 0)
            {
                for (int i = 0, icount = xlNodeList.Count; i < icount; i++)
                {
                    XmlElement element = xlNodeList[i] as XmlElement;
                    if (element.HasAttribute("tranPath"))
                    {
                        string str = xlNodeList[i].Attributes["tranPath"].Value;

                        if (!String.IsNullOrEmpty(str))
                        {
                            Transform t = myCustomSceneSrc.transform.Find(str);
                            if (null != t)
                            {
                                GeneralExtPicturesActor gdpsa = t.GetComponent<GeneralExtPicturesActor>();
                                if (null != gdpsa)
                                {
                                    if (element.HasAttribute("actorName"))
                                        gdpsa.actorName = xlNodeList[i].Attributes["actorName"].Value;
                                    if (element.HasAttribute("mediaName"))
                                        gdpsa.extPictures.mediaName = xlNodeList[i].Attributes["mediaName"].Value;
                                }
                            }
                        }


                    }
                }
            }

            xlNodeList = xlnOfCussSrc.SelectNodes("extTextActor");
            if (xlNodeList != null && xlNodeList.Count > 0)
            {
                for (int i = 0, icount = xlNodeList.Count; i < icount; i++)
                {
                    XmlElement element = xlNodeList[i] as XmlElement;
                    if (element.HasAttribute("tranPath"))
                    {
                        string str = xlNodeList[i].Attributes["tranPath"].Value;

                        if (!String.IsNullOrEmpty(str))
                        {
                            Transform t = myCustomSceneSrc.transform.Find(str);
                            if (null != t)
                            {
                                GeneralExtTextActor gdta = t.GetComponent<GeneralExtTextActor>();
                                if (null != gdta)
                                {
                                    if (element.HasAttribute("actorName"))
                                        gdta.actorName = xlNodeList[i].Attributes["actorName"].Value;
                                    if (element.HasAttribute("mediaName"))
                                        gdta.extText.mediaName = xlNodeList[i].Attributes["mediaName"].Value;
                                }
                            }
                        }
                    }
                }
            }

            xlNodeList = xlnOfCussSrc.SelectNodes("extVideoActor");
            if (xlNodeList != null && xlNodeList.Count > 0)
            {
                for (int i = 0, icount = xlNodeList.Count; i < icount; i++)
                {
                    XmlElement element = xlNodeList[i] as XmlElement;
                    if (element.HasAttribute("tranPath"))
                    {
                        string str = xlNodeList[i].Attributes["tranPath"].Value;

                        if (!String.IsNullOrEmpty(str))
                        {
                            Transform t = myCustomSceneSrc.transform.Find(str);
                            if (null != t)
                            {
                                GeneralExtVideoActor gdva = t.GetComponent<GeneralExtVideoActor>();
                                if (null != gdva)
                                {
                                    if (element.HasAttribute("actorName"))
                                        gdva.actorName = xlNodeList[i].Attributes["actorName"].Value;
                                    if (element.HasAttribute("mediaName"))
                                        gdva.extVideo.mediaName = xlNodeList[i].Attributes["mediaName"].Value;
                                    // Only the file name part is kept, e.g. "C:/media/clip.mp4"
                                    // becomes "clip.mp4"; an empty value leaves absoluteUrl
                                    // unchanged.
                                    if (element.HasAttribute("fileName") && xlNodeList[i].Attributes["fileName"].Value != "")
                                        gdva.extVideo.absoluteUrl = Path.GetFileName(xlNodeList[i].Attributes["fileName"].Value);
                                }
                            }
                        }
                    }
                }
            }


            // Mission and general info each get their own sub-node, and both run when the root has
            // both components.
            ICommonMissionSrc cms = myCustomSceneSrc.GetComponent<ICommonMissionSrc>();
            if (null != cms)
            {
                XmlNode xlNode = xlnOfCussSrc.SelectSingleNode("commonMissionSrc");
                if (null != xlNode)
                {
                    cms.OverrideSrcInfo(xlNode);
                }
            }

            IGeneralSrcInfo gsi = myCustomSceneSrc.GetComponent<IGeneralSrcInfo>();
            if (null != gsi)
            {
                XmlNode xlNode = xlnOfCussSrc.SelectSingleNode("generalSrcInfo");
                if (null != xlNode)
                {
                    gsi.OverrideSrcInfo(xlNode);
                }
            }

            //初始化数据源，获取交互信息
            GetSrcInfoForExtDataServerFromConfigXML();

            // Runs after all overrides so the buttons show the overridden actor names.
            InitializeUI();

        }


        /// <summary>
        /// Looks for a srcInfoForExtDataServer child of the config root whose id equals serverID; a
        /// missing id attribute never matches.
        /// </summary>
        public bool HaveExtDataServerInfo(string serverID)
        {
            XmlNodeList xlNodeList = myXDoc.DocumentElement.SelectNodes("srcInfoForExtDataServer");
            if (xlNodeList != null && xlNodeList.Count > 0)
            {
                for (int i = 0, icount = xlNodeList.Count; i < icount; i++)
                {
                    XmlElement element = xlNodeList[i] as XmlElement;
                    if (element.HasAttribute("id") && element.GetAttribute("id")== serverID)
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Hands every srcInfoForExtDataServer node, together with the scene root, to each data
        /// server adapter on the SystemSetting object; without such nodes, or without
        /// SystemSetting, it only logs.
        /// </summary>
        public void GetSrcInfoForExtDataServerFromConfigXML()
        {
            XmlNodeList xlNodeList = myXDoc.DocumentElement.SelectNodes("srcInfoForExtDataServer");
            if (xlNodeList != null && xlNodeList.Count > 0 && null != SystemSetting.Instance)
            {
                DataServerAdapterBase[] dsabArray = SystemSetting.Instance.gameObject.GetComponents<DataServerAdapterBase>();
                if (null != dsabArray && dsabArray.Length > 0)
                {
                    for (int i = 0, icount = dsabArray.Length; i < icount; i++)
                    {
                        dsabArray[i].GetSrcInfoForExtDataServer(myGO, xlNodeList);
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

        //销毁当前已有的场景
        private void DestroyCurCustomScene()
        {
            // Nothing has been found since the last reset, so there is nothing to tear down.
            if (myCustomSceneSrc == null)
            {
                return;
            }

            // Unity destroys the object at the end of the frame, and the mission source is asked
            // to clean up before the references are cleared.
            Destroy(myGO);


            ICommonMissionSrc cms = myCustomSceneSrc.GetComponent<ICommonMissionSrc>();
            if (null != cms)
            {
                cms.Destroy();
            }

            myCustomSceneSrc = null;
            myGO = null;
            curPara = "";
        }

        /// <summary>
        /// The object is activated before the tweens start so they run visibly; both tweens take
        /// 0.3 seconds to reach full opacity and full scale.
        /// </summary>
        public void OpenWindow()
        {
            gameObject.SetActive(true);
            myCanvasGroup.DOFade(1, 0.3f);
            myRectTran.DOScale(new Vector3(1, 1, 1), 0.3f);
        }

        /// <summary>
        /// Deactivation waits the same 0.3 seconds as the fade and shrink, so the animation
        /// finishes before the panel disappears.
        /// </summary>
        public void CloseWindow()
        {
            myCanvasGroup.DOFade(0, 0.3f);
            myRectTran.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.3f);

            StartCoroutine(DelaySetActiveBeFalse(0.3f));
        }

        IEnumerator DelaySetActiveBeFalse(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            gameObject.SetActive(false);
        }

        internal void ShowCustomSceneSrc()
        {
            // 还在载入或载入失败的资源没有物体：再次打开时只显示卡片
            if (myGO != null) myGO.SetActive(true);
        }

        internal void HideCustomObjSrc()
        {
            // 载入失败的资源没有物体：别的资源获得焦点时也会隐藏它
            if (myGO != null) myGO.SetActive(false);
        }


        /// <summary>
        /// Waiting one frame lets the deferred Destroy calls in InitializeUI take effect first.
        /// Height is min(count × row height, maxHeight): 8 rows of 60 give 480, while 15 give 900,
        /// capped at 720. On screens shorter than 1080 the cap becomes the reference height minus
        /// 360, e.g. a reference of 1080 gives 720.
        /// </summary>
        IEnumerator DelayToUpdateLayout()
        {
            yield return 0;

            int maxHeight = 720;
            //适配不同分辨率
            if (Screen.height < 1080)
            {
                CanvasScaler cs = this.GetComponentInParent<CanvasScaler>();
                if (cs!=null)
                {
                    maxHeight = (int)cs.referenceResolution.y - 360;

                }
            }
            myRectTran.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Min(uiActorsCount * eventActorRTPrefab.rect.height, maxHeight));


        }

    }

}
