/*
 * Loads a custom object's bundle, copies overrides from a companion XML config onto its actors,
 * and lists those actors as buttons in a window that fades and scales in and out. On a normal
 * load, control runs from LoadCustomObjSrc through the bundle loader's callback into
 * LoadUIOfCurCustomObjSrc, then OverrideInfoOrder, then OverridePartInfo or a fallback, and ends
 * in InitializeUI. The buttons are built only after the XML override step has finished or failed.
 * myXDoc is filled by that step or by LoadCustomSceneXML, and the external data server lookups
 * read it, so it must be loaded before they run.
 */
using DG.Tweening;
using GeneralCtrller;
using System;
using System.Collections;
using System.IO;
using System.Xml;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.CustomObj
{
	public class CustomObjViewer : MonoBehaviour, IGetSrcInfoForExtDataServerFromConfigXML
	{
		#region 公开属性
		/// <summary>
		/// Holds the actor buttons. InitializeUI destroys all of its children before building new
		/// ones.
		/// </summary>
		public RectTransform uiContentParent;
		/// <summary>
		/// The height of this prefab is used as the row height for every button when
		/// DelayToUpdateLayout sizes the window.
		/// </summary>
		public RectTransform eventActorRTPrefab;
		public RectTransform srcActorRTPrefab;
		public RectTransform extMediaActorRTPrefab;
		#endregion
		#region 私有属性
		/// <summary>
		/// Compared by reference in LoadCustomObjSrc, so that reopening the same resource skips the
		/// reload.
		/// </summary>
		private TFCustomObj myCustomObj;
		private XmlDocument myXDoc;
		private GameObject myGO;
		private CustomObjSrc myCustomObjSrc;
		private RectTransform myRectTran;
		private CanvasGroup myCanvasGroup;
		/// <summary>
		/// The number of buttons built by the last InitializeUI. It sets the window height.
		/// </summary>
		private int uiActorsCount;
		#endregion
		// 在 Awake 中取得：资源包可能在 Start 之前就已载入并打开窗口（OpenWindow 要用 CanvasGroup）
		void Awake()
		{
			myRectTran = GetComponent<RectTransform>();
			myCanvasGroup = transform.GetComponent<CanvasGroup>();
		}

		/// <summary>
		/// If the same TFCustomObj is asked for again, the window reopens and the existing object
		/// is shown without reloading. Otherwise the previous object is torn down, the new one is
		/// marked Loading, and the bundle is requested. The success path ends in InitializeUI,
		/// which clears Loading. The failure callback sets LoadedFail and Loaded with Loading
		/// false, so the resource is not left in the loading state.
		/// </summary>
		internal void LoadCustomObjSrc(TFCustomObj _customObj)
		{
			if (myCustomObj!=null && myCustomObj == _customObj)
			{
				OpenWindow();
				ShowCustomObjSrc();
				return;
			}
			// Runs before myCustomObj is reassigned, because it destroys the old object and its
			// mission source through fields that still point at them.
			DestroyCurCustomObj();
			myCustomObj = _customObj;
			myCustomObj.Loading = true;
			Debug.Log("Start Loading："+myCustomObj.Url);
			ResManager.Instance.LoadBundleObjFromStreamingAssetsPath(_customObj.Url, LoadUIOfCurCustomObjSrc, ProgressWin.Instance.ShowProgress, (str) => {
				myCustomObj.LoadedFail = true;
				myCustomObj.Loading = false;
				myCustomObj.Loaded = true;
				TipsWinManager.Instance.ShowTips("加载失败。" + str, 0);
			});
		}

		/// <summary>
		/// Replaces myXDoc. LoadXml throws XmlException on malformed text.
		/// </summary>
		internal void LoadCustomSceneXML(string xmlContent)
		{
			myXDoc = new XmlDocument();
			myXDoc.LoadXml(xmlContent);
		}

		/// <summary>
		/// _srcObj must be a GameObject that carries CustomObjSrc, since both fields are read from
		/// it.
		/// </summary>
		internal void LoadUIOfCurCustomObjSrc(UnityEngine.Object _srcObj)
		{
			myGO = _srcObj as GameObject;
			myCustomObjSrc = myGO.GetComponent<CustomObjSrc>();
			if (myCustomObj != null ) {
				//记录CustomObj的根节点物体，以便启动编辑UI时设置UI的拖拽范围
				myCustomObj.MyMainBody = myGO;
				//读取传入的参数
				curPara = myCustomObj.Para;
				myCustomObjSrc.SetSrcUrl(myCustomObj.Url);
				// With an empty argument, the config path comes from the Url. This may start a
				// coroutine, so InitializeUI can run later than ParseParameter below.
				OverrideInfoOrder("");
				ParseParameter(curPara);
			}else{
				// Without a TFCustomObj, as in the editor preview, no override XML is read and the
				// buttons are built at once.
				InitializeUI();
			}
		}

		/// <summary>
		/// Reset to "" by DestroyCurCustomObj.
		/// </summary>
		private string curPara = "";
		/// <summary>
		/// Builds one button per visible actor, then sets up tasks and sign-in. The buttons of a
		/// previous load are removed and uiActorsCount starts again from 0.
		/// </summary>
		void InitializeUI()
		{
			if (myGO != null)
			{
				myGO.SetActive(true);
			}
			OpenWindow();
			//删除上一个物体的按钮（Destroy 在帧末生效，childCount 不变）
			for (int i = 0, icount = uiContentParent.childCount; i < icount; i++)
			{
				Destroy(uiContentParent.GetChild(i).gameObject);
			}
			uiActorsCount = 0;
			//初始化操作界面
			if (null != myCustomObjSrc)
			{
				for (int i = 0; i < myCustomObjSrc.cusoActors.Length; i++)
				{
					// GetType().ToString() returns the namespace-qualified name, such as
					// "GeneralCtrller.GeneralEventActor". Event and source actors also match their
					// bare names; external media actors match only the qualified names.
					switch(myCustomObjSrc.cusoActors[i].GetType().ToString())
					{
						case "GeneralEventActor":
						case "GeneralCtrller.GeneralEventActor":
							if (!(myCustomObjSrc.cusoActors[i] as GeneralEventActor).showUIInViewList)
							{
								break;
							}
							// The index is copied into a local so that each button's closure keeps
							// its own index. The loop variable is a single shared variable, so a
							// closure over i would see its final value, cusoActors.Length, which
							// is out of range.
							int GEAi = i;
							RectTransform gaUIRT = Instantiate(eventActorRTPrefab, uiContentParent);
							gaUIRT.GetComponent<Button>().onClick.AddListener(delegate {
								(myCustomObjSrc.cusoActors[GEAi] as GeneralEventActor).ExecuteClickEvent();
							});
							if (string.IsNullOrEmpty(myCustomObjSrc.cusoActors[i].actorName))
							{
								gaUIRT.GetComponentInChildren<Text>().text = "交互事件";
							}
							else
							{
								gaUIRT.GetComponentInChildren<Text>().text = myCustomObjSrc.cusoActors[i].actorName;
							}
							uiActorsCount++;
							break;
						case "GeneralSourceActor":
						case "GeneralCtrller.GeneralSourceActor":
							if (!(myCustomObjSrc.cusoActors[i] as GeneralSourceActor).showUIInViewList)
							{
								break;
							}
							int GMAi = i;
							RectTransform msUIRT = Instantiate(srcActorRTPrefab, uiContentParent);
							msUIRT.GetComponent<Button>().onClick.AddListener(delegate {
								(myCustomObjSrc.cusoActors[GMAi] as GeneralSourceActor).Load();
							});
							if (string.IsNullOrEmpty(myCustomObjSrc.cusoActors[i].actorName))
							{
								msUIRT.GetComponentInChildren<Text>().text = "点击打开资源";
							}
							else
							{
								msUIRT.GetComponentInChildren<Text>().text = myCustomObjSrc.cusoActors[i].actorName;
							}
							uiActorsCount++;
							break;
						case "GeneralCtrller.GeneralExtAudioActor":
						case "GeneralCtrller.GeneralExtPictureActor":
						case "GeneralCtrller.GeneralExtPicturesActor":
						case "GeneralCtrller.GeneralExtTextActor":
						case "GeneralCtrller.GeneralExtUrlMediaActor":
						case "GeneralCtrller.GeneralExtVideoActor":
							// All six external media types share this base-class cast, one prefab
							// and one default label.
							if (!(myCustomObjSrc.cusoActors[i] as GeneralExtMediaActor).showUIInViewList)
							{
								break;
							}
							int GemeaAi = i;
							RectTransform emaUIRT = Instantiate(extMediaActorRTPrefab, uiContentParent);
							emaUIRT.GetComponent<Button>().onClick.AddListener(delegate {
								(myCustomObjSrc.cusoActors[GemeaAi] as GeneralExtMediaActor).Load();
							});
							if (string.IsNullOrEmpty(myCustomObjSrc.cusoActors[i].actorName))
							{
								emaUIRT.GetComponentInChildren<Text>().text = "拓展媒体";
							}
							else
							{
								emaUIRT.GetComponentInChildren<Text>().text = myCustomObjSrc.cusoActors[i].actorName;
							}
							uiActorsCount++;
							break;
						default:
							Debug.Log(myCustomObjSrc.cusoActors[i].GetType().ToString() + "类型不在UI显示");
							break;
					}
				}
			}
			// Sizes the window one frame later from uiActorsCount.
			StartCoroutine(DelayToUpdateLayout());
			ICommonMissionSrc cms = myCustomObjSrc.GetComponent<ICommonMissionSrc>();
			if (cms != null)
			{
				cms.AddSrcOpDataContainer();
				if (myCustomObj != null)
				{
					// A resource counts as scored only if OriUrl starts with "[ISVR]", its ID is
					// non-empty and the mission source reports steps. The result is also stored on
					// the TFCustomObj.
					bool isScoreSource = myCustomObj.OriUrl.StartsWith("[ISVR]") && !string.IsNullOrEmpty(myCustomObj.ID) && cms.HaveSteps();
					cms.InitializeUI(transform.parent.GetComponent<RectTransform>(), isScoreSource);
					myCustomObj.IsScoreSource = isScoreSource;
				}
				else
				{
					cms.InitializeUI(transform.parent.GetComponent<RectTransform>(), false);
				}
			}
			else
			{
				// Used only when there is no ICommonMissionSrc, and it is always set up as not
				// scored.
				IGeneralSrcInfo igs = myCustomObjSrc.GetComponent<IGeneralSrcInfo>();
				if (igs != null)
				{
					igs.AddSrcOpDataContainer();
					igs.InitializeUI(transform.parent.GetComponent<RectTransform>(), false);
				}
			}
			if (SystemSetting.Instance!=null)
			{
				DataServerAdapterBase dsa = SystemSetting.Instance.gameObject.GetComponent<DataServerAdapterBase>();
				// Logs in to the external data server only if an adapter exists and has not logged
				// in yet.
				if (dsa != null && !dsa.haveLogined)
				{
					dsa.LoginExtDataServer();
				}
			}
			// This is the success end of LoadCustomObjSrc: the resource is marked as loaded.
			if (myCustomObj != null)
			{
				myCustomObj.Loading = false;
				myCustomObj.Loaded = true;
			}
		}
		/// <summary>
		/// Splits the parameters on '|' and each one on ':', then only logs them. For example,
		/// "a:1|b" logs that "a" and "b" are not defined. An empty string returns early.
		/// </summary>
		void ParseParameter(string _para)
		{
			//1.拆分字符串
			//参数之间"|"为分割符
			//参数信息中":"为参数类型和参数具体信息的分隔符

			if (_para == "")
			{
				Debug.Log("无参数启动交互动画！");
				return;
			}

			Debug.Log(_para);

			string[] paraS = _para.Split('|');
			if (paraS != null)
			{
				for (int i = 0, len = paraS.Length; i < len; i++)
				{
					string[] paraInfoS = paraS[i].Split(':');
					if (paraInfoS == null)
					{
						Debug.Log(myCustomObjSrc.name + "结构参数的第" + i + "个参数用：拆分后为空");
					}
					else if (paraInfoS.Length == 1)
					{
						Debug.Log(paraInfoS[0] + "参数没有被定义！");
					}
					else if (paraInfoS.Length == 2)
					{
						Debug.Log(paraInfoS[0] + "参数没有被定义！");
					}
				}
			}
		}

		/// <summary>
		/// With the default argument, ".cuso" in the Url becomes ".xml", so "Dir/Name.cuso" becomes
		/// "Dir/Name.xml", before GeneralUtility maps the path.
		/// </summary>
		private void OverrideInfoOrder(string _infoUrl = "")
		{
			if (_infoUrl == "")
			{
				_infoUrl = myCustomObj.Url.Replace(".cuso", ".xml");
			}
			_infoUrl = GeneralUtility.GetBundleSrcConfigUrlFromTagPlatformUrl(_infoUrl);
			// A path ending in "[cuso]" is treated as a folder that holds its own config. For
			// example, "Dir/Pack[cuso]" gives "Pack[cuso]", then "Pack.xml", and finally
			// "Dir/Pack[cuso]/Pack.xml".
			if (_infoUrl.EndsWith("[cuso]"))
			{
				_infoUrl = Path.Combine(_infoUrl,Path.GetFileNameWithoutExtension(_infoUrl).Replace("[cuso]",".xml"));
			}
			_infoUrl = _infoUrl.Trim();
			// On a load failure and on a wrong extension, InitializeUI still runs, so the buttons
			// are built without overrides.
			if(_infoUrl.EndsWith(".xml"))
			{
				StartCoroutine(ResManager.Instance.LoadOnceTxtFromStreamingAssetsPath(_infoUrl, OverridePartInfo, (string msg) => {
					Debug.Log(myCustomObj.Name + "的复写配置文件不存在！"+ msg);
					//也要开始初始化界面例举所有操作
					InitializeUI();
				}));
			}
			else{
				Debug.Log("配置文件扩展名不是xml");
				//也要开始初始化界面例举所有操作
				InitializeUI();
			}
		}

		private void OverridePartInfo(string xmlContent)
		{
			myXDoc = new XmlDocument();
			myXDoc.LoadXml(xmlContent);
			XmlNode customObjSrcConfigData = myXDoc.SelectSingleNode("customObjSrc");
			// Shows the warning only when editorVersion is present and
			// PlatformVersionIsHigherThanVersion returns false. Loading continues either way.
			if (customObjSrcConfigData != null && (customObjSrcConfigData as XmlElement).HasAttribute("editorVersion") && !GeneralUtility.PlatformVersionIsHigherThanVersion(customObjSrcConfigData.Attributes["editorVersion"].Value))
			{
				TipsWinManager.Instance.ShowTips("本资源用较高版本编辑器制作，若运行有误或兼容性存在问题，请前往官方下载地址下载并升级ImageSpace客户端（就是本程序的更高版本）");
			}
			// 根元素不对的配置文件不复写，同配置文件不存在时一样直接初始化界面
			if (null == customObjSrcConfigData)
			{
				InitializeUI();
				return;
			}
			//复写信息
			XmlNodeList nodeList = customObjSrcConfigData.SelectNodes("sourceActor");
			// Each element finds its actor through tranPath, relative to the CustomObjSrc root. An
			// empty or missing path, a transform that is not found or a missing component skips
			// that element without a message. Attributes that are absent leave the actor's current
			// values as they are.
			if (nodeList != null && nodeList.Count > 0)
			{
				for (int i = 0, len = nodeList.Count; i < len; i++)
				{
					XmlElement xeSourceActor = nodeList[i] as XmlElement;
					if (xeSourceActor.HasAttribute("tranPath"))
					{
						string tranPath = nodeList[i].Attributes["tranPath"].Value;
						if (!string.IsNullOrEmpty(tranPath))
						{
							Transform tran = myCustomObjSrc.transform.Find(tranPath);
							if (null != tran)
							{
								GeneralSourceActor gsa = tran.GetComponent<GeneralSourceActor>();
								if (null != gsa)
								{
									if (xeSourceActor.HasAttribute("actorName"))
									{
										gsa.actorName = nodeList[i].Attributes["actorName"].Value;
									}
									if (xeSourceActor.HasAttribute("srcUrl"))
									{
										gsa.srcUrl = nodeList[i].Attributes["srcUrl"].Value;
									}
								}
							}
						}
					}
				}
			}
			// Only actorName can be overridden on event actors.
			nodeList = customObjSrcConfigData.SelectNodes("eventActor");
			if (nodeList != null && nodeList.Count > 0)
			{
				for (int i = 0, len = nodeList.Count; i < len; i++)
				{
					XmlElement xeSourceActor = nodeList[i] as XmlElement;
					if (xeSourceActor.HasAttribute("tranPath"))
					{
						string tranPath = nodeList[i].Attributes["tranPath"].Value;
						if (!string.IsNullOrEmpty(tranPath))
						{
							Transform tran = myCustomObjSrc.transform.Find(tranPath);
							if (null != tran)
							{
								GeneralEventActor gea = tran.GetComponent<GeneralEventActor>();
								if (null != gea)
								{
									if (xeSourceActor.HasAttribute("actorName"))
									{
										gea.actorName = nodeList[i].Attributes["actorName"].Value;
									}
								}
							}
						}
					}
				}
			}
			// External media elements set actorName, plus mediaName on the media field of that
			// actor type.
			nodeList = customObjSrcConfigData.SelectNodes("extAudioActor");
			if (nodeList != null && nodeList.Count > 0)
			{
				for (int i = 0, len = nodeList.Count; i < len; i++)
				{
					XmlElement xeExtMediaActor = nodeList[i] as XmlElement;
					if (xeExtMediaActor.HasAttribute("tranPath"))
					{
						string tranPath = nodeList[i].Attributes["tranPath"].Value;
						if (!string.IsNullOrEmpty(tranPath))
						{
							Transform tran = myCustomObjSrc.transform.Find(tranPath);
							if (null != tran)
							{
								GeneralExtAudioActor geem = tran.GetComponent<GeneralExtAudioActor>();
								if (null != geem)
								{
									if (xeExtMediaActor.HasAttribute("actorName"))
									{
										geem.actorName = nodeList[i].Attributes["actorName"].Value;
									}
									if (xeExtMediaActor.HasAttribute("mediaName"))
									{
										geem.extAudio.mediaName = nodeList[i].Attributes["mediaName"].Value;
									}
								}
							}
						}
					}
				}
			}
			nodeList = customObjSrcConfigData.SelectNodes("extPictureActor");
			if (nodeList != null && nodeList.Count > 0)
			{
				for (int i = 0, len = nodeList.Count; i < len; i++)
				{
					XmlElement xeExtMediaActor = nodeList[i] as XmlElement;
					if (xeExtMediaActor.HasAttribute("tranPath"))
					{
						string tranPath = nodeList[i].Attributes["tranPath"].Value;
						if (!string.IsNullOrEmpty(tranPath))
						{
							Transform tran = myCustomObjSrc.transform.Find(tranPath);
							if (null != tran)
							{
								GeneralExtPictureActor emm = tran.GetComponent<GeneralExtPictureActor>();
								if (null != emm)
								{
									if (xeExtMediaActor.HasAttribute("actorName"))
									{
										emm.actorName = nodeList[i].Attributes["actorName"].Value;
									}
									if (xeExtMediaActor.HasAttribute("mediaName"))
									{
										emm.extPicture.mediaName = nodeList[i].Attributes["mediaName"].Value;
									}
								}
							}
						}
					}
				}
			}
			nodeList = customObjSrcConfigData.SelectNodes("extPicturesActor");
			if (nodeList != null && nodeList.Count > 0)
			{
				for (int i = 0, len = nodeList.Count; i < len; i++)
				{
					XmlElement xeExtMediaActor = nodeList[i] as XmlElement;
					if (xeExtMediaActor.HasAttribute("tranPath"))
					{
						string tranPath = nodeList[i].Attributes["tranPath"].Value;
						if (!string.IsNullOrEmpty(tranPath))
						{
							Transform tran = myCustomObjSrc.transform.Find(tranPath);
							if (null != tran)
							{
								GeneralExtPicturesActor emms = tran.GetComponent<GeneralExtPicturesActor>();
								if (null != emms)
								{
									if (xeExtMediaActor.HasAttribute("actorName"))
									{
										emms.actorName = nodeList[i].Attributes["actorName"].Value;
									}
									if (xeExtMediaActor.HasAttribute("mediaName"))
									{
										emms.extPictures.mediaName = nodeList[i].Attributes["mediaName"].Value;
									}
								}
							}
						}
					}
				}
			}
			nodeList = customObjSrcConfigData.SelectNodes("extTextActor");
			if (nodeList != null && nodeList.Count > 0)
			{
				for (int i = 0, len = nodeList.Count; i < len; i++)
				{
					XmlElement xeExtMediaActor = nodeList[i] as XmlElement;
					if (xeExtMediaActor.HasAttribute("tranPath"))
					{
						string tranPath = nodeList[i].Attributes["tranPath"].Value;
						if (!string.IsNullOrEmpty(tranPath))
						{
							Transform tran = myCustomObjSrc.transform.Find(tranPath);
							if (null != tran)
							{
								GeneralExtTextActor emmt = tran.GetComponent<GeneralExtTextActor>();
								if (null != emmt)
								{
									if (xeExtMediaActor.HasAttribute("actorName"))
									{
										emmt.actorName = nodeList[i].Attributes["actorName"].Value;
									}
									if (xeExtMediaActor.HasAttribute("mediaName"))
									{
										emmt.extText.mediaName = nodeList[i].Attributes["mediaName"].Value;
									}
								}
							}
						}
					}
				}
			}
			nodeList = customObjSrcConfigData.SelectNodes("extVideoActor");
			if (nodeList != null && nodeList.Count > 0)
			{
				for (int i = 0, len = nodeList.Count; i < len; i++)
				{
					XmlElement xeExtMediaActor = nodeList[i] as XmlElement;
					if (xeExtMediaActor.HasAttribute("tranPath"))
					{
						string tranPath = nodeList[i].Attributes["tranPath"].Value;
						if (!string.IsNullOrEmpty(tranPath))
						{
							Transform tran = myCustomObjSrc.transform.Find(tranPath);
							if (null != tran)
							{
								GeneralExtVideoActor emv = tran.GetComponent<GeneralExtVideoActor>();
								if (null != emv)
								{
									if (xeExtMediaActor.HasAttribute("actorName"))
									{
										emv.actorName = nodeList[i].Attributes["actorName"].Value;
									}
									if (xeExtMediaActor.HasAttribute("mediaName"))
									{
										emv.extVideo.mediaName = nodeList[i].Attributes["mediaName"].Value;
									}
									// An empty fileName is ignored. Path.GetFileName strips the
									// folders, so "C:/v/clip.mp4" stores "clip.mp4" in
									// absoluteUrl.
									if (xeExtMediaActor.HasAttribute("fileName") && nodeList[i].Attributes["fileName"].Value != "")
									{
										emv.extVideo.absoluteUrl = Path.GetFileName(nodeList[i].Attributes["fileName"].Value);
									}
								}
							}
						}
					}
				}
			}

			//cms
			ICommonMissionSrc cms= myCustomObjSrc.GetComponent<ICommonMissionSrc>();
			// The mission source and the general info receive their whole XML node and read it
			// themselves.
			if (cms != null)
			{
				XmlNode cmsNode = customObjSrcConfigData.SelectSingleNode("commonMissionSrc");
				if (cmsNode != null)
				{
					cms.OverrideSrcInfo(cmsNode);
				}
			}
			//gsi
			IGeneralSrcInfo gsi = myCustomObjSrc.GetComponent<IGeneralSrcInfo>();
			if (gsi != null)
			{
				XmlNode gsiNode = customObjSrcConfigData.SelectSingleNode("generalSrcInfo");
				if (gsiNode != null)
				{
					gsi.OverrideSrcInfo(gsiNode);
				}
			}

			// Runs after myXDoc holds this config. InitializeUI comes last, so the buttons show
			// the overridden names.
			GetSrcInfoForExtDataServerFromConfigXML();
			//开始初始化界面例举所有操作
			InitializeUI();
		}

		/// <summary>
		/// Returns true only if some srcInfoForExtDataServer element under the root has an id
		/// attribute equal to serverID. myXDoc must be loaded first.
		/// </summary>
		public bool HaveExtDataServerInfo(string serverID)
		{
			XmlNodeList nodeList = myXDoc.DocumentElement.SelectNodes("srcInfoForExtDataServer");
			if (nodeList != null && nodeList.Count > 0)
			{
				for (int i = 0, len = nodeList.Count; i < len; i++)
				{
					XmlElement xe = nodeList[i] as XmlElement;
					if (xe.HasAttribute("id") && xe.GetAttribute("id") == serverID)
					{
						return true;
					}
				}
				return false;
			}
			else{
				return false;
			}
		}
		public void GetSrcInfoForExtDataServerFromConfigXML()
		{
			XmlNodeList nodeList = myXDoc.DocumentElement.SelectNodes("srcInfoForExtDataServer");
			if (nodeList != null && nodeList.Count > 0 && SystemSetting.Instance != null)
			{
				// Every DataServerAdapterBase on the SystemSetting object gets the same node list
				// together with the loaded object.
				DataServerAdapterBase[] dsa = SystemSetting.Instance.gameObject.GetComponents<DataServerAdapterBase>();
				if (dsa != null && dsa.Length>0)
				{
					for (int i = 0, len = dsa.Length; i < len; i++)
					{
						dsa[i].GetSrcInfoForExtDataServer(myGO, nodeList);
					}
				}
				else{
					Debug.Log("dsab == null");
				}
			}
			else
			{
				Debug.Log("配置文件中没有找到srcInfoForExtDataServer。");
			}
		}

		/// <summary>
		/// 摧毁当前传递来的CustomObj资源物体
		/// </summary>
		void DestroyCurCustomObj()
		{
			// A resource whose load failed has no CustomObjSrc, so there is nothing to destroy.
			if (myCustomObjSrc == null) {
				return;
			}
			Destroy(myGO);
			// This still works after Destroy(myGO), because Unity destroys objects at the end of
			// the frame.
			var ics = myCustomObjSrc.GetComponent<ICommonMissionSrc>();
			if (ics != null)
			{
				ics.Destroy();
			}
			myCustomObjSrc = null;
			myGO = null;
			curPara = "";
		}

		public void OpenWindow()
		{
			// The object is activated first so the tweens run. They reverse CloseWindow by fading
			// to 1 and scaling to 1 over 0.3 seconds.
			gameObject.SetActive(true);
			DOTweenModuleUI.DOFade(myCanvasGroup, 1f, 0.3f);
			myRectTran.DOScale(new Vector3(1f, 1f, 1f), 0.3f);
		}

		public void CloseWindow()
		{
			DOTweenModuleUI.DOFade(myCanvasGroup, 0, 0.3f);
			myRectTran.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.3f);
			// Deactivation waits the same 0.3 seconds so the closing tweens can finish.
			StartCoroutine(DelaySetActiveBeFalse(0.3f));
		}

		IEnumerator DelaySetActiveBeFalse(float delayTime)
		{
			yield return new WaitForSeconds(delayTime);
			gameObject.SetActive(false);
		}

		/// <summary>
		/// 显示当前的CustomObjSrc
		/// </summary>
		internal void ShowCustomObjSrc()
		{
			// 还在载入或载入失败的资源没有物体：再次打开时只显示卡片
			if (myGO != null) myGO.SetActive(true);
		}
		/// <summary>
		/// 将当前的CustomObjSrc物体隐藏
		/// </summary>
		internal void HideCustomObjSrc()
		{
			// 载入失败的资源没有物体：别的资源获得焦点时也会隐藏它
			if (myGO != null) myGO.SetActive(false);
		}

		private IEnumerator DelayToUpdateLayout()
		{
			yield return 0;
			int availHeight = 720;//按键高度只能在720+高度内
			if (Screen.height<1080)
			{
				CanvasScaler cs = GetComponentInParent<CanvasScaler>();
				if (cs != null)
				{
					availHeight = (int)cs.referenceResolution.y - 360;
				}
			}
			// The height is min(count × row height + 8, availHeight). For example, 5 rows of 60
			// give 308. On a screen shorter than 1080 with a reference height of 900, the cap
			// becomes 540.
			myRectTran.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Min(uiActorsCount * eventActorRTPrefab.rect.height + 8, availHeight));
		}
	}
}
