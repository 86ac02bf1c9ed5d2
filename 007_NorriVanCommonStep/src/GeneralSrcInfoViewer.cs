/*
 * Drives a three-view panel for a step-tracked resource: view 0 shows the mission text, progress
 * and elapsed time, view 1 lists each tracked step, and view 2 builds a report with download and
 * submit buttons. LoadUIOfGeneralSrcInfo must be called first, because it stores the
 * GeneralSrcInfo that every other method reads, fills the views and decides which tabs exist. The
 * mission starts only through StartOrContinueMission, which sets StatTimeTemp. The steps and
 * report views open only once that value is above zero. While the panel's alpha is above zero,
 * Update keeps the panel in place and refreshes the status text each frame.
 */
using System.Collections;
using System.IO;
using DG.Tweening;
using GeneralCtrller;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.CommonStep
{
    public class GeneralSrcInfoViewer : MonoBehaviour, IReportContentScrollViewer
    {
        private GeneralSrcInfo srcInfo;
        /// <summary>
        /// True when the loaded source has at least one core tracked object; it decides whether the
        /// steps and report tabs and the progress bar are shown.
        /// </summary>
        private bool haveTrackedObject;

        /// <summary>
        /// Tab toggles and views share indices: 0 is the mission, 1 the steps and 2 the report, and
        /// ShowViewer treats any index above 1 as the report.
        /// </summary>
        public Toggle[] titleToggles;
        public Transform[] mainViewsTran;
        public Button closeBtn;

        /// <summary>
        /// Filled in Start and read by Update; myCanvasGroup also drives the fades in OpenWindow
        /// and CloseWindow.
        /// </summary>
        private Canvas myCanvas;
        private RectTransform myRectTran;
        private CanvasGroup myCanvasGroup;

        [Header("Mission页面相关内容")] public Text missionNameTitleText;
        public Button startBtn;
        public Button exitBtn;
        public Slider progressSlider;
        public Text progressText;
        public Text timeText;
        public RectTransform targetImagePrefab;
        public RectTransform targetTextPrefab;
        public RectTransform targetInfoUIParent;

        public GeneralSrcInfo MySrcInfo
        {
            get => srcInfo;
        }

        /// <summary>
        /// Returns the report ScrollRect, which InitializeReportWin looks up under
        /// "ReportScrollView" when none was assigned.
        /// </summary>
        public ScrollRect GetReportScrollRect()
        {
            return scrollRect;
        }

        // LoadUI opens the window right after Instantiate, before Start, so the canvas group is
        // taken in Awake.
        void Awake()
        {
            myCanvasGroup = GetComponent<CanvasGroup>();
        }

        void Start()
        {
            myRectTran = transform.GetComponent<RectTransform>();
            myCanvas = myRectTran.GetComponentInParent<Canvas>();

            // Each toggle shows its own view when it is turned on. The copy iTemp keeps a separate
            // index for each toggle; capturing i would give every listener the loop's final value.
            // Only the first tab is interactable until the mission starts.
            for (int i = 0; i < titleToggles.Length; i++)
            {
                int iTemp = i;
                titleToggles[i].onValueChanged.AddListener((b) =>
                {
                    if (b == true)
                    {
                        ShowViewer(iTemp);
                    }
                });
                titleToggles[i].interactable = (i == 0);
            }

            if (closeBtn == null)
            {
                closeBtn = transform.Find("CloseBtn")
                    .GetComponent<Button>();
            }

            if (closeBtn != null)
            {
                // Closing the panel runs the same handler as the start button, so closing it
                // before the mission has begun starts the mission.
                closeBtn.onClick.AddListener(
                    StartOrContinueMission);
            }
        }

        /// <summary>
        /// Always fades the panel out, but starts the mission only while StatTimeTemp is still 0.
        /// StatTimeTemp becomes the time the mission would have begun, given the time that has
        /// already passed: at Time.time 100 with PastTime 0 it becomes 100. Any later call only
        /// closes the window.
        /// </summary>
        void StartOrContinueMission()
        {
            CloseWindow();
            if (srcInfo.StatTimeTemp == 0f)
            {
                srcInfo.StatTimeTemp = Time.time - srcInfo.PastTime;
                // The start button is relabelled to mean continue, since later clicks only close
                // the panel.
                startBtn.GetComponentInChildren<Text>().text = "继续";
                srcInfo.StartMission();

                srcInfo.startStampNextStep = GeneralUtility.GetLongTimeStamp();

                // Unlocks the steps and report tabs that Start left non-interactable.
                for (int i = 1; i < titleToggles.Length; i++)
                {
                    titleToggles[i].interactable = true;
                }
            }
        }

        /// <summary>
        /// Runs only while the panel is at least partly visible, so a fully faded-out panel stops
        /// moving and refreshing.
        /// </summary>
        void Update()
        {
            if (myCanvasGroup.alpha > 0f)
            {
                // In ConstantVisual mode the panel sits 80% of the way from the head to its
                // parent: a head at (0, 1.6, 0) and a parent at (0, 0, 0) give (0, 0.32, 0).
                if (CtrllerManager.instance.screenType == ScreenType.ConstantVisual)
                {
                    myRectTran.position = CtrllerManager.instance.myCtrller.head.transform.position +
                                          (CtrllerManager.instance.myCtrller.head.transform.parent.position -
                                           CtrllerManager.instance.myCtrller.head.transform.position) * 0.8f;
                }
                else
                {
                    // Otherwise the panel is moved onto its canvas, and its local z is then zeroed
                    // so it lies in the canvas plane.
                    myRectTran.position = myCanvas.transform.position;
                    myRectTran.localPosition = new Vector3(myRectTran.localPosition.x, myRectTran.localPosition.y, 0f);
                }

                UpdateMissionStatusUI();
            }
        }

        /// <summary>
        /// 显示srcInfo相关的UI
        /// </summary>
        /// <param name="_generalSrcInfo"></param>
        /// <param name="canSubmitReport"></param>
        public void LoadUIOfGeneralSrcInfo(GeneralSrcInfo _generalSrcInfo, bool canSubmitReport = true)
        {
            // srcInfo and haveTrackedObject must be set before the UI is filled, since
            // InitializeSrcInfoUI and UpdateMissionStatusUI read both.
            srcInfo = _generalSrcInfo;

            haveTrackedObject = (srcInfo.coreTrackedObjects != null && srcInfo.coreTrackedObjects.Count > 0);

            // The parameterless overload only fades the panel in; the view to show is chosen by
            // ShowViewer(0) at the end.
            OpenWindow();
            InitializeSrcInfoUI(); //使命书标题以及其他目标书。

            DisableSceneTypeSourceActor(); //有任务需求的页面要禁用跳转类超链接

            // With tracked objects, the steps and report tabs are shown again, since an earlier
            // load may have hidden them through DestroyViewer, and then filled. Without tracked
            // objects, both tabs and their views are hidden.
            if (haveTrackedObject)
            {
                for (int i = 1; i < titleToggles.Length; i++)
                {
                    titleToggles[i].gameObject.SetActive(true);
                }

                InitializeTrackedInfo();
                InitializeReportWin(canSubmitReport);
            }
            else
            {
                DestroyViewer(1);
                DestroyViewer(2);
            }

            ShowViewer(0);
        }

        /// <summary>
        /// Searches the resource's hierarchy, inactive children included, for source actors whose
        /// srcUrl extension is exactly ".cuss" or ".gtf"; the comparison is case-sensitive. Each
        /// match has its component and its collider disabled. The tip appears once, and only if at
        /// least one actor was disabled.
        /// </summary>
        private void DisableSceneTypeSourceActor()
        {
            GeneralSourceActor[] actList = MySrcInfo.gameObject.GetComponentsInChildren<GeneralSourceActor>(true);
            bool isUsedActor = false;
            foreach (var item in actList)
            {
                string extName = Path.GetExtension(item.srcUrl);
                if (extName == ".cuss" || extName == ".gtf")
                {
                    item.enabled = false;
                    item.SetColliderActive(false);
                    isUsedActor = true;
                }
            }

            if (isUsedActor)
            {
                TipsWinManager.Instance.ShowTips("本资源有步骤任务，已自动屏蔽跳转类的资源超链接。", 0f);
            }
        }

        /// <summary>
        /// Shows a completion tip when a tips manager exists, then switches to the report view.
        /// </summary>
        internal void UpdateFinishingMission()
        {
            TipsWinManager.Instance?.ShowTips("完成使命。", 0f);

            OpenWindow(2);
        }

        /// <summary>
        /// Rebuilds the mission view from srcInfo. Old target entries are cleared only when new
        /// targets exist, so a source with no targetInfos keeps the previous entries. Each target
        /// adds an image entry, a text entry, both or neither, in target order.
        /// </summary>
        internal void InitializeSrcInfoUI()
        {
            missionNameTitleText.text = srcInfo.nameOfSource;
            if (srcInfo.targetInfos != null && srcInfo.targetInfos.Length > 0)
            {
                for (int i = 0, targetInfoUIParentLen = targetInfoUIParent.childCount; i < targetInfoUIParentLen; i++)
                {
                    // Destroy takes effect at the end of the frame, so childCount and the child
                    // indices stay stable while this loop runs.
                    Destroy(targetInfoUIParent.GetChild(i).gameObject);
                }

                for (int i = 0, targetInfosLenth = srcInfo.targetInfos.Length; i < targetInfosLenth; i++)
                {
                    if (srcInfo.targetInfos[i].image != null)
                    {
                        var imageTran = Instantiate(targetImagePrefab, targetInfoUIParent);
                        var tempTex = srcInfo.targetInfos[i].image;
                        // The sprite covers the whole texture, with its pivot at the bottom-left
                        // corner.
                        imageTran.GetComponent<Image>().sprite = Sprite.Create(tempTex,
                            new Rect(0, 0, tempTex.width, tempTex.height), Vector2.zero);
                    }

                    if (!string.IsNullOrEmpty(srcInfo.targetInfos[i].text))
                    {
                        var textTran = Instantiate(targetTextPrefab, targetInfoUIParent);
                        textTran.GetComponent<Text>().text = srcInfo.targetInfos[i].text;
                    }
                }
            }

            UpdateMissionStatusUI();

            // The same listeners are removed first, so loading this panel again does not add them
            // a second time.
            startBtn.onClick.RemoveListener(StartOrContinueMission);
            startBtn.onClick.AddListener(StartOrContinueMission);
            exitBtn.onClick.RemoveListener(GeneralSourceViewAPI.Instance.ExitCurFocusTFSrcCell);
            exitBtn.onClick.AddListener(GeneralSourceViewAPI.Instance.ExitCurFocusTFSrcCell);
        }

        public void OpenMissionWindow()
        {
            OpenWindow(0);
            UpdateMissionStatusUI();
        }

        /// <summary>
        /// Refreshes the progress bar and the elapsed-time text, and hides the bar's parent when
        /// there are no tracked objects. Time is rounded to whole seconds and shown as minutes :
        /// seconds, so PastTime 125.6 rounds to 126 and displays as "2 : 06".
        /// </summary>
        void UpdateMissionStatusUI()
        {
            if (haveTrackedObject)
            {
                progressSlider.transform.parent.gameObject.SetActive(true);
                progressSlider.value = srcInfo.ProgressValue;
                progressText.text = srcInfo.HaveFinishedStepsCount.ToString() + "/" +
                                    srcInfo.TrackedObjectsCount.ToString();
            }
            else
            {
                progressSlider.transform.parent.gameObject.SetActive(false);
            }

            var timeSec = Mathf.RoundToInt(srcInfo.PastTime);
            timeText.text = (timeSec / 60).ToString() + " : " + (timeSec % 60).ToString("D2");
        }

        /// <summary>
        /// Rebuilds one list item per tracked object. The item prefab must contain the children
        /// "OperatingName/Text", "Icon" and "StatusPanels/DurationPanel/Text". Each item first
        /// shows the expected duration. The callback set on the tracked object later turns the icon
        /// green when the step is finished, or white otherwise, and shows the time used.
        /// </summary>
        internal void InitializeTrackedInfo()
        {
            for (int i = 0, trackedObjectItemParentLen = trackedObjectItemParent.childCount;
                 i < trackedObjectItemParentLen;
                 i++)
            {
                Destroy(trackedObjectItemParent.GetChild(i).gameObject);
            }

            Debug.Log("任务说明及状态窗口初始化完成");
            for (int i = 0; i < srcInfo.TrackedObjectsCount; i++)
            {
                GeneralTrackedObject trackedObj = srcInfo.coreTrackedObjects[i];
                RectTransform trackedTran = Instantiate(trackedObjectItemPrefab, trackedObjectItemParent);
                trackedTran.name = "TrackedOp" + i;
                trackedTran.Find("OperatingName/Text").GetComponent<Text>().text = trackedObj.stepName;

                Image statusImg = trackedTran.Find("Icon").GetComponent<Image>();
                Text durationText = trackedTran.Find("StatusPanels/DurationPanel/Text").GetComponent<Text>();
                durationText.text = GeneralUtility.ParseDurationToHMS(trackedObj.expectTime);

                // This assignment replaces any callback set by an earlier load, so only the newest
                // item for this object gets updated. The lambda captures this item's own image and
                // text.
                trackedObj.uiActionFinishingEvent = () =>
                {
                    statusImg.color = trackedObj.IsFinished ? Color.green : Color.white;
                    durationText.text = GeneralUtility.ParseDurationToHMS(trackedObj.objOpStep.timeUsed);
                };
            }

            // The layout is refreshed a frame later, once the destroyed items are gone and the new
            // ones exist.
            StartCoroutine(RefreshUpdateLayout());
        }

        /// <summary>
        /// The steps view opens only after the mission has started; before that, the panel only
        /// fades in and keeps its current view.
        /// </summary>
        public void OpenStepsWindow()
        {
            if (srcInfo.StatTimeTemp > 0f)
            {
                OpenWindow(1);
                UpdateStepsUI();
            }
            else
            {
                OpenWindow();
            }
        }

        /// <summary>
        /// Asks the focused tracked object, if there is one, to refresh its step data; the list
        /// items themselves change through their callbacks.
        /// </summary>
        void UpdateStepsUI()
        {
            if (srcInfo.focusTrackedObj != null)
            {
                srcInfo.focusTrackedObj.UpdateObjOpStep();
            }
        }


        /// <summary>
        /// Yielding 0 waits one frame before the refresh.
        /// </summary>
        IEnumerator RefreshUpdateLayout()
        {
            yield return 0;
            trackedObjectUpdateLayout?.Refresh(true);
        }

        #region ——————————报告UI相关——————————

        [Header("报告页面相关")] public ScrollRect scrollRect;
        public Image logoImg;
        public Text titleText;
        public Text accountText;
        public Text userNameText;
        public RectTransform reportContentTran;
        /// <summary>
        /// stepTextPrefab, summaryLabel and summaryInfo are looked up in InitializeReportWin, so
        /// UpdateReportUI depends on that method having run.
        /// </summary>
        private RectTransform stepTextPrefab;
        private RectTransform summaryLabel;
        private RectTransform summaryInfo;
        public Text durationText;
        public Text completionRateText;
        public Text scoreText;
        public Text dateText;
        public Button downloadReportBtn;
        public Button submitDataBtn;
        public Button submitToSmartBtn;
        public Button submitToILabxBtn;
        public UpdateLayout updateLayout;

        [Header("步骤页面相关")] public RectTransform trackedObjectItemParent;
        public RectTransform trackedObjectItemPrefab;
        public UpdateLayout trackedObjectUpdateLayout;

        /// <summary>
        /// Prepares the report view and its buttons. All script listeners on the buttons are
        /// cleared first, so reloading does not stack handlers. With no IReport among the parents,
        /// the buttons are only disabled. Submit buttons start hidden and are shown only when
        /// submitting is allowed and the source has tracked objects. The data button also needs a
        /// matching adapter on SystemSetting. The two external buttons need an empty
        /// extServerRequestUrlRoot and a matching entry in the config component.
        /// </summary>
        private void InitializeReportWin(bool canSubmitReport = true)
        {
            logoImg.sprite = SystemSetting.systemLogo;

            if (scrollRect == null)
            {
                scrollRect = transform.Find("ReportScrollView").GetComponent<ScrollRect>();
            }

            // The step-line template is a sibling of the report content, so it is not itself a
            // report line; the two summary objects live inside the content.
            stepTextPrefab = reportContentTran.parent.Find("StepText").GetComponent<RectTransform>();
            summaryLabel = reportContentTran.Find("SummaryLabel").GetComponent<RectTransform>();
            summaryInfo = reportContentTran.Find("SummaryInfo").GetComponent<RectTransform>();

            IReport iReport = GetComponentInParent<IReport>();
            if (iReport != null)
            {
                downloadReportBtn?.onClick.RemoveAllListeners();
                submitDataBtn?.onClick.RemoveAllListeners();
                submitToSmartBtn?.onClick.RemoveAllListeners();
                submitToILabxBtn?.onClick.RemoveAllListeners();
                downloadReportBtn?.onClick.AddListener(() =>
                {
                    // Buttons stop reacting while the download runs and are re-enabled by the
                    // completion callback. The scroll view is passed only in GeneralBrowse and
                    // NonIntelliDocViewer modes; other modes pass null.
                    ShowBtns(false);
                    iReport?.DownloadSrcReport(
                        (( //根据实验类型判断下载实验报告对象 - 页签中的报告 (默认)/ IMgr(所有) 暗匣已取消
                            CtrllerManager.instance.interactiveType == InteractiveType.GeneralBrowse ||
                            CtrllerManager.instance.interactiveType == InteractiveType.NonIntelliDocViewer) &&
                         scrollRect != null)
                            ? scrollRect
                            : null, // GeneralViewer 或者 暗匣
                        () => { ShowBtns(true); });
                });

                if (submitDataBtn != null)
                {
                    submitDataBtn.gameObject.SetActive(false);
                    if (canSubmitReport && srcInfo.coreTrackedObjects != null && srcInfo.coreTrackedObjects.Count > 0 &&
                        SystemSetting.Instance != null)
                    {
                        DataServerAdapterBase dataServerAdapterBase = SystemSetting.Instance.gameObject
                            .GetComponent<DataServerAdapterBase>();
                        if (dataServerAdapterBase != null)
                        {
                            // The data button is shown when the adapter is one of these four
                            // types; for the first three, their source component field must also
                            // be set.
                            if ((dataServerAdapterBase as SmartEduAdapter)?.srcCompForSmartEdu != null ||
                                (dataServerAdapterBase as IlabxAdapter)?.srcCompForIlibx != null ||
                                (dataServerAdapterBase as IlabxtestAdapter)?.srcCompForIlibx != null ||
                                (dataServerAdapterBase as ISVRAdapter) != null
                            )
                            {
                                submitDataBtn.gameObject.SetActive(true);
                                submitDataBtn?.onClick.AddListener(() =>
                                {
                                    iReport.SubmitSrcOpData(
                                        ((( //根据实验类型判断下载实验报告对象 - 页签中的报告 (默认)/ IMgr(所有) 暗匣已取消
                                            CtrllerManager.instance.interactiveType ==
                                            InteractiveType.GeneralBrowse ||
                                            CtrllerManager.instance.interactiveType ==
                                            InteractiveType.NonIntelliDocViewer) && scrollRect != null)
                                            ? scrollRect
                                            : null)); // GeneralViewer 或者 暗匣
                                });
                            }
                        }
                    }
                }

                // External submit buttons are offered only when SystemSetting exists and has no
                // request URL root; otherwise both are hidden.
                if (SystemSetting.Instance != null &&
                    string.IsNullOrEmpty(SystemSetting.Instance.extServerRequestUrlRoot))
                {
                    if (submitToSmartBtn != null)
                    {
                        submitToSmartBtn.gameObject.SetActive(false);
                        if (canSubmitReport && srcInfo.coreTrackedObjects != null &&
                            srcInfo.coreTrackedObjects.Count > 0)
                        {
                            IGetSrcInfoForExtDataServerFromConfigXML iGetSrcConfigInfo = transform.parent
                                .GetComponentInChildren<IGetSrcInfoForExtDataServerFromConfigXML>();
                            if (iGetSrcConfigInfo != null)
                            {
                                if (iGetSrcConfigInfo.HaveExtDataServerInfo("smartedu"))
                                {
                                    submitToSmartBtn.gameObject.SetActive(true);
                                    // A click switches SystemSetting to this external server and
                                    // sends a message to its GameObject to set up the matching
                                    // adapter. It then reloads the server info from config and
                                    // waits for login before submitting.
                                    submitToSmartBtn?.onClick.AddListener(() =>
                                    {
                                        SystemSetting.Instance.extServer = ExtServer.SMART;
                                        SystemSetting.Instance.curExtServerName = "国家智慧教育公共服务平台";
                                        SystemSetting.Instance.SendMessage("InitializeDataServerAdapter", "smartedu");
                                        IGetSrcInfoForExtDataServerFromConfigXML iGetSrcConfigInfo = transform.parent
                                            .GetComponentInChildren<IGetSrcInfoForExtDataServerFromConfigXML>();
                                        if (iGetSrcConfigInfo != null)
                                        {
                                            iGetSrcConfigInfo.GetSrcInfoForExtDataServerFromConfigXML();
                                        }

                                        StartCoroutine(WaitFinishingLoginToSubmitData(iReport));
                                    });
                                }
                                else
                                {
                                    Debug.Log("smartedu外接服务器信息为空");
                                }
                            }
                            else
                            {
                                Debug.Log("iGetSrcConfigInfo为空");
                            }
                        }
                        else
                        {
                            Debug.Log("canSubmitReport为false或者srcInfo.coreTrackedObjects为空");
                        }
                    }

                    if (submitToILabxBtn != null)
                    {
                        submitToILabxBtn.gameObject.SetActive(false);
                        if (canSubmitReport && srcInfo.coreTrackedObjects != null &&
                            srcInfo.coreTrackedObjects.Count > 0)
                        {
                            IGetSrcInfoForExtDataServerFromConfigXML iGetSrcConfigInfo = transform.parent
                                .GetComponentInChildren<IGetSrcInfoForExtDataServerFromConfigXML>();
                            if (iGetSrcConfigInfo != null)
                            {
                                if (iGetSrcConfigInfo.HaveExtDataServerInfo("ilabx"))
                                {
                                    submitToILabxBtn.gameObject.SetActive(true);
                                    // Same sequence as the other external button, with this
                                    // server's enum value and adapter key.
                                    submitToILabxBtn?.onClick.AddListener(() =>
                                    {
                                        SystemSetting.Instance.extServer = ExtServer.ILAB;
                                        SystemSetting.Instance.curExtServerName = "国家虚拟仿真实验教学课程共享平台";
                                        SystemSetting.Instance.SendMessage("InitializeDataServerAdapter", "ilab");
                                        IGetSrcInfoForExtDataServerFromConfigXML iGetSrcConfigInfo = transform.parent
                                            .GetComponentInChildren<IGetSrcInfoForExtDataServerFromConfigXML>();
                                        if (iGetSrcConfigInfo != null)
                                        {
                                            iGetSrcConfigInfo.GetSrcInfoForExtDataServerFromConfigXML();
                                        }

                                        StartCoroutine(WaitFinishingLoginToSubmitData(iReport));
                                    });
                                }
                                else
                                {
                                    Debug.Log("ilabx外接服务器信息为空");
                                }
                            }
                            else
                            {
                                Debug.Log("iGetSrcConfigInfo为空");
                            }
                        }
                        else
                        {
                            Debug.Log("canSubmitReport为false或者srcInfo.coreTrackedObjects为空");
                        }
                    }
                }
                else
                {
                    if (submitToILabxBtn != null)
                    {
                        submitToILabxBtn.gameObject.SetActive(false);
                    }

                    if (submitToSmartBtn != null)
                    {
                        submitToSmartBtn.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                ShowBtns(false);
            }
        }

        /// <summary>
        /// 等待完成登录，且完成InitializeDataServerAdapter后，提交数据
        /// </summary>
        /// <param name="iReport"></param>
        /// <returns></returns>
        IEnumerator WaitFinishingLoginToSubmitData(IReport iReport)
        {
            Debug.Log("开始等待完成登录");
            yield return null;
            DataServerAdapterBase dsab = null;
            while (dsab == null)
            {
                switch (SystemSetting.Instance.extServer)
                {
                    case ExtServer.ILAB:
                        dsab = SystemSetting.Instance.gameObject.GetComponent<IlabxAdapter>();
                        break;
                    case ExtServer.ILABTEST:
                        dsab = SystemSetting.Instance.gameObject.GetComponent<IlabxtestAdapter>();
                        break;
                    case ExtServer.SMART:
                        dsab = SystemSetting.Instance.gameObject.GetComponent<SmartEduAdapter>();
                        break;
                    case ExtServer.STATIC:
                        dsab = SystemSetting.Instance.gameObject.GetComponent<TFStaticAdapter>();
                        break;
                    case ExtServer.ISVR:
                        dsab = SystemSetting.Instance.gameObject.GetComponent<ISVRAdapter>();
                        break;
                    case ExtServer.NONE:
                    default:
                        dsab = null;
                        break;
                }

                yield return null;
            }

            while (!dsab.haveLogined)
            {
                yield return null;
            }

            iReport.SubmitSrcOpData(
                (((CtrllerManager.instance.interactiveType == InteractiveType.GeneralBrowse ||
                   CtrllerManager.instance.interactiveType ==
                   InteractiveType.NonIntelliDocViewer) && scrollRect !=
                  null)
                    ? scrollRect
                    : null)); // GeneralViewer 或者 暗匣
        }

        /// <summary>
        /// Sets each Button component's enabled flag, so the buttons stay on screen but ignore
        /// clicks while disabled; unassigned buttons are skipped.
        /// </summary>
        void ShowBtns(bool visible)
        {
            if (downloadReportBtn != null)
            {
                downloadReportBtn.enabled = visible;
            }

            if (submitDataBtn != null)
            {
                submitDataBtn.enabled = visible;
            }

            if (submitToSmartBtn != null)
            {
                submitToSmartBtn.enabled = visible;
            }

            if (submitToILabxBtn != null)
            {
                submitToILabxBtn.enabled = visible;
            }
        }

        /// <summary>
        /// As with OpenStepsWindow, the report opens only once the mission has started.
        /// </summary>
        public void OpenReportWindow()
        {
            if (srcInfo.StatTimeTemp > 0f)
            {
                OpenWindow(2);
                UpdateReportUI();
            }
            else
            {
                OpenWindow();
            }
        }

        /// <summary>
        /// Rebuilds the report text. The content keeps three fixed leading children, with the two
        /// summary objects last. When there are more than five children, everything in between is
        /// destroyed before fresh step lines are added.
        /// </summary>
        void UpdateReportUI()
        {
            if (srcInfo != null)
            {
                srcInfo.UpdatePreSimpleOpStep();
            }

            titleText.text = "【学习报告】" + srcInfo.nameOfSource;

            if (SystemSetting.Instance != null)
            {
                accountText.text = SystemSetting.userAcount;
                userNameText.text = SystemSetting.userName;
            }
            else
            {
                accountText.text = "";
                userNameText.text = "";
            }

            // Example: three leading children, four old step lines and the two summary objects
            // make nine children, so i runs from 3 to 6 and removes the four lines. Destroy takes
            // effect later, so childCount does not shrink during the loop.
            if (reportContentTran.childCount > 5)
            {
                for (int i = 3; i < reportContentTran.childCount - 2; i++)
                {
                    Destroy(reportContentTran.GetChild(i).gameObject);
                }
            }

            for (int i = 0, simpleStepsLen = srcInfo.srcSimpleOpSteps.Count; i < simpleStepsLen; i++)
            {
                var stepTran = Instantiate(stepTextPrefab, reportContentTran);

                stepTran.name = "Op" + i;
                // Each line reads 【start-end】【title】description, with both times as HH:mm:ss.
                stepTran.GetComponent<Text>().text =
                    "【" + srcInfo.srcSimpleOpSteps[i].startTime.ToString("HH:mm:ss") + "-" +
                    srcInfo.srcSimpleOpSteps[i].endTime.ToString("HH:mm:ss") + "】【" + srcInfo.srcSimpleOpSteps[i].title +
                    "】" + srcInfo.srcSimpleOpSteps[i].opDesc;
            }

            // New lines were appended after the summary objects, so the summary objects are moved
            // back to the end.
            summaryLabel.SetAsLastSibling();
            summaryInfo.SetAsLastSibling();

            durationText.text = GeneralUtility.ParseDurationToHMS(srcInfo.TotalUsedTime);
            // Integer percentage with truncation: 3 of 4 steps gives 75%, and 2 of 3 gives 66%.
            completionRateText.text = (srcInfo.HaveFinishedStepsCount * 100 / srcInfo.TrackedObjectsCount).ToString() +
                                      "%";
            dateText.text = System.DateTime.Now.ToShortDateString();

            //刷新
            updateLayout?.Refresh(true);
        }

        #endregion

        #region ——————————显示界面相关——————————

        /// <summary>
        /// Fades in and switches to the given view. This overload is used only when an argument is
        /// passed, because a bare OpenWindow() call resolves to the parameterless one.
        /// </summary>
        public void OpenWindow(int winNum = 0)
        {
            OpenWindow();
            ShowViewer(winNum);
        }

        /// <summary>
        /// Activates only the view at winNum and refreshes it: 0 is the mission view, 1 the steps
        /// view, and any other value the report view.
        /// </summary>
        void ShowViewer(int winNum)
        {
            for (int i = 0; i < mainViewsTran.Length; i++)
            {
                mainViewsTran[i].gameObject.SetActive(i == winNum);
            }

            switch (winNum)
            {
                case 0:
                    UpdateMissionStatusUI();
                    break;
                case 1:
                    UpdateStepsUI();
                    break;
                default:
                    UpdateReportUI();
                    break;
            }
        }

        /// <summary>
        /// Hides, but does not destroy, the tab and view at winNum; an index at or beyond
        /// mainViewsTran's length is ignored.
        /// </summary>
        private void DestroyViewer(int winNum)
        {
            if (winNum < mainViewsTran.Length)
            {
                titleToggles[winNum].gameObject.SetActive(false);
                mainViewsTran[winNum].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Activates the object and fades the group to full opacity over 0.3 seconds; input is
        /// accepted only once the fade completes.
        /// </summary>
        public void OpenWindow()
        {
            gameObject.SetActive(true);
            myCanvasGroup.DOFade(1f, 0.3f).onComplete = delegate
            {
                myCanvasGroup.interactable = true;
                myCanvasGroup.blocksRaycasts = true;
            };
        }

        /// <summary>
        /// Fades out over 0.3 seconds and stops input when done. The GameObject stays active, and
        /// Update idles once alpha reaches 0.
        /// </summary>
        public void CloseWindow()
        {
            myCanvasGroup.DOFade(0f, 0.3f).onComplete = delegate
            {
                myCanvasGroup.interactable = false;
                myCanvasGroup.blocksRaycasts = false;
            };
        }

        #endregion
    }
}
