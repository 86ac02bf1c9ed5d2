/*
 * Loads a structure asset into the scene and builds a viewer window for it: a collapsible part
 * tree, explode, reset and view-layer controls, and buttons for the media attached to the focused
 * part. LoadStructSrc starts the bundle load. On success the LoadUIOfCurStructSrc coroutine
 * activates the object. When a WelviNix is attached, OverrideInfoOrder and OverridePartInfo first
 * apply an XML config (part names, video urls, layer names, statistics info), and InitializeUI
 * then builds the controls. InitializeUI ends by invoking the load callback, which marks the
 * WelviNix as loaded. Update rebuilds the media buttons whenever the focused part changes, and the
 * parsed XmlDocument is kept so the external data server methods can read it later.
 */
using DG.Tweening;
using GeneralCtrller;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using NorriVan;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.Struct
{

    /// <summary>
    /// 结构观察器
    /// </summary>
    public class StructViewer : MonoBehaviour, IGetSrcInfoForExtDataServerFromConfigXML
    {
        #region 成员变量
        /// <summary>
        /// Parameter string copied from WelviNix.Para when a structure loads; ParseParameter reads
        /// it and DestroyCurStruct clears it back to "".
        /// </summary>
        private string curPara = "";

        internal string structSrcPath;

        /// <summary>
        /// The WelviNix currently shown; LoadStructSrc compares against it to decide between
        /// reopening and loading anew.
        /// </summary>
        private WelviNix myStruct; //所属结构类

        /// <summary>
        /// Set only by OverridePartInfo(string); HaveExtDataServerInfo and
        /// GetSrcInfoForExtDataServerFromConfigXML read its root element afterwards.
        /// </summary>
        private XmlDocument myXDoc; //配置文件

        /// <summary>
        /// The loaded object, owned by this viewer: DestroyCurStruct destroys it before another
        /// structure replaces it.
        /// </summary>
        private GameObject myGO; //创建出的资源预制体

        /// <summary>
        /// The StructSrcBody on myGO; it holds the part tree, focus, view layers and explode state
        /// that every control below drives.
        /// </summary>
        private StructSrcBody myStructSrc; //结构资源体


        /// <summary>
        /// Parent of the part tree rows built by SetPartUI from partItemPrefab; the media buttons
        /// go under extMediaBtnsParent, made from srcBtnPrefab.
        /// </summary>
        public RectTransform uiContentParent;
        public RectTransform partItemPrefab;
        public RectTransform extMediaBtnsParent;
        public RectTransform srcBtnPrefab;

        private RectTransform myRectTran;
        private CanvasGroup myCanvasGroup;


        private UpdateLayout partViewWinUpdateLayout;

        /// <summary>
        /// Part whose media buttons are currently shown; Update compares the focused part against
        /// it so the buttons are rebuilt once per focus change, not every frame.
        /// </summary>
        private PartBody cell; //当前附属链接

        /// <summary>
        /// Mirrors whether the structure is exploded; the explode button, slider and reset button
        /// all read and write it so their sprites stay in step.
        /// </summary>
        private bool exploded;

        private Button explodeBtn;
        private Slider explodeSlider;
        private Button resetBtn;

        /// <summary>
        /// Tree icons: parts with children show foldSprite or unfoldSprite, leaf parts show this
        /// one; asmSprite and disasmSprite swap on the explode button.
        /// </summary>
        public Sprite solidPartIcon;//实心部件图标
        public Sprite foldSprite;
        public Sprite unfoldSprite;
        public Sprite visibleSprite;
        public Sprite unvisibleSprite;
        public Sprite asmSprite;
        public Sprite disasmSprite;
        #endregion

        #region MonoBehaviour相关方法
        void Awake()
        {
            // LoadStructSrc also fetches the RectTransform itself, so it is available even when a
            // load starts before Awake has run.
            if (myRectTran == null)
            {
                myRectTran = GetComponent<RectTransform>();
            }
            myCanvasGroup = GetComponent<CanvasGroup>();
        }

        private Action loadedAction;

        internal void LoadStructSrc(WelviNix _struct) //加载零件
        {
            myRectTran = GetComponent<RectTransform>();
            // Reopening the structure already held only shows the window and its object again; if
            // that structure is still loading or failed, myGO is null and ShowStructSrc leaves it
            // alone.
            if (myStruct != null && myStruct == _struct)
            {
                OpenWindow();
                ShowStructSrc();
                return;
            }

            // Drops the previous structure's object before the new one is assigned; nothing
            // happens if no structure was loaded yet.
            DestroyCurStruct();
            myStruct = _struct;//可能会再次加载一个新的资源出来

            // Loading stays true until the UI is built: the success path hands a callback to
            // LoadUIOfCurStructSrc that InitializeUI invokes at its very end to set Loading false
            // and Loaded true.
            myStruct.Loading = true;
            ResManager.Instance.LoadBundleObjFromStreamingAssetsPath(_struct.Url, (_srcObj) => {
                StartCoroutine(LoadUIOfCurStructSrc(_srcObj, () => {
                    _struct.Loading = false;
                    _struct.Loaded = true;
                }));
            }, ProgressWin.Instance.ShowProgress,(str)=> 
            {
                // On failure the structure is flagged LoadedFail and still counted as Loaded, so
                // it is not left in the loading state, and the message is shown as a tip.
                _struct.LoadedFail = true;
                _struct.Loading = false;
                _struct.Loaded = true;
                TipsWinManager.Instance.ShowTips("加载失败。"+ str);
            });
        }

        void Update()
        {
            //选中零件信息显示
            if (myStructSrc != null && myStructSrc.curFocusPart != null && myStructSrc.curFocusPart != cell)
            {
                // ShowExtMedia stores the part in cell, so this condition is false again on the
                // next frame until the focus moves to another part.
                ShowExtMedia(myStructSrc.curFocusPart);
            }
        }
        #endregion
        #region 当前资源UI初始化
        /// <summary>
        /// Runs as a coroutine; each yield return 0 waits one frame, once before the object is
        /// activated and twice before its StructSrcBody is read.
        /// </summary>
        public IEnumerator LoadUIOfCurStructSrc(UnityEngine.Object _srcObj, Action _loadedAction = null)
        {
            yield return 0;
            // Stored rather than called here, because the UI may only be finished later, after the
            // XML config has been loaded; InitializeUI invokes it as its last step.
            this.loadedAction = _loadedAction;

            myGO = _srcObj as GameObject;
            myGO.SetActive(true);
            yield return 0;
            yield return 0;
            myStructSrc = myGO.GetComponent<StructSrcBody>();
            Debug.Log("myStructSrc.name  : " + myStructSrc.name);
            if (myStruct != null)
            {
                myStruct.MyMainBody = myGO;
                // Whether the XML config load finishes before ParseParameter runs depends on
                // ResManager.
                curPara = myStruct.Para;
                myStructSrc.srcUrl = myStruct.Url;
                // Both branches of OverrideInfoOrder end in InitializeUI: after the XML is
                // applied, or when the file is missing or not .xml. Without a WelviNix the
                // override step is skipped and the UI is built at once.
                OverrideInfoOrder(); //覆写部件信息

                //解析和处理参数
                ParseParameter(curPara);
            }
            else
            {
                Debug.Log("InitializeUI()");
                InitializeUI();
            }
        }


        //初始化UI，在创建结构物时
        private void InitializeUI()
        {
            // Also called again after the XML overrides, so every step below first clears what an
            // earlier load built (old rows, listeners, cloned toggles).
            myGO.SetActive(true);
            OpenWindow();

            Text uiText; // 用来显示当前选中的零件名称的文本框

            //将之前创建出的零件按钮全部删除
            for (int i = 0; i < uiContentParent.childCount; i++)
            {
                Destroy(uiContentParent.GetChild(i).gameObject);
            }
            //生成零件按钮
            if (myStructSrc.RootPart == null || myStructSrc.RootPart.sonsList == null)
            {
                Debug.LogError("资源根部件为空或根物体的子零部件为空：myStructSrc.RootPart == null || myStructSrc.RootPart.sonsList == null");
            }
            // Each direct child of the root part gets one row; SetPartUI recurses into deeper
            // children, so the root itself is not in the list but has the fixed RootPart row
            // below.
            for (int i = 0, num = myStructSrc.RootPart.sonsList.Count; i < num; i++)
            {
                SetPartUI(myStructSrc.RootPart.sonsList[i], uiContentParent.transform);
            }


            //根部件信息初始化【最后一个部件本物体】
            Transform resetPartT = transform.Find("RootPart/NameText");
            uiText = resetPartT.GetComponent<Text>(); //显示选择物体的文本框
            // An empty actorName falls back to the transform name; the XML override fills
            // actorName before this runs, so overwritten names show here.
            uiText.text = myStructSrc.RootPart.actorName == "" ? myStructSrc.RootPart.transform.name : myStructSrc.RootPart.actorName;
            // 查看器会再次载入别的结构：先去掉上一次加上的监听，按钮才不会执行两次
            resetPartT.GetComponent<Button>().onClick.RemoveAllListeners();
            resetPartT.GetComponent<Button>().onClick.AddListener(() => {
                // Brings the whole object in front of the view at 0.8 and focuses the root, which
                // makes Update show the root's media buttons on the next frame.
                GeneralCtrller.CtrllerManager.instance.myCtrller.head.AlignGameObjectAheadOfView(myStructSrc.RootPart.gameObject, 0.8f);
                myStructSrc.curFocusPart = myStructSrc.RootPart;
            });
            myStructSrc.RootPart.MyUIText = uiText;


            //查找爆炸按钮
            Transform btnTran = transform.Find("ExplodeBtn");
            explodeBtn = btnTran.GetComponent<Button>();
            explodeBtn.onClick.RemoveAllListeners();
            // Each newly loaded structure starts unexploded, so the flag and sprite are reset
            // along with the listeners.
            exploded = false;
            explodeBtn.image.sprite = disasmSprite;
            explodeBtn.onClick.AddListener(() => {
                // SetValueWithoutNotify keeps the slider in step without firing its own listener,
                // which would call Explode(f) a second time.
                if (exploded)
                {
                    myStructSrc.Unexplode();
                    explodeBtn.image.sprite = disasmSprite;
                    if (explodeSlider!=null)
                    {
                        explodeSlider.SetValueWithoutNotify(0);
                    }
                }
                else
                {
                    myStructSrc.Explode();
                    explodeBtn.image.sprite = asmSprite;
                    if (explodeSlider != null)
                    {
                        explodeSlider.SetValueWithoutNotify(1) ;
                    }
                }
                exploded = !exploded;
            });


            //查找爆炸滑动条
            Transform eT = transform.Find("ExplodeSlider");
            if (eT!=null)
            {
                explodeSlider = eT.GetComponent<Slider>();
                if (explodeSlider!=null)
                {
                    explodeSlider.onValueChanged.RemoveAllListeners();
                    explodeSlider.SetValueWithoutNotify(0);
                    // Example: moving the slider to 0.5 calls Explode(0.5), sets exploded true and
                    // shows asmSprite; dragging back to 0 sets exploded false and shows
                    // disasmSprite.
                    explodeSlider.onValueChanged.AddListener((f) => {
                        myStructSrc.Explode(f);
                        exploded = f > 0;
                        explodeBtn.image.sprite = exploded?asmSprite:disasmSprite;
                    });
                }
            }

            //查找重置按钮
            Transform resetBtnT = transform.Find("ResetBtn");
            resetBtn = resetBtnT.GetComponent<Button>();
            resetBtn.onClick.RemoveAllListeners();
            // Reset clears the explode flag and sprite here, and ResetStatus restores the object
            // itself.
            resetBtn.onClick.AddListener(() => {
                if (exploded)
                {
                    explodeBtn.image.sprite = disasmSprite;
                    exploded = false;
                }
                myStructSrc.ResetStatus();
            });


            //视图层信息初始化
            Transform viewLayerTran = transform.Find("ViewLayer"), toggleT = viewLayerTran.Find("LayerToggle");
            //删除上一次克隆的视图层Toggle与模板上的监听
            for (int i = 0; i < viewLayerTran.childCount; i++)
            {
                // Only clones with a Toggle are removed; the template and any other children of
                // ViewLayer stay.
                if (viewLayerTran.GetChild(i) != toggleT && viewLayerTran.GetChild(i).GetComponent<Toggle>() != null) Destroy(viewLayerTran.GetChild(i).gameObject);
            }
            toggleT.GetComponent<Toggle>().onValueChanged.RemoveAllListeners();
            if (myStructSrc.viewLayerName.Count > 0)
            {
                toggleT.Find("Label").GetComponent<Text>().text = myStructSrc.viewLayerName[0];
                for (int i = 1, num = myStructSrc.viewLayerName.Count; i < num; i++)
                {
                    Transform t = Instantiate(toggleT, viewLayerTran);
                    t.Find("Label").GetComponent<Text>().text = myStructSrc.viewLayerName[i];
                    // Each listener needs its own copy of the index; capturing i would give every
                    // clone the loop's final value.
                    int iTemp = i;  //防止闭包报错
                    t.GetComponent<Toggle>().onValueChanged.AddListener(b=> {
                        SetPartLayerViewer(iTemp, b);
                    });
                }
                toggleT.GetComponent<Toggle>().onValueChanged.AddListener((b) => {
                    SetPartLayerViewer(0, b);
                });
            }
            else
            {
                // With no view layers the template itself is removed.
                Destroy(toggleT.gameObject);
            }
            //初始化片段
            StartCoroutine(DelayToUpdateLayout());

            //加载当前物体的资源个数，统计各个资源的效果数值
            ICommonMissionSrc cmsrc = myStructSrc.GetComponent<ICommonMissionSrc>();
            if (cmsrc!=null)
            {
                //给当前物体加上可以统计OP的脚本
                cmsrc.AddSrcOpDataContainer();

                if (myStruct!=null)
                {
                    //验证是否属于成绩获取类资源：osu+isvr+';'+资源id的
                    //（只有这一种是成绩获取资源，这个可以不考虑设置p，)
                    bool b = myStruct.OriUrl.StartsWith("[ISVR]") && !string.IsNullOrEmpty(myStruct.ID) && cmsrc.HaveSteps();

                    cmsrc.InitializeUI(transform.parent.GetComponent<RectTransform>(), b);

                    // The result is also kept on the WelviNix so code outside this viewer can see
                    // it.
                    myStruct.IsScoreSource = b;
                }
                else
                {
                    cmsrc.InitializeUI(transform.parent.GetComponent<RectTransform>(),false);
                }
            }
            else
            {
                //产生任务统计UI的控制信息
                IGeneralSrcInfo g = myStructSrc.GetComponent<IGeneralSrcInfo>();
                if (g!=null)
                {
                    g.AddSrcOpDataContainer();
                    g.InitializeUI(transform.parent.GetComponent<RectTransform>(), false);
                }
            }
            if (SystemSetting.Instance!=null)
            {
                DataServerAdapterBase dsab = SystemSetting.Instance.gameObject.GetComponent<DataServerAdapterBase>();
                // Logs in to the external data server once, only when the adapter exists and has
                // not logged in yet.
                if (dsab!=null && !dsab.haveLogined)
                {
                    dsab.LoginExtDataServer();
                }
            }

            // Null when LoadUIOfCurStructSrc got no callback.
            loadedAction?.Invoke();
        }
        #endregion

        #region 物体按钮初始化
        //初始化UI，设置零件UI
        private void SetPartUI(PartBody part, Transform paRectTran)
        {
            // One row per part, named after the part's transform; its Children child holds the
            // rows of the part's sons.
            RectTransform rt = Instantiate(partItemPrefab, paRectTran);
            rt.name = part.transform.name;

            Transform childrenContentTran = rt.Find("Children");

            Button foldUnfoldBtn = rt.Find("Info/FoldUnfoldBtn").GetComponent<Button>();
            Image foldUnfoldImage = foldUnfoldBtn.GetComponent<Image>();
            // Parts with sons show unfoldSprite while folded and foldSprite while open; leaf parts
            // show solidPartIcon, and their button click does nothing.
            if (part.HaveSons)
            {
                if (part.isFolding)
                {
                    foldUnfoldImage.sprite = unfoldSprite;
                }
                else
                {
                    foldUnfoldImage.sprite = foldSprite;
                }
            }
            else
            {
                foldUnfoldImage.sprite = solidPartIcon;
            }
            // Folding hides or shows the Children container and flips isFolding, then the layout
            // is refreshed one frame later to fit the new height.
            foldUnfoldBtn.onClick.AddListener(() => {
                if (part.HaveSons)
                {
                    if (part.isFolding)
                    {
                        childrenContentTran.gameObject.SetActive(true);
                        foldUnfoldImage.sprite = foldSprite;
                        part.isFolding = false;
                    }
                    else
                    {
                        childrenContentTran.gameObject.SetActive(false);
                        foldUnfoldImage.sprite = unfoldSprite;
                        part.isFolding = true;
                    }
                    StartCoroutine(DelayToUpdateLayout());
                }
            });

            Button partNameBtn = rt.Find("Info/NameText").GetComponent<Button>();
            Text partNameText = partNameBtn.GetComponent<Text>();
            partNameText.text = part.actorName == "" ? part.transform.name : part.actorName;
            // Clicking a name selects and views the part; if that changes the focus, Update swaps
            // the media buttons.
            partNameBtn.onClick.AddListener(() => {
                myStructSrc.SelectPart(part);
                myStructSrc.ViewPart(part);
            });
            // The part keeps its Text so code on the part side can reach its row label.
            part.MyUIText = partNameText;

            //根部件为选择按钮，子部件为显示按钮
            Transform visibleToggleT = rt.Find("Info/VisibleToggle");
            if (visibleToggleT != null)
            {
                Toggle visibleToggle = visibleToggleT.GetComponent<Toggle>();
                // isOn is set before the listener is added, so building the row does not write
                // Visible back to the part.
                visibleToggle.isOn = part.Visible;
                part.myVisibleToggle = visibleToggle;
                visibleToggle.onValueChanged.AddListener((bool b) => {
                    part.Visible = b;
                });
            }
            else
            {
                Button visibleBtn = rt.Find("Info/VisibleBtn").GetComponent<Button>();
                // The sprite is set once from the current state; the button is stored on the part
                // as myVisibleBtn, and a click only flips part.Visible.
                visibleBtn.GetComponent<Image>().sprite = part.Visible?visibleSprite:unvisibleSprite;
                part.myVisibleBtn = visibleBtn;
                visibleBtn.onClick.AddListener(()=> {
                    part.Visible = !part.Visible;
                });
            }

            //添加子零件UI
            if (part.sonsList != null)
            {
                for (int i = 0, num = part.sonsList.Count; i < num; i++)
                {
                    SetPartUI(part.sonsList[i], childrenContentTran);
                }
            }
        }

        /// <summary>
        /// 设置零件层可见
        /// </summary>
        /// <param name="layerNum">层级</param>
        /// <param name="view">可见</param>
        private void SetPartLayerViewer(int layerNum, bool view)
        {
            // gObjListInViewLayer holds one list of objects per layer; every object in the chosen
            // list is activated or deactivated together.
            if (layerNum >= myStructSrc.countOfViewLayer)
            {
                Debug.Log("layerNum : " + layerNum + " 错误");
            }
            foreach (GameObject g in myStructSrc.gObjListInViewLayer[layerNum])
            {
                g.SetActive(view);
            }
        }
        #endregion
        #region 副媒体初始化
        //附点播放
        void ShowExtMedia(PartBody _part)
        {
            // cell is set before the null check, so a null part also stops Update from calling
            // again.
            cell = _part;
            // Old media buttons are removed first, so a part without media leaves the panel empty.
            for (int i = 0, num = extMediaBtnsParent.childCount; i < num; i++)
            {
                Destroy(extMediaBtnsParent.GetChild(i).gameObject);
            }
            if (null == _part)
            {
                Debug.Log("_part为空");
                return;
            }


            if (_part.extMediaCnt == 0)
            {
                return;
            }
            // Walks the first extMediaCnt entries of extMedias; null entries get no button.
            for (int i = 0, num = cell.extMediaCnt; i < num; i++)
            {
                int j = i;
                ExtMediaContainer em = cell.extMedias[j];
                if (em != null)
                {
                    //创建按钮
                    SrcType srcType;
                    // The container type only picks the button icon here; the click handler below
                    // tests the type again to pick the viewer, and SrcType.none gets an icon but
                    // no action.
                    if (em is ExtAudioContainer)
                    {
                        srcType = SrcType.audio;
                    }
                    else if (em is ExtTextContainer)
                    {
                        srcType = SrcType.text;
                    }
                    else if (em is ExtPictureContainer)
                    {
                        srcType = SrcType.picture;
                    }
                    else if (em is ExtPicturesContainer)
                    {
                        srcType = SrcType.pictures;
                    }
                    else if (em is ExtVideoContainer)
                    {
                        srcType = SrcType.video;
                    }
                    else
                    {
                        srcType = SrcType.none;
                    }

                    // em is declared inside the loop, so each button's handler keeps its own
                    // container.
                    CreateExtMediaButton(extMediaBtnsParent, srcType, em.mediaName, () =>
                    {
                        if (em is ExtAudioContainer)
                        {
                            GeneralSourceViewAPI.Instance.OpenAudio((em as ExtAudioContainer).audioClip);
                        }
                        else if (em is ExtTextContainer)
                        {
                            GeneralSourceViewAPI.Instance.OpenText((em as ExtTextContainer).textAsset);
                        }
                        else if (em is ExtPictureContainer)
                        {
                            GeneralSourceViewAPI.Instance.OpenImage((em as ExtPictureContainer).picture);
                        }
                        else if (em is ExtPicturesContainer)
                        {
                            GeneralSourceViewAPI.Instance.OpenImages((em as ExtPicturesContainer).pictures);
                        }
                        else if (em is ExtVideoContainer)
                        {
                            string newUrl;
                            // Without a WelviNix the stored url is used as it is; otherwise only
                            // the file name is kept and rebuilt against the structure's Url, e.g.
                            // "a/b/clip.mp4" becomes a url for "clip.mp4" beside the bundle.
                            if (myStruct == null)
                            {
                                newUrl = (em as ExtVideoContainer).absoluteUrl;
                            }
                            else
                            {
                                newUrl = GeneralUtility.GetBundleSrcExtMediaUrlFromTagPlatformUrl(myStruct.Url, Path.GetFileName((em as ExtVideoContainer).absoluteUrl));
                            }
                            GeneralSourceViewAPI.Instance.OpenVideo(newUrl);
                        }
                    });
                }
            }

        }

        private void CreateExtMediaButton(RectTransform _parentRT, SrcType _srcType, string _extMediaName, Action _action)
        {
            RectTransform rtTemp = Instantiate(srcBtnPrefab, _parentRT);
            // Without a CourseSrcUtility the icon keeps whatever sprite the prefab has.
            if (CourseSrcUtility.instance != null)
            {
                rtTemp.Find("Image").GetComponent<Image>().sprite = CourseSrcUtility.instance.GetIcon(_srcType, "");
            }
            rtTemp.GetComponentInChildren<Text>().text = _extMediaName;
            rtTemp.GetComponent<Button>().onClick.AddListener(() => {
                _action?.Invoke();
            });
        }
        #endregion
        #region 解析参数和信息复写
        //参数解析1:153:0:0|154:90:0:0
        private void ParseParameter(string _para)
        {
            // An empty string means no parameters; nothing is parsed.
            if (_para == "")
            {
                Debug.Log("无参数启动交互动画！");
                return;
            }

            Debug.Log(_para);
            // Example "1:153:0:0|154:90:0:0": two groups split on '|', each split on ':' into four
            // pieces; only groups of one or two pieces reach a branch, and both just log that the
            // type is undefined.
            string[] pStr = _para.Split('|');
            if (pStr != null)
            {
                for (int i = 0, num = pStr.Length; i < num; i++)
                {
                    string[] subPs = pStr[i].Split(':');
                    if (subPs == null)
                    {
                        Debug.Log(myStructSrc.name + "结构参数的第" + i + "个参数用：拆分后为空");
                        continue;
                    }

                    if (subPs.Length == 1)        //{0}
                    { //设置某类条目解析行为
                        string pType = subPs[0];
                        Debug.Log(pType + "参数没有被定义！");
                    }
                    else if (subPs.Length == 2)   //{0,"yes"}
                    {
                        string pType = subPs[0];
                        Debug.Log(pType + "参数没有被定义！");
                    }
                }
            }
        }

        //覆写属性
        private void OverrideInfoOrder(string _infoUrl = "")
        {
            // By default the config sits beside the asset: e.g. "x/Gear.struct" becomes
            // "x/Gear.xml" before GeneralUtility maps it to a config url.
            if (_infoUrl == "")
            {
                _infoUrl = myStruct.Url.Replace(".struct", ".xml");
            }
            _infoUrl = GeneralUtility.GetBundleSrcConfigUrlFromTagPlatformUrl(_infoUrl);
            // A url ending in "[struct]" names a folder; e.g. ".../Gear[struct]" becomes
            // ".../Gear[struct]/Gear.xml".
            if (_infoUrl.EndsWith("[struct]"))
            {
                _infoUrl = Path.Combine(_infoUrl, Path.GetFileNameWithoutExtension(_infoUrl).Replace("[struct]", ".xml"));
            }
            // Trimmed before the extension check so trailing spaces do not hide ".xml".
            _infoUrl = _infoUrl.Trim();

            Debug.Log("复写MStructViewer信息：" + _infoUrl);

            // Every path here ends in InitializeUI: after the overrides on success, at once when
            // the load fails or the name is not .xml.
            if (_infoUrl.EndsWith(".xml"))
            {
                StartCoroutine(ResManager.Instance.LoadOnceTxtFromStreamingAssetsPath(_infoUrl, OverridePartInfo, (string msg) =>
                {
                    Debug.Log(myStruct.Name + "的复写配置文件不存在！" + msg);
                    InitializeUI();
                }));
            }
            else
            {
                Debug.Log("配置文件扩展名不是xml");
                InitializeUI();
            }
        }

        //覆写信息
        private void OverridePartInfo(string xmlContent)
        {
            myXDoc = new XmlDocument();
            // With no resolver, the parser fetches no external DTDs or entities while loading the
            // text.
            myXDoc.XmlResolver = null;
            myXDoc.LoadXml(xmlContent);

            XmlNode xnRoot = myXDoc.SelectSingleNode("structSrc");

            // A config written by a newer editor only raises a warning tip; the overrides are
            // still applied.
            if (xnRoot != null && xnRoot as XmlElement != null && (xnRoot as XmlElement).HasAttribute("editorVersion") && !GeneralUtility.PlatformVersionIsHigherThanVersion(xnRoot.Attributes["editorVersion"].Value))
            {
                TipsWinManager.Instance.ShowTips("本资源用较高版本编辑器制作，若运行有误或兼容性存在问题，请升级ISVR客户端（本程序）");
            }
            // 根元素不对的配置文件不复写，同配置文件不存在时一样直接初始化界面
            if (null == xnRoot)
            {
                InitializeUI();
                return;
            }
            
            // Layer names are overwritten by position, only for layers the asset already has; e.g.
            // three layer elements for a two-layer asset leave the third ignored.
            XmlNodeList xnList = xnRoot.SelectNodes("viewLayerName/layer");
            if (xnList != null)
            {
                for (int i = 0, num = xnList.Count; i < num; i++)
                {
                    if (myStructSrc.viewLayerName.Count > i)
                    {
                        myStructSrc.viewLayerName[i] = xnList[i].Attributes["name"].Value;
                    }
                }
            }


            // The first part element describes the root; its name overwrites the actorName of the
            // PartBody on myGO.
            XmlNode xn = xnRoot.SelectSingleNode("part");

            //物体本身
            GameObject rootGO = myGO;
            rootGO.GetComponent<PartBody>().actorName = xn.Attributes["name"].Value; //复写部件名称

            // Video urls are applied by order and only when the counts match; e.g. two
            // ExtVideoContainers and two extVideo elements pair up, while two and three leave
            // every url unchanged.
            ExtVideoContainer[] extVs = rootGO.GetComponents<ExtVideoContainer>(); //复写副媒体资源名称
            if (extVs != null)
            {
                XmlNodeList xnExtList = xn.SelectNodes("extVideo");
                if (xnExtList != null)
                {
                    if (extVs.Length == xnExtList.Count)
                    {
                        for (int i = 0, num = extVs.Length; i < num; i++)
                        {
                            extVs[i].absoluteUrl = (xnExtList[i] as XmlElement).GetAttribute("url");
                        }
                    }
                }
            }


            //子物体
            xnList = xn.SelectNodes("part");
            // Each nested part element is applied recursively, starting with the root's transform
            // as parent.
            for (int i = 0, num = xnList.Count; i < num; i++)
            {
                OverridePartInfo(xnList[i], rootGO.transform);
            }

            //复写常用统计类信息
            ICommonMissionSrc cmsrc = myStructSrc.GetComponent<ICommonMissionSrc>();
            if (cmsrc!=null)
            {
                XmlNode xsrcInfoNode = xnRoot.SelectSingleNode("commonMissionSrc");
                if (xsrcInfoNode!=null)
                {
                    cmsrc.OverrideSrcInfo(xsrcInfoNode);
                }
            }
            IGeneralSrcInfo gsrcinfo = myStructSrc.GetComponent<IGeneralSrcInfo>();
            if (gsrcinfo!=null)
            {
                XmlNode xsrcInfoNode = xnRoot.SelectSingleNode("generalSrcInfo");
                if (xsrcInfoNode != null)
                {
                    gsrcinfo.OverrideSrcInfo(xsrcInfoNode);
                }
            }

            // Hands the external data server entries to the adapters before the UI is built.
            GetSrcInfoForExtDataServerFromConfigXML();

            // Built last so the tree and names reflect the overrides above.
            InitializeUI();
        }
        #endregion

        #region 获取外部服务器的资源配置信息
        public bool HaveExtDataServerInfo(string serverID)
        {
            // True when any srcInfoForExtDataServer element under the root has an id equal to
            // serverID; elements without an id are skipped, and an empty list gives false.
            XmlNodeList xnl = myXDoc.DocumentElement.SelectNodes("srcInfoForExtDataServer");
            if (xnl != null)
            {
                if (xnl.Count > 0)
                {
                    for (int i = 0, num = xnl.Count; i < num; i++)
                    {
                        XmlElement xe = xnl[i] as XmlElement;
                        if (xe.HasAttribute("id"))
                        {
                            if (xe.GetAttribute("id") == serverID)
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
            else
            {
                return false;
            }
        }

        public void GetSrcInfoForExtDataServerFromConfigXML()
        {
            //获取来自配置文件的消息
            XmlNodeList xnl = myXDoc.DocumentElement.SelectNodes("srcInfoForExtDataServer");
            // Every DataServerAdapterBase on the SystemSetting object gets the whole node list and
            // the loaded object, and each picks what it needs.
            if (xnl != null && xnl.Count>0 && SystemSetting.Instance != null)
            {
                DataServerAdapterBase[] dsabs = SystemSetting.Instance.gameObject.GetComponents<DataServerAdapterBase>();
                if (dsabs != null&&dsabs.Length>0)
                {
                    for (int i = 0, num = dsabs.Length; i < num; i++)
                    {
                        dsabs[i].GetSrcInfoForExtDataServer(myGO, xnl);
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
        #endregion
        #region 辅助函数
        //覆写部件的信息
        private void OverridePartInfo(XmlNode xn, Transform paTran)
        {
            // A tranPath with "/" is found from the asset's root, e.g. "Body/Gear"; a plain name
            // such as "Gear" is looked up only among the children of the parent part's transform.
            string tranPath = xn.Attributes["tranPath"].Value;
            Transform oriT;
            if (tranPath.Contains("/"))
            {
                oriT = myStructSrc.transform.Find(tranPath);
            }
            else
            {
                // 父部件没有找到时（paTran 为空），只写名字的子部件无处可找
                oriT = paTran != null ? paTran.Find(tranPath) : null;
            }

            // A part that is not found gets no name or url override, but its child elements are
            // still processed.
            if (oriT != null)
            {
                oriT.GetComponent<PartBody>().actorName = xn.Attributes["name"].Value; //复写部件名称

                ExtVideoContainer[] extVs = oriT.GetComponents<ExtVideoContainer>(); //复写副媒体资源名称
                if (extVs != null)
                {
                    XmlNodeList xnExtList = xn.SelectNodes("extVideo");
                    if (xnExtList != null)
                    {
                        if (extVs.Length == xnExtList.Count)
                        {
                            for (int i = 0, num = extVs.Length; i < num; i++)
                            {
                                extVs[i].absoluteUrl = (xnExtList[i] as XmlElement).GetAttribute("url");
                            }
                        }
                    }
                }
            }



            // The found transform (or null) becomes the parent for the nested part elements.
            XmlNodeList xnList = xn.SelectNodes("part");
            for (int i = 0, num = xnList.Count; i < num; i++)
            {
                OverridePartInfo(xnList[i], oriT);
            }
        }
        #endregion
        #region GUI & Layout
        //删除当前资源
        private void DestroyCurStruct()
        {
            // Nothing loaded means nothing to destroy.
            if (myStructSrc == null)
            {
                return;
            }

            Destroy(myGO);
            myStructSrc = null;
            myGO = null;
            curPara = "";
        }

        public void OpenWindow()
        {
            // The window is activated before the 0.3 s fade to full alpha and scale 1, so the
            // tweens run on a visible object.
            gameObject.SetActive(true);
            myCanvasGroup.DOFade(1, 0.3f);
            myRectTran.DOScale(new Vector3(1f, 1f, 1f), 0.3f);
        }

        public void CloseWindow()
        {
            // Fades out and shrinks to 0.1 over 0.3 s; the window is deactivated only after the
            // same 0.3 s so the tweens can finish.
            myCanvasGroup.DOFade(0, 0.3f);
            myRectTran.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.3f);
            StartCoroutine(DelaySetActiveBeFalse(0.3f));
        }

        IEnumerator DelaySetActiveBeFalse(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            gameObject.SetActive(false);
        }

        internal void ShowStructSrc()
        {
            // 还在载入或载入失败的资源没有物体：再次打开时只显示卡片
            if (myGO != null) myGO.SetActive(true);
        }

        internal void HideStructSrc()
        {
            // 载入失败的资源没有物体：别的资源获得焦点时也会隐藏它
            if (myGO != null) myGO.SetActive(false);
        }

        IEnumerator DelayToUpdateLayout()
        {
            // Waits a frame so rows created this frame exist before the layout is measured.
            yield return 0;
            // Below 1080 pixels of screen height the window is shortened: reference height minus
            // 400, e.g. 1080 gives 680, or 720 when no CanvasScaler is found.
            if (Screen.height < 1080)
            {

                int height = 720;
                CanvasScaler cs = GetComponentInParent<CanvasScaler>();
                if (cs != null)
                {
                    height = (int)cs.referenceResolution.y - 400;
                }
                myRectTran.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);//适应低分辨率
            }

            // The UpdateLayout lookup is done once and cached for later refreshes.
            if (partViewWinUpdateLayout == null)
            {
                partViewWinUpdateLayout = transform.Find("Scroll View/Viewport/Content").GetComponent<UpdateLayout>();
            }
            if (partViewWinUpdateLayout != null)
            {
                partViewWinUpdateLayout.Refresh(true);
            }
        }
        #endregion
    }
}
