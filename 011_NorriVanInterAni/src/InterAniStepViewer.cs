/*
 * Loads an interactive-animation bundle and builds a foldable step list for it. Steps are played
 * one at a time through buttons or PageUp/PageDown. Loading runs LoadInterAniSrc, then the
 * ResManager success callback, then the LoadInterAniSrcUI coroutine, then OverrideInfoOrder. That
 * step either reads an XML config into OverrideInterAniInfo or goes straight to InitializeUI, and
 * each path reaches InitializeUI. InitializeUI creates the group and step rows, the media buttons
 * and the shared time slider, so PreAni, NextAni and ResetAni need it to have run first. The
 * methods share curNum, an index into interAniSrc.interAniList where -1 means no step. Layout
 * changes are settled over several frames by RefreshUpdateLayout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NorriVan.Course;
using DG.Tweening;
using System.Xml;
using System.IO;
using GeneralCtrller;

namespace NorriVan.InterAni
{
    // ***讲解V1.0
    // id:140 name:交互动画步骤浏览器 & InterAni & 步骤浏览
    // ***讲解
    /// <summary>
    /// 交互动画步骤浏览器
    /// </summary>
    public class InterAniStepViewer : MonoBehaviour, IGetSrcInfoForExtDataServerFromConfigXML
    {
        // ***讲解V1.0
        // id:141 name:交互动画源类型对象 & InterAni & TFInterAni
        // ***讲解
        // 交互动画源类型对象
        TFInterAni myInterAni;

        /// <summary>
        /// Holds the Para string of the loaded TFInterAni and is cleared again by
        /// DestroyCurInterAni.
        /// </summary>
        private string curPara = "";
        /// <summary>
        /// Config XML parsed in OverrideInterAniInfo. HaveExtDataServerInfo and
        /// GetSrcInfoForExtDataServerFromConfigXML read it, so they depend on a config having been
        /// loaded.
        /// </summary>
        private XmlDocument myXDoc;
        /// <summary>
        /// The loaded bundle object. It stays null while loading, after a failed load and after
        /// DestroyCurInterAni, which is why Show/HideInterAniSrc test it.
        /// </summary>
        GameObject myGO;

        // ***讲解V1.0
        // id:2 name:当前动画的序号 & curNum
        // ***讲解
        // 当前动画
        public int curNum = -1;
        /// <summary>
        /// Component on myGO that holds the groups and the flat interAniList that curNum indexes.
        /// </summary>
        InterAniSrcBody interAniSrc;
		public RectTransform uiContentParent;
		public RectTransform aniGroupPrefab;
		public RectTransform aniItemPrefab;
		public RectTransform srcBtnPrefab;
		public RectTransform srcBtnsGrpPrefab;
		public RectTransform timeSliderPrefab;
		/// <summary>
		/// Created by InitializeUI and reparented into whichever group holds the current step.
		/// </summary>
		RectTransform timeSliderRectTran;
		Slider timeSlider;
		private RectTransform myRectTran;
		private CanvasGroup myCanvasGroup;
		/// <summary>
		/// These three layouts are refreshed from the innermost to the outermost by
		/// RefreshUpdateLayout.
		/// </summary>
		private UpdateLayout curStepUpdateLayout;
		private UpdateLayout curGrpUpdateLayout;
		private UpdateLayout allGrpUpdateLayout;
		/// <summary>
		/// These three references are set only for the scroll-view layout. RefreshUpdateLayout
		/// touches them only when isOldVersion is false.
		/// </summary>
		private RectTransform ctrllineRT;
		private RectTransform contentRectTran;
		private RectTransform scrollviewWinRectTran;

        // ***讲解V1.0
        // id:27 name:交互动画打开视频的Action & openVideoAction
        // ***讲解
        // 交互动画打开视频的Action
        public System.Action<string> openVideoAction;

        // ***讲解V1.0
        // id:31 name:交互动画打开图片的Action & openImageAction
        // ***讲解
        // 交互动画打开图片的Action
        public System.Action<string> openImageAction;

        // ***讲解V1.0
        // id:33 name:交互动画打开文字的Action & openTextAction
        // ***讲解
        // 交互动画打开文字的Action
        public System.Action<string> openTextAction;

        //是否是旧版的互动动画
        private bool isOldVersion;


        /// <summary>
        /// A direct child named CtrlLine marks the old layout. Otherwise the scroll view chain
        /// Scroll View/Viewport/Content/CtrlLine must exist, or the GetComponent calls below throw.
        /// </summary>
        private void Awake()
        {
            myRectTran = GetComponent<RectTransform>();
            // 首次打开时 OpenWindow 就要淡入，须先取得 CanvasGroup
            myCanvasGroup = GetComponent<CanvasGroup>();
            // Only cached here. Update sets its interactable state every frame.
            preBtn = transform.Find("PreBtn").GetComponent<Button>();
			transform.Find("NextBtn").GetComponent<Button>().onClick.AddListener(()=>
            {
                NextAni();
			});

			//老的版本里是观察窗口是CrtlLine
			Transform tran_crtl = transform.Find("CtrlLine");
			if(tran_crtl!=null)
            {
				isOldVersion = true;
				allGrpUpdateLayout = tran_crtl.GetComponent<UpdateLayout>();
			}
            else
            {
				scrollviewWinRectTran = transform.Find("Scroll View").GetComponent<RectTransform>();
				contentRectTran = scrollviewWinRectTran.Find("Viewport/Content").GetComponent<RectTransform>();
				ctrllineRT = contentRectTran.Find("CtrlLine").GetComponent<RectTransform>();
				allGrpUpdateLayout = ctrllineRT.GetComponent<UpdateLayout>();
			}
        }

        void Start()
        {

        }

        /// <summary>
        /// Passing the same TFInterAni reference again only reopens the window and reactivates the
        /// existing object. Any other value destroys the current bundle and starts an asynchronous
        /// load.
        /// </summary>
        public void LoadInterAniSrc(TFInterAni _interAni)
        {
			if (myInterAni != null && myInterAni == _interAni)
			{
				OpenWindow();
				ShowInterAniSrc();
				return;
			}

			DestroyCurInterAni();

			myInterAni = _interAni;
			Debug.Log(_interAni.Url);

			// On failure both LoadedFail and Loaded end up true, so Loaded means "finished" rather
			// than "succeeded".
			_interAni.Loading = true;

            // ***讲解V1.0
            // id:142 name:加载交互动画资源 & InterAni & TestInterAni & LoadEvent
            // ***讲解
            ResManager.Instance.LoadBundleObjFromStreamingAssetsPath(_interAni.Url, (_srcObj) =>
            {
                // 获得已下载的交互动画源对象
                StartCoroutine(LoadInterAniSrcUI(_srcObj));

                // These flags are set right after the coroutine starts, and that coroutine yields
                // a frame, so Loaded is true before the list UI exists.
                _interAni.Loading = false;
                _interAni.Loaded = true;
            }, (float progress) =>
            {
                ProgressWin.Instance.ShowProgress(progress);

            }, (string str) =>
            {
                _interAni.LoadedFail = true;
                _interAni.Loading = false;
                _interAni.Loaded = true;

                TipsWinManager.Instance.ShowTips("加载失败。" + str);
            });
        }

        internal void ShowInterAniSrc()
        {
            // 还在载入或载入失败的资源没有物体：再次打开时只显示卡片
            if (myGO != null) myGO.SetActive(true);
        }

        internal void HideInterAniSrc()
        {
            // 载入失败的资源没有物体：别的资源获得焦点时也会隐藏它
            if (myGO != null) myGO.SetActive(false);
        }

        /// <summary>
        /// Activates the object and waits one frame so its own start-up has run before
        /// InterAniSrcBody is read.
        /// </summary>
        internal IEnumerator LoadInterAniSrcUI(Object _srcObj)
        {
            myGO = _srcObj as GameObject;

            myGO.SetActive(true);
            yield return null;

            interAniSrc = myGO.GetComponent<InterAniSrcBody>();

            // With a TFInterAni, the config override runs and finishes in InitializeUI. Without
            // one, the UI is built from the bundle's own values.
            if (myInterAni != null)
            {

                myInterAni.MyMainBody = myGO;
                curPara = myInterAni.Para;
                interAniSrc.srcUrl = myInterAni.Url;
				// An empty argument makes OverrideInfoOrder derive the config path from
				// myInterAni.Url.
				OverrideInfoOrder("");
                ParseParameter(curPara);
            }
            else
            {
                Debug.Log("myInterAni为空");
				InitializeUI();
            }
        }

        /// <summary>
        /// Waits a frame, then scales myGO so its bounds width maps to 0.5 units and places it at
        /// (0,1,0). For example, a width of 2 gives a scale of 0.25.
        /// </summary>
        IEnumerator DelayToSetTransformPose(Bounds bounds)
        {
            // 这里需要等帧，是为了bounds.size获得正确的值
            yield return null;

            float _scaleValue = 0.5f / bounds.size.x;
            myGO.transform.localScale = new Vector3(_scaleValue, _scaleValue, _scaleValue);
            myGO.transform.localPosition = new Vector3(0, 1, 0);
        }

        /// <summary>
        /// Rebuilds the whole step list. Each group gets a header that toggles folding, and each
        /// step gets a row numbered "group.step". Steps with media also get a hidden button group.
        /// It then registers the step count, sets up the mission or general source UI, logs in to
        /// the data server if needed and starts a layout refresh.
        /// </summary>
        private void InitializeUI()
        {
            OpenWindow();

			//清空监测步骤界面

			for (int i = 0, count = uiContentParent.childCount; i < count; i++)
			{
				// Destroy is deferred to the end of the frame, so childCount stays valid while
				// looping and the old rows vanish after the new ones are added.
				Destroy(uiContentParent.GetChild(i).gameObject);
			}

			//生成监测步骤界面
			for (int i = 0, count = interAniSrc.interAniGroups.Length; i < count; i++)
			{
				InterAniPartGroupBody itag = interAniSrc.interAniGroups[i];
				RectTransform grp_rt = Instantiate(aniGroupPrefab, uiContentParent);
				// itag is a per-iteration local, so each header's lambda toggles its own group.
				grp_rt.Find("GroupBtn").GetComponent<Button>().onClick.AddListener(() => {
					FoldOrUnfoldInterAniGroup(itag);
				});
				grp_rt.Find("GroupBtn/NameText").GetComponent<Text>().text = itag.grpName;
				// Numbers are 1-based. The second step of the third group shows "3" on its header
				// and "3.2" on its row.
				grp_rt.Find("GroupBtn/NumText").GetComponent<Text>().text = (i + 1).ToString();

				for (int j = 0, jcount = itag.interAnis.Length; j < jcount; j++)
				{
					InterAniPartBody iap = itag.interAnis[j];
					// This back reference lets PreAni and NextAni detect group changes and fold or
					// unfold groups.
					iap.myGroup = itag;
					RectTransform ani_rt = Instantiate(aniItemPrefab, grp_rt);

					ani_rt.Find("NameText").GetComponent<Text>().text = iap.aniName;
					ani_rt.Find("NumText").GetComponent<Text>().text = (i + 1).ToString() + "." + (j + 1).ToString();
					// Rows without media lose their MediaBtn and myMediaBtnTran is not assigned
					// here. Later code reaches these fields through ?. for that reason.
					if(iap.extMediaCnt> 0)
					{
						iap.myMediaBtnTran = ani_rt.Find("MediaBtn");

						iap.myMediaBtnTran.Find("Text").GetComponent<Text>().text = iap.extMediaCnt.ToString();

						RectTransform btnsgrp_rt = Instantiate(srcBtnsGrpPrefab, ani_rt);
						iap.myMediaBtnGroupTran = btnsgrp_rt.transform;

						for (int k = 0, kcount = iap.extMedias.Length; k < kcount; k++)
						{
							// Copies of the loop values, so each button's lambda keeps its own
							// container.
							int n = k;
							ExtMediaContainer container = iap.extMedias[n];
							if(container!=null)
							{

								// st only picks the icon and stays None for an unmatched type. The
								// click handler tests the container type again to choose the
								// viewer.
								SrcType st = SrcType.None;
								if (container is ExtAudioContainer)
								{
									st = SrcType.Audio;
								}
								else if (container is ExtTextContainer)
								{
									st = SrcType.Text;
								}
								else if (container is ExtPictureContainer)
								{
									st = SrcType.Image;
								}
								else if (container is ExtPicturesContainer)
								{
									st = SrcType.Images;
								}
								else if (container is ExtVideoContainer)
								{
									st = SrcType.Video;
								}

								CreateExtMediaButton(btnsgrp_rt, st, container.mediaName, () =>
								{
									if (container is ExtAudioContainer)
									{
										GeneralSourceViewAPI.Instance.OpenAudio((container as ExtAudioContainer).audioClip);
									}
									else if (container is ExtTextContainer)
									{
										GeneralSourceViewAPI.Instance.OpenText((container as ExtTextContainer).textAsset);
									}
									else if (container is ExtPictureContainer)
									{
										GeneralSourceViewAPI.Instance.OpenImage((container as ExtPictureContainer).picture);
									}
									else if (container is ExtPicturesContainer)
									{
										GeneralSourceViewAPI.Instance.OpenImages((container as ExtPicturesContainer).pictures);
									}
									else if (container is ExtVideoContainer)
									{
										// When a TFInterAni exists, the video URL is rebuilt from
										// its Url plus only the file name of absoluteUrl, which
										// the XML override may have replaced.
										if (myInterAni != null)
										{
											string _url = GeneralUtility.GetBundleSrcExtMediaUrlFromTagPlatformUrl(myInterAni.Url, Path.GetFileName((container as ExtVideoContainer).absoluteUrl));
											GeneralSourceViewAPI.Instance.OpenVideo(_url);
										}
										else
										{
											GeneralSourceViewAPI.Instance.OpenVideo((container as ExtVideoContainer).absoluteUrl);
										}

									}
								});
							}
						}

						// Toggles the button group from its current activeInHierarchy state.
						iap.myMediaBtnTran.GetComponent<Button>().onClick.AddListener(()=> {

							bool isOpen = !btnsgrp_rt.gameObject.activeInHierarchy;
							btnsgrp_rt.gameObject.SetActive(isOpen);
						});
						// Both stay hidden until the step becomes current. NextAni and PreAni show
						// them, and leaving the step hides them again.
						iap.myMediaBtnTran.gameObject.SetActive(false);
						btnsgrp_rt.gameObject.SetActive(false);
					}
					else
					{
						Destroy(ani_rt.Find("MediaBtn").gameObject);
					}
					iap.myRectTran = ani_rt;

				}

				itag.myRectTran = grp_rt;
				// Every group starts folded, with only its header visible.
				FoldInterAniGroup(itag);
			}

			//生成Slider
			timeSliderRectTran = Instantiate(timeSliderPrefab, interAniSrc.interAniList[0].myGroup.myRectTran);
			timeSliderRectTran.SetSiblingIndex(interAniSrc.interAniList[0].NumInGroup + 2);
			timeSlider = timeSliderRectTran.GetComponent<Slider>();
			timeSlider.minValue = 0f;
            timeSlider.maxValue = 1f;
			timeSliderRectTran.gameObject.SetActive(false);

			// Reads the same component Awake already cached.
			myCanvasGroup = transform.GetComponent<CanvasGroup>();
			if(myInterAni!=null)
            {
				myInterAni.StepCount = interAniSrc.interAniList.Count;
			}

            // A mission source takes precedence over a general source. It counts as a score source
            // only when OriUrl starts with "[ISVR]", the ID is non-empty and HaveSteps() is true.
            ICommonMissionSrc cms = interAniSrc.GetComponent<ICommonMissionSrc>();
            if (cms != null)
            {
                cms.AddSrcOpDataContainer();
                //是否是客户端交互动画
                if (myInterAni != null)
                {
                    bool isScoreSrc = myInterAni.OriUrl.StartsWith("[ISVR]") && !string.IsNullOrEmpty(myInterAni.ID) && (cms.HaveSteps());
                    cms.InitializeUI(transform.parent.GetComponent<RectTransform>(), isScoreSrc);
                    myInterAni.IsScoreSource = isScoreSrc;
                }
                else
                {
                    cms.InitializeUI(transform.parent.GetComponent<RectTransform>(), false);
                }
            }
            else
            {
                IGeneralSrcInfo gsi = interAniSrc.GetComponent<IGeneralSrcInfo>();
                if (gsi != null)
                {
                    gsi.AddSrcOpDataContainer();
                    gsi.InitializeUI(transform.parent.GetComponent<RectTransform>(), false);
                }
            }

			// Logs in to the external data server only when an adapter exists and has not yet
			// logged in.
			if (SystemSetting.Instance != null)
            {
                DataServerAdapterBase dsa = SystemSetting.Instance.gameObject.GetComponent<DataServerAdapterBase>();
                if (dsa != null && !dsa.haveLogined)
                {
                    dsa.LoginExtDataServer();
                }
            }

			StartCoroutine(RefreshUpdateLayout());
		}

        /// <summary>
        /// The icon is set only when CourseSrcUtility.instance exists. A click runs _action if it
        /// is not null.
        /// </summary>
        private void CreateExtMediaButton(RectTransform _parentRT,SrcType _srcType, string _extMediaName, System.Action _action)
        {
            RectTransform _rt = Instantiate(srcBtnPrefab, _parentRT);
            if(CourseSrcUtility.instance!=null)
            {
                _rt.Find("Image").GetComponent<Image>().sprite = CourseSrcUtility.instance.GetIcon(_srcType);
            }
            _rt.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (_action != null)
                    _action();
            });
        }
        /// <summary>
        /// An empty string returns early. Otherwise the string splits on '|' into fields and each
        /// field splits on ':'. Fields of one or two parts are logged and longer ones are passed
        /// over.
        /// </summary>
        private void ParseParameter(string _para)
        {
            if (_para == "")
            {
                Debug.Log("无参数启动交互动画！");
                return;
            }

            string[] _strFields = _para.Split('|');
            if (_strFields != null)
            {
                for (int i = 0; i < _strFields.Length; i++)
                {
                    string[] _strValues = _strFields[i].Split(':');
                    if (_strValues == null)
                    {
                        Debug.Log(interAniSrc.name + "交互动画的第" + i.ToString() + "个参数用：拆分后为空");
                        continue;
                    }
                    if (_strValues.Length == 1)
                    {
                        string _name = _strValues[0];

                        Debug.Log(_strValues[0] + "参数没有被定义！");
                    }
                    else if (_strValues.Length == 2)
                    {
                        string _name = _strValues[0];

                        Debug.Log(_strValues[0] + "参数没有被定义！");
                    }
                }
            }
        }

		/// <summary>
		/// Derives the config path. For example, "a/demo.iani" becomes "a/demo.xml" before the
		/// platform conversion. If the converted path ends in "[iani]", such as "x/demo[iani]", the
		/// file inside it is used: "x/demo[iani]/demo.xml".
		/// </summary>
		private void OverrideInfoOrder(string _infoUrl = "" )
        {
            Debug.Log("外部加载配置文件复写交互动画步骤信息");

            if (_infoUrl == "" && myInterAni != null)
            {
                _infoUrl = myInterAni.Url.Replace(".iani", ".xml");
            }
            _infoUrl = GeneralUtility.GetBundleSrcConfigUrlFromTagPlatformUrl(_infoUrl);
            if (_infoUrl.EndsWith("[iani]"))
            {
                _infoUrl = Path.Combine(_infoUrl, Path.GetFileNameWithoutExtension(_infoUrl).Replace("[iani]", ".xml"));
            }
            _infoUrl = _infoUrl.Trim();

            Debug.Log("_infoUrl : " + _infoUrl);
            // Only .xml paths are loaded. A missing file or any other extension falls back to
            // InitializeUI with the bundle's values.
            if (_infoUrl.EndsWith(".xml"))
            {
                StartCoroutine(ResManager.Instance.LoadOnceTxtFromStreamingAssetsPath(_infoUrl, OverrideInterAniInfo, (string msg) =>
                {
                    Debug.Log(myInterAni.Name + "的复写配置文件不存在！" + msg);
                    // 复写的xml文档没有找到时，只能给UI赋值了
                    InitializeUI();

                }));
            }
            else
            {
                Debug.Log("配置文件扩展名不是xml");

                // 复写的xml文档没有找到时，只能给UI赋值了
                InitializeUI();
            }
        }

        private void OverrideInterAniInfo(string xmlContent)
        {
            myXDoc = new XmlDocument();
            // With the resolver null, external entities and DTDs referenced by the config are not
            // fetched.
            myXDoc.XmlResolver = null;
            myXDoc.LoadXml(xmlContent);

            InterAniPartGroupBody[] iagbs = interAniSrc.interAniGroups;

            XmlNode rootNode = myXDoc.SelectSingleNode("interAniSrc");

            if(rootNode != null)
            {
                // A newer editorVersion only shows a warning, and loading continues.
                if((rootNode as XmlElement).HasAttribute("editorVersion") && !GeneralUtility.PlatformVersionIsHigherThanVersion(rootNode.Attributes["editorVersion"].Value))
                {
                    TipsWinManager.Instance.ShowTips("本资源用较高版本编辑器制作，若运行有误或兼容性存在问题，请升级ISVR客户端（本程序）");
                }
            }
            // 根元素不对的配置文件不复写，同配置文件不存在时一样直接初始化界面
            if (null == rootNode)
            {
                InitializeUI();
                return;
            }

            for (int i = 0, count = iagbs.Length; i < count; i++)
            {
                InterAniPartGroupBody iagb = iagbs[i];

                // Groups are matched by a tranPath of "InterAniGroups/" plus the group object's
                // name. Steps inside are matched by their own object name.
                XmlElement eleIAG = myXDoc.SelectSingleNode("interAniSrc/interAniPartGroup[@tranPath='" + "InterAniGroups/" + iagb.transform.name + "']") as XmlElement;

                if (eleIAG != null)
                {
                    if (eleIAG.HasAttribute("grpName"))
                        iagb.grpName = eleIAG.GetAttribute("grpName");
                    
                    for (int j = 0, jcount = iagb.interAnis.Length; j < jcount; j++)
                    {
                        InterAniPartBody iapb = iagb.interAnis[j];

                        XmlElement eleIAP = eleIAG.SelectSingleNode("interAniPart[@tranPath='" + iapb.transform.name + "']") as XmlElement;
                        if (eleIAP != null)
                        {
                            // Reads the attribute spelled "ainName" into aniName. An absent
                            // attribute keeps the bundle's name.
                            if (eleIAP.HasAttribute("ainName"))
                                iapb.aniName = eleIAP.GetAttribute("ainName");

                            // 修改额外媒体信息
                            ExtVideoContainer[] containers = iapb.GetComponents<ExtVideoContainer>();

                            // Video URLs are replaced by position only when the counts agree. Two
                            // containers and two extVideo nodes pair up one to one, while two
                            // containers and three nodes change nothing.
                            if(containers!=null)
                            {
                                XmlNodeList nodeList = eleIAP.SelectNodes("extVideo");
                                if(nodeList != null && containers.Length == nodeList.Count)
                                {
                                    for (int k = 0; k < containers.Length; k++)
                                    {
                                        containers[k].absoluteUrl = (nodeList[k] as XmlElement).GetAttribute("url");
                                    }
                                }
                            }

                        }
                    }
                }
            }
            //通用源复写
            ICommonMissionSrc cms = interAniSrc.GetComponent<ICommonMissionSrc>();
            // The source interfaces receive their own sub-nodes of the root when present.
            if (cms != null)
            {
                XmlNode commonMissionNode = rootNode.SelectSingleNode("commonMissionSrc");
                //复写数据值
                if (commonMissionNode != null)
                {
                    cms.OverrideSrcInfo(commonMissionNode);
                }
            }
            IGeneralSrcInfo gsi = interAniSrc.GetComponent<IGeneralSrcInfo>();
            if (gsi != null)
            {
                XmlNode generalSrcNode = rootNode.SelectSingleNode("generalSrcInfo");
                //复写数据值
                if (generalSrcNode != null)
                {
                    gsi.OverrideSrcInfo(generalSrcNode);
                }
            }
            // Passes the config to the data-server adapters before the UI is built. InitializeUI
            // then performs the login.
            GetSrcInfoForExtDataServerFromConfigXML();
            InitializeUI();


        }
        /// <summary>
        /// Returns true if any srcInfoForExtDataServer child of the root has an id equal to
        /// serverID, and false when there are none.
        /// </summary>
        public bool HaveExtDataServerInfo(string serverID)
        {
            XmlNodeList srcInfoForExtDataServerNodes = myXDoc.DocumentElement.SelectNodes("srcInfoForExtDataServer");
            if (srcInfoForExtDataServerNodes != null && srcInfoForExtDataServerNodes.Count > 0)
            {
                for (int i = 0, count = srcInfoForExtDataServerNodes.Count; i < count; i++)
                {
                    XmlElement srcInfoEle = srcInfoForExtDataServerNodes[i] as XmlElement;
                    if (srcInfoEle.HasAttribute("id") && srcInfoEle.GetAttribute("id") == serverID)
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
        /// Each DataServerAdapterBase on SystemSetting receives the loaded object and the full node
        /// list.
        /// </summary>
        public void GetSrcInfoForExtDataServerFromConfigXML()
        {
            //获取外部服务器指定的属性值
            XmlNodeList srcInfoForExtDataServerNodes = myXDoc.DocumentElement.SelectNodes("srcInfoForExtDataServer");
            if (srcInfoForExtDataServerNodes != null && srcInfoForExtDataServerNodes.Count > 0 && SystemSetting.Instance != null)
            {
                DataServerAdapterBase[] dsabs = SystemSetting.Instance.gameObject.GetComponents<DataServerAdapterBase>();
                if (dsabs != null && dsabs.Length > 0)
                {
                    for (int j = 0, countj = dsabs.Length; j < countj; j++)
                    {
                        dsabs[j].GetSrcInfoForExtDataServer(myGO, srcInfoForExtDataServerNodes);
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

        /// <summary>
        /// Does nothing when no source was built. The list rows themselves are cleared by the next
        /// InitializeUI.
        /// </summary>
        void DestroyCurInterAni()
        {
            if (interAniSrc == null)
                return;
            Destroy(myGO);
            myGO = null;
            interAniSrc = null;
            // 新的资源包从"未选步骤"开始，旧的步骤序号在新包中可能越界
            curNum = -1;

            curPara = "";
		}

		private Button preBtn;

        /// <summary>
        /// The previous button is enabled only past the first step, that is when curNum &gt; 0. The
        /// keys act on release.
        /// </summary>
        void Update()
        {
            // ***讲解V1.0
            // id:26 name:交互动画步骤浏览器按键 & InterAni & KeyDown
            // ***讲解
			if (curNum > 0)
			{
				preBtn.interactable = true;
			}
			else
			{
				preBtn.interactable = false;
			}
			if (Input.GetKeyUp(KeyCode.PageUp))
            {
                PreAni();
            }
            else if (Input.GetKeyUp(KeyCode.PageDown))
            {
                NextAni();
            }
        }

        /// <summary>
        /// Flips the group's fold state, then starts a layout refresh so the list resizes.
        /// </summary>
        private void FoldOrUnfoldInterAniGroup(InterAniPartGroupBody _aniGrp)
        {
            if (_aniGrp.isFolding)
            {
                UnfoldInterAniGroup(_aniGrp);
            }
            else
            {
                FoldInterAniGroup(_aniGrp);
            }

			StartCoroutine(RefreshUpdateLayout());
		}

		/// <summary>
		/// Hides every step row of the group. The header remains, so the group can be reopened.
		/// </summary>
		private void FoldInterAniGroup(InterAniPartGroupBody _aniGrp)
		{
			_aniGrp.isFolding = true;
			for (int j = 0, countj = _aniGrp.interAnis.Length; j < countj; j++)
			{
				_aniGrp.interAnis[j].myRectTran.gameObject.SetActive(false);
			}
		}

		private void UnfoldInterAniGroup(InterAniPartGroupBody _aniGrp)
		{
			_aniGrp.isFolding = false;
			for (int j = 0, countj = _aniGrp.interAnis.Length; j < countj; j++)
			{
				_aniGrp.interAnis[j].myRectTran.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// If the previous step is in another group, the current group is folded. The current
		/// step's buttons are hidden and Resume is called on it before moving back.
		/// </summary>
		public void PreAni()
        {
            Debug.Log("Pre Animation");
			if (curNum - 1 >= 0 && interAniSrc.interAniList[curNum].myGroup != interAniSrc.interAniList[curNum - 1].myGroup)
			{
				FoldInterAniGroup(interAniSrc.interAniList[curNum].myGroup);
			}
			if (curNum >= 0)
            {
				interAniSrc.interAniList[curNum].myMediaBtnTran?.gameObject.SetActive(false);
				interAniSrc.interAniList[curNum].myMediaBtnGroupTran?.gameObject.SetActive(false);
				interAniSrc.interAniList[curNum].Resume();
            }

			// Moving back from step 0 gives -1, so no step plays, though the slider is still
			// shown. From -1 the value stays at -1.
			curNum = Mathf.Clamp(--curNum, -1, interAniSrc.interAniList.Count - 1);

            if (myInterAni != null)
            {
                myInterAni.StepNum = curNum;
            }

			if (curNum >= 0)
			{
				InterAniPartBody iap = interAniSrc.interAniList[curNum];
				iap.Play();
				if(iap.enterEvent!=null)
				{
					iap.enterEvent.Invoke();
				}

				iap.myMediaBtnTran?.gameObject.SetActive(true);
				iap.myMediaBtnGroupTran?.gameObject.SetActive(true);
				
				if (iap.myGroup.isFolding)
				{
					UnfoldInterAniGroup(iap.myGroup);
				}
				// Unlike NextAni, this reparents the slider on every call and places it at
				// NumInGroup + 2.
				timeSliderRectTran.transform.SetParent(iap.myGroup.myRectTran);
				timeSliderRectTran.SetSiblingIndex(iap.NumInGroup + 2);
				timeSlider.value = 0f;
				//如果有预设摄像机，一定要对齐。
				if(iap.preCamera!=null)
				{
					if (iap.preCamera.transform.childCount > 0)
					{
						CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(iap.preCamera, iap.preCamera.transform.GetChild(0));
					}
					else
					{
						CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(iap.preCamera);
					}
				}
				
			}

			// When curNum is -1, SetTimeSlider exits after one frame and RefreshUpdateLayout skips
			// the step layouts.
			timeSliderRectTran.gameObject.SetActive(true);
			StartCoroutine(SetTimeSlider());

			StartCoroutine(RefreshUpdateLayout());

		}

		/// <summary>
		/// From -1 this plays step 0. At the last step the clamp keeps the index, so with 5 steps
		/// and curNum 4, step 4 plays again.
		/// </summary>
		public void NextAni()
        {
			Debug.Log("Next Btn^^^^^^^^^^");
			// Leaving a step into another group folds the old group. The step's media buttons are
			// hidden either way.
			if (curNum >= 0 && curNum + 1 < interAniSrc.interAniList.Count )
			{
				if (interAniSrc.interAniList[curNum].myGroup != interAniSrc.interAniList[curNum + 1].myGroup)
				{
					FoldInterAniGroup(interAniSrc.interAniList[curNum].myGroup);
				}
				interAniSrc.interAniList[curNum].myMediaBtnTran?.gameObject.SetActive(false);
				interAniSrc.interAniList[curNum].myMediaBtnGroupTran?.gameObject.SetActive(false);
			}
			// The prefix ++ changes curNum before Clamp and then the clamped value is stored, so
			// the result is capped at Count - 1.
			curNum = Mathf.Clamp(++curNum, 0, interAniSrc.interAniList.Count - 1);

            if (myInterAni != null)
            {
                myInterAni.StepNum = curNum;
            }
			if (curNum >= 0 && curNum < interAniSrc.interAniList.Count)
			{
				InterAniPartBody iap = interAniSrc.interAniList[curNum];
				iap.Play();
				if (iap.enterEvent != null)
				{
					iap.enterEvent.Invoke();
				}
				//资源按钮
				iap.myMediaBtnTran?.gameObject.SetActive(true);
				iap.myMediaBtnGroupTran?.gameObject.SetActive(true);
				//修改slider的父对象
				if (iap.myGroup.isFolding)
				{
					UnfoldInterAniGroup(iap.myGroup);
				}
				// The slider moves only when the group changes, and it then goes to sibling index
				// 2 with its value reset.
				if (timeSliderRectTran.transform.parent != iap.myGroup.myRectTran.transform)
				{
					timeSliderRectTran.transform.SetParent(iap.myGroup.myRectTran);
					timeSliderRectTran.SetSiblingIndex(2);
					timeSlider.value = 0f;
				}
				Debug.Log("iap.NumInGroup + 1  " + (iap.NumInGroup + 1).ToString());
				// Re-seats the current row at NumInGroup + 1 among its group's children after the
				// slider has been placed.
				iap.myRectTran.SetSiblingIndex(iap.NumInGroup + 1);

				timeSliderRectTran.gameObject.SetActive(true);

				StartCoroutine(SetTimeSlider());

				//如果有预设摄像机，一定要对齐。
				if (iap.preCamera != null)
				{
					if(iap.preCamera.transform.childCount>0)
					{
						CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(iap.preCamera, iap.preCamera.transform.GetChild(0));
					}
                    else
                    {
						CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(iap.preCamera);
					}
				}

				StartCoroutine(RefreshUpdateLayout());

			}
		}

        /// <summary>
        /// Copies the current step's progress into the slider every frame until that step reaches 1
        /// or curNum drops below 0. Coroutines started by earlier calls read the same curNum, so
        /// they write the same value.
        /// </summary>
        private IEnumerator SetTimeSlider()
		{
            do
            {
				if(curNum>=0)
				{
					timeSlider.value = interAniSrc.interAniList[curNum].progress;
				}

				yield return null;
            } while (curNum >= 0 && interAniSrc.interAniList[curNum].progress < 1f);
        }

		/// <summary>
		/// Each frame yield lets a layout settle before its parent refreshes: the step buttons
		/// first, then the group, then the whole list.
		/// </summary>
		private IEnumerator RefreshUpdateLayout()
        {
			yield return null;
			if (interAniSrc != null && curNum < interAniSrc.interAniList.Count && curNum >= 0)
            {
				if (interAniSrc.interAniList[curNum].myMediaBtnGroupTran != null)
				{
					yield return null;
					curStepUpdateLayout = interAniSrc.interAniList[curNum].myMediaBtnGroupTran.GetComponent<UpdateLayout>();
					curStepUpdateLayout?.Refresh(true);
				}
				yield return null;
				curGrpUpdateLayout = interAniSrc.interAniList[curNum].myGroup.myRectTran.GetComponent<UpdateLayout>();
				if (curGrpUpdateLayout != null)
				{
					curGrpUpdateLayout.Refresh(true);
				}
				yield return null;
			}

			allGrpUpdateLayout?.Refresh(true);
			if(!isOldVersion)
            {
				//设置滚动窗口的大小
				yield return null;
				yield return null;
				yield return null;
				// The window height is 680 by default. On screens under 1080 pixels it becomes the
				// scaler's reference height minus 400, so 900 gives 500. It is then capped by the
				// content height, so 450 of content gives a 450 window.
				int windowHeight = 680;
				if(Screen.height< 1080)
                {
					CanvasScaler cs = GetComponentInParent<CanvasScaler>();
					if(cs!=null)
                    {
						windowHeight = (int)cs.referenceResolution.y - 400;
					}
				}
				windowHeight = Mathf.Min((int)ctrllineRT.rect.height, windowHeight);
				contentRectTran.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ctrllineRT.rect.height);
				scrollviewWinRectTran.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (float)windowHeight);
			}
		}

		/// <summary>
		/// Stops and folds the current step, hides its buttons and parks the hidden slider at index
		/// 2 of the first group. curNum keeps its old value for three more frames.
		/// </summary>
		public void ResetAni()
        {
			if (curNum >= 0 && curNum < interAniSrc.interAniList.Count)
			{
				interAniSrc.interAniList[curNum].Stop();
				FoldInterAniGroup(interAniSrc.interAniList[curNum].myGroup);
				interAniSrc.interAniList[curNum].myMediaBtnTran?.gameObject.SetActive(false);
				interAniSrc.interAniList[curNum].myMediaBtnGroupTran?.gameObject.SetActive(false);

				if(interAniSrc.interAniList.Count>0)

	            {
					timeSliderRectTran.transform.SetParent(interAniSrc.interAniList[0].myGroup.myRectTran);
					timeSliderRectTran.SetSiblingIndex(2);
					timeSlider.value = 0f;
				}

				timeSliderRectTran.gameObject.SetActive(false);

				StartCoroutine(RefreshUpdateLayout());
			}

			// This reset to -1 is scheduled even when no step was selected.
			StartCoroutine(DelayResetCurNum());

		}

		private IEnumerator DelayResetCurNum()
		{
			//这三帧是为了等待Slider的值归0之后，再设置该值为-1
			yield return null;
			yield return null;
			yield return null;

			curNum = -1;
			if (myInterAni != null)
			{
				myInterAni.StepNum = curNum;
			}

		}

		/// <summary>
		/// Activates the window, then fades it to full opacity and scales it to 1 over 0.3 seconds
		/// using DOTween.
		/// </summary>
		public void OpenWindow()
        {
            gameObject.SetActive(true);
            // OpenWindow relies on myCanvasGroup, which Awake (and again InitializeUI) assigns.
            myCanvasGroup.DOFade(1, 0.3f);
            myRectTran.DOScale(new Vector3(1, 1, 1), 0.3f);
        }

        /// <summary>
        /// Fades out and shrinks to 0.1 over 0.3 seconds, and the object is deactivated only after
        /// the same delay.
        /// </summary>
        public void CloseWindow()
        {
            myCanvasGroup.DOFade(0, 0.3f);
            myRectTran.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.3f);
            StartCoroutine(DelaySetActiveBeFalse(0.3f));
        }

        /// <summary>
        /// Deactivating the object here also ends any coroutines still running on it.
        /// </summary>
        private IEnumerator DelaySetActiveBeFalse(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            gameObject.SetActive(false);
        }
    }
}
