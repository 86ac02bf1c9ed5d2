/*
 * Runs a tabbed window for a step-based mission with three pages, mission status, step list and
 * learning report, all read from a CommonMissionSrc. LoadUIOfCommonMissionSrc binds the source,
 * opens the window and builds the step rows and report buttons. After that, each tab toggle calls
 * ShowViewer, which shows one page and refreshes it from the source. Each step row is wired by
 * storing its status image, buttons and two UI callbacks on the matching CommonStepBase, so the
 * step logic can recolor its own row. Visibility is a CanvasGroup fade, and report buttons submit
 * data once an external data-server adapter reports it has logged in.
 */
using DG.Tweening;
using GeneralCtrller;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// Implements IReportContentScrollViewer by handing out the report ScrollRect through
    /// GetReportScrollRect; the rest of the window is driven by the public Open* methods and by
    /// LoadUIOfCommonMissionSrc.
    /// </summary>
    public class CommonStepsViewer : MonoBehaviour, IReportContentScrollViewer
	{
		/// <summary>
		/// Set only by LoadUIOfCommonMissionSrc; most methods read it without a null check, so that
		/// call has to come before any Open* method or before the window becomes visible.
		/// </summary>
		private CommonMissionSrc commonMissionSrc;
        /// <summary>
        /// True when the source has a step group list and StepsCount is above zero; it decides
        /// whether the steps and report pages exist and whether the status page shows real progress
        /// or the not-counted texts.
        /// </summary>
        private bool haveStep;

        /// <summary>
        /// Matched by index with mainViewsTran: 0 is the mission page, 1 the steps page, and
        /// ShowViewer treats any other index as the report page.
        /// </summary>
        public Toggle[] titleToggles;
        public Transform[] mainViewsTran;
        public Button closeBtn;
        private Canvas myCanvas;
        private RectTransform myRectTran;
        private CanvasGroup myCanvasGroup;

        [Header("Mission页面相关内容")]
        public Text missionNameTitleText;
        public Image descImage;
        public Text descText;
        public Button missionStartBtn;
        public CanvasGroup statusCanvasGroup;
        public Toggle isPracticeToggle;
        public Slider progressSlider;
        public Text progressText;
        public Text realtimeScoreText;
        public Text timeText;

        [Header("报告页面相关")]
        public ScrollRect scrollRect;
        public Image logoImg;
        public Text titleText;
        public Text accountText;
        public Text userNameText;
        public Text missionText;
        public Text completionRateText;
        public Text scoreText;
        public Text dateText;
        public RectTransform reportContentTran;
        /// <summary>
        /// These templates are filled in by InitializeReportWin: the task and step texts are
        /// siblings of reportContentTran that get cloned per row, while the three labels are fixed
        /// children that are moved to the end after each rebuild.
        /// </summary>
        private RectTransform taskTextPrefab;
        private RectTransform stepTextPrefab;
        private RectTransform dataLabel;
        private RectTransform summaryLabel;
        private RectTransform summaryInfo;
        public Button downloadReportBtn;
        public Button submitDataBtn;
        public Button submitToSmartBtn;
        public Button submitToILabxBtn;

        /// <summary>
        /// Set only when the matching external-server button was actually shown, so ShowBtns never
        /// reveals a button that InitializeReportWin kept hidden.
        /// </summary>
        private bool canShowSubmitToSmartBtn = false;
        private bool canShowSubmitToILabxBtn = false;
        /// <summary>
        /// Refreshed at the end of each report rebuild; allMissionUpdateLayout below is refreshed
        /// one frame after the step list changes.
        /// </summary>
        public UpdateLayout updateLayout;

        /// <summary>
        /// Swapped onto a group's fold button by FoldUnfoldGroupContent: unfoldSprite while the
        /// group's steps are shown, foldSprite while they are hidden.
        /// </summary>
        public Sprite foldSprite;
        public Sprite unfoldSprite;

        [Header("步骤页面相关")]
        public RectTransform stepGroupItemParent;
        public RectTransform stepGroupItemPrefab;
        public RectTransform stepItemPrefab;
        public UpdateLayout allMissionUpdateLayout;

        public CommonMissionSrc MyCommonMissionSrc
        {
            get
            {
                return commonMissionSrc;
            }
        }

        public ScrollRect GetReportScrollRect()
        {
            return scrollRect;
        }

        // LoadUIOfCommonMissionSrc opens the window right after Instantiate, before Start, so the
        // canvas group is taken in Awake.
        void Awake()
        {
            myCanvasGroup = GetComponent<CanvasGroup>();
        }

        // Start is called before the first frame update
        void Start()
		{
            // Cached here because Update needs both the rect and the parent canvas to place the
            // window every frame.
            myRectTran = transform.GetComponent<RectTransform>();
            myCanvas = myRectTran.GetComponentInParent<Canvas>();

            // Only a toggle being switched on opens its page; turning one off does nothing, and
            // ShowViewer sets states without notifying, so it does not loop back here.
            for (int i = 0; i < titleToggles.Length; i++)
            {
                // The loop index is copied so each lambda keeps its own tab number instead of the
                // final value of i.
                int iTemp = i;
                titleToggles[i].onValueChanged.AddListener((bool b) =>
                  {
                      if (b)
                      {
                          ShowViewer(iTemp);
                      }
                  });
                // Only the mission tab is usable at first; StartOrContinueMission unlocks the
                // other tabs when the mission is first started.
                if (i == 0)
                {
                    titleToggles[i].interactable = true;
                }
                else
                {
                    titleToggles[i].interactable = false;
                }
            }


            // Falls back to a child named CloseBtn when none was assigned; the close button both
            // hides the window and starts the mission the first time.
            if (closeBtn == null)
            {
                closeBtn = transform.Find("CloseBtn").GetComponent<Button>();
            }
            if (closeBtn != null)
            {
                closeBtn.onClick.AddListener(StartOrContinueMission);
            }
        }

        /// <summary>
        /// Always hides the window; the setup below runs only while StatTimeTemp is zero, that is,
        /// once per mission, and later presses just close.
        /// </summary>
        private void StartOrContinueMission()
        {
            CloseWindow();
            if (commonMissionSrc.StatTimeTemp == 0)//首次开始任务，
            {
                // The start stamp is pushed back by time already spent, so elapsed time keeps
                // counting on; with Time.time 100 and PastTime 12 it becomes 88.
                commonMissionSrc.StatTimeTemp = Time.time - commonMissionSrc.PastTime;
                missionStartBtn.GetComponentInChildren<Text>().text = "继续";

                commonMissionSrc.StartMission();

                // Freezes the examine/practice choice at whatever the source holds now and
                // disables the toggle for the rest of the mission.
                LockExaminePracticeMode(commonMissionSrc.IsExamine);

                commonMissionSrc.startStampNextStep = GeneralUtility.GetLongTimeStamp();

                // Starts at 1 because tab 0 was already interactable; this unlocks the steps and
                // report tabs.
                for (int i = 1; i < titleToggles.Length; i++)
                {
                    titleToggles[i].interactable = true;
                }
            }
        }

        void Update()
		{
            // The window stays active when closed and is only faded to zero, so alpha is what
            // tells Update whether it is in view.
            if (myCanvasGroup.alpha > 0)
            {
                if (CtrllerManager.instance.screenType == ScreenType.Vertical)
                {
                    // On a vertical screen the window sits 80% of the way from the head to the
                    // head's parent; head at y 1.7 and parent at y 1.2 give y 1.3.
                    myRectTran.position = CtrllerManager.instance.myCtrller.head.transform.position + (CtrllerManager.instance.myCtrller.head.transform.parent.position - CtrllerManager.instance.myCtrller.head.transform.position) * 0.8f;
                }
                else
                {
                    // Otherwise the window snaps to the canvas position and then has its local z
                    // cleared, so it lies in the canvas plane.
                    myRectTran.position = myCanvas.transform.position;
                    myRectTran.localPosition = new Vector3(myRectTran.localPosition.x, myRectTran.localPosition.y, 0);
                }
                UpdateMissionStatusUI();
            }
		}

        /// <summary>
        /// 从CommonMissionSrc脚本加载信息并为View窗口赋初值
        /// </summary>
        /// <param name="_commonMissionSrc"></param>
        public void LoadUIOfCommonMissionSrc(CommonMissionSrc _commonMissionSrc, bool canSubmitReport = true)
        {
            // Order matters: the source and haveStep must be set before OpenWindow and the
            // initializers read them, and ShowViewer(0) runs last so the mission page ends up on
            // top.
            commonMissionSrc = _commonMissionSrc;
            if (commonMissionSrc.StepGroupList != null && commonMissionSrc.StepsCount > 0)
            {
                haveStep = true;
            }
            else
            {
                haveStep = false;
            }
            OpenWindow();
            InitializeMissionStatusUI();
            // With steps, the step rows and report wiring are built and stage-type resources are
            // disabled; without steps, the steps and report pages are hidden instead.
            if (haveStep)
            {
                InitializeStepsInfo();
                InitializeReportWin(canSubmitReport);
                DisableSceneTypeSourceActor();
            }
            else
            {
                DestroyViewer(1);
                DestroyViewer(2);
            }
            ShowViewer(0);
        }
        /// <summary>
        /// 只是控制舞台剧类型的资源禁激活，其它Trigger类型会由任务控制
        /// </summary>
        private void DisableSceneTypeSourceActor()
        {
            // Includes inactive children, so resources that are currently switched off are
            // disabled as well.
            GeneralSourceActor[] sourceActors = MyCommonMissionSrc.gameObject.GetComponentsInChildren<GeneralSourceActor>(true);
            bool isFounded = false;
            foreach (var item in sourceActors)
            {
                // Path.GetExtension keeps the leading dot and the compare is exact and case
                // sensitive, so only lower-case .cuss and .gtf resources are matched.
                string extName = Path.GetExtension(item.srcUrl);
                if (extName == ".cuss" || extName == ".gtf")
                {
                    item.enabled = false;
                    item.SetColliderActive(false);
                    isFounded = true;
                }
            }
            // One tip is shown however many resources were disabled, and none if nothing matched.
            if (isFounded)
                TipsWinManager.Instance.ShowTips("本资源有步骤任务，已自动屏蔽跳转类的资源超链接。");
        }

		/// <summary>
		/// Called when the mission ends; it shows a tip and brings up the report page, which
		/// ShowViewer rebuilds.
		/// </summary>
		internal void UpdateFinishingMission()
        {
            TipsWinManager.Instance?.ShowTips("完成使命。");
            OpenWindow(2);
        }



        internal void InitializeMissionStatusUI()
        {
            missionNameTitleText.text = commonMissionSrc.nameOfMission;
            if (commonMissionSrc.missionImage != null)
            {
                // Builds a sprite over the whole mission texture with its pivot at the bottom-left
                // corner.
                descImage.sprite = Sprite.Create(commonMissionSrc.missionImage, new Rect(0, 0, commonMissionSrc.missionImage.width, commonMissionSrc.missionImage.height), Vector2.zero);
            }
            descText.text = commonMissionSrc.missionDescription;

            UpdateMissionStatusUI();

            // Each call adds another listener, so this method is meant to run once per window;
            // LoadUIOfCommonMissionSrc is its caller here.
            missionStartBtn.onClick.AddListener(StartOrContinueMission);

            if (haveStep)
            {
                // The toggle value goes straight into SetIsExamine, then UpdateStepsUI re-applies
                // the tips-button rule for the new mode.
                isPracticeToggle.onValueChanged.AddListener((bool b) =>
                {
                    commonMissionSrc.SetIsExamine(b);
                    UpdateStepsUI();
                });
                isPracticeToggle.interactable = true;
            }
            else
            {
                // Without steps there is no mode or progress to set, so the whole status block is
                // dimmed and made non-interactive.
                statusCanvasGroup.alpha = 0.5f;
                statusCanvasGroup.interactable = false;
            }
        }

        /// <summary>
        /// Used both at mission start and when tips are first taken; it appends a lock marker to
        /// the toggle label on every call, so callers check interactable first to avoid adding it
        /// twice.
        /// </summary>
        private void LockExaminePracticeMode(bool _isExamine)
        {
            commonMissionSrc.SetIsExamine(_isExamine);
            isPracticeToggle.interactable = false;
            isPracticeToggle.GetComponentInChildren<Text>().text += "(锁定)";
            UpdateStepsUI();
        }

		/// <summary>
		/// Opens without changing the current page and refreshes the status texts straight away,
		/// not waiting for the next Update.
		/// </summary>
		public void OpenMissionWindow()
        {
            OpenWindow();
            UpdateMissionStatusUI();
        }

        /// <summary>
        /// 改变值仅限于UI
        /// </summary>
		private void UpdateMissionStatusUI()
        {
            // With steps it shows the finished count over the total, for example 3/8, and the
            // score; otherwise it shows a full bar with not-counted texts.
            if (haveStep)
            {
                progressSlider.value = commonMissionSrc.ProgressValue;
                progressText.text = commonMissionSrc.HaveFinishedStepsCount.ToString() + "/" + commonMissionSrc.StepsCount.ToString();
                // Rounding first makes the F1 decimal always zero: a score of 87.46 is shown as
                // 87.0.
                realtimeScoreText.text = Mathf.Round(commonMissionSrc.Score).ToString("F1");
            }
            else
            {
                progressSlider.value = 1.0f;
                progressText.text = "不计";
                realtimeScoreText.text = "不计分";
            }
            // Elapsed seconds are rounded and shown as minutes and zero-padded seconds; 125.6 s
            // becomes 126 and reads 2 : 06.
            int time = Mathf.RoundToInt(commonMissionSrc.PastTime);
            timeText.text = (time / 60).ToString() + " : " + (time % 60).ToString("D2");
        }

        /// <summary>
        /// 此函数只UI显示，每一个step的各种行为放到CommonStep这里
        /// </summary>
        internal void InitializeStepsInfo()
        {
            // The child count is read once; Destroy only takes effect at the end of the frame, so
            // indexes stay valid while the old rows are removed.
            for (int i = 0, count = stepGroupItemParent.childCount; i < count; i++)
            {
                Destroy(stepGroupItemParent.GetChild(i).gameObject);
            }
            Debug.Log("任务说明及状态窗口初始化完成");

            // Each group row keeps its title at child 0 and its step rows at child 1 onward;
            // FoldUnfoldGroupContent relies on that layout.
            for (int iGroup = 0, groupCount = commonMissionSrc.StepGroupList.Count; iGroup < groupCount; iGroup++)
            {
                CommonStepGroup commonStepGroup = commonMissionSrc.StepGroupList[iGroup];
                RectTransform stepsGroupRT = Instantiate<RectTransform>(stepGroupItemPrefab, stepGroupItemParent);

                stepsGroupRT.name = "Group" + iGroup;
                Button foldUnFoldBtn = stepsGroupRT.Find("Title/FoldBtn").GetComponent<Button>();
                Image foldUnfoldImg = foldUnFoldBtn.GetComponent<Image>();
                // The lambda captures this group's row and icon, so each fold button only toggles
                // its own group.
                foldUnFoldBtn.onClick.AddListener(() =>
                {
                    FoldUnfoldGroupContent(stepsGroupRT, foldUnfoldImg);
                });

                stepsGroupRT.Find("Title/Name").GetComponent<Text>().text = commonStepGroup.groupName;

                if (commonStepGroup.steps != null && commonStepGroup.steps.Length != 0)
                {
                    for (int iStep = 0, stepCount = commonStepGroup.steps.Length; iStep < stepCount; iStep++)
                    {
                        CommonStepBase stepTemp = commonStepGroup.steps[iStep];
                        // Step rows are placed directly under the group row, after its title,
                        // which lets folding hide them as a block.
                        RectTransform stepRectTemp = Instantiate<RectTransform>(stepItemPrefab, stepsGroupRT);

                        stepRectTemp.name = "Step" + iStep;
                        stepRectTemp.Find("Icon/Num").GetComponent<Text>().text = (iStep + 1).ToString();
                        stepRectTemp.Find("StepName/Text").GetComponent<Text>().text = stepTemp.stepName;
                        Image statusImg = stepRectTemp.Find("Icon").GetComponent<Image>();
                        // The status image is handed to the step so UpdateStepsStatus and the
                        // step's own callbacks can recolor this row later.
                        stepTemp.statusImg = statusImg;
                        Text scoreText = stepRectTemp.Find("StatusPanels/ScorePanel/Text").GetComponent<Text>();
                        scoreText.text = stepTemp.GetScore.ToString() + " / " + stepTemp.GetFullScoreOfStep.ToString();

                        // Invoked from the step side when the step's state changes. Finished steps
                        // turn green and disable tips and auto-run, and undo is re-enabled only
                        // when the step has persistent undo listeners and JudgeCanUndoStep allows
                        // it. Open steps turn cyan when active with a live trigger, or white
                        // otherwise. The button fields it reads are assigned further down; the
                        // lambda reads them only when called.
                        stepTemp.uiEventActiving = () =>
                        {
                            if (stepTemp.IsFinished)
                            {
                                statusImg.color = Color.green;
                                stepTemp.myTipsBtn.interactable = false;
                                stepTemp.myAutoExecuteBtn.interactable = false;
                                stepTemp.myUndoBtn?.interactable = false;
                                if (stepTemp.undoEvent.GetPersistentEventCount() > 0)
                                {
                                    if (JudgeCanUndoStep(stepTemp))
                                    {
                                        stepTemp.myUndoBtn?.interactable = true;
                                    }
                                }
                            }
                            else
                            {
                                if (stepTemp.IsActiveStep && stepTemp.TrigerIsActive)
                                {
                                    statusImg.color = Color.cyan;
                                }
                                else
                                {
                                    statusImg.color = Color.white;
                                }
                                stepTemp.myTipsBtn.interactable = true;
                                stepTemp.myAutoExecuteBtn.interactable = true;
                                stepTemp.myUndoBtn?.interactable = false;
                            }
                        };
                        // Runs when a step's action finishes: tips and auto-run are always
                        // switched off, the color and undo rule follow the same logic as above,
                        // and the score text is rewritten with the new score.
                        stepTemp.uiActionFinishingEvent = () =>
                        {
                            stepTemp.myTipsBtn.interactable = false;
                            stepTemp.myAutoExecuteBtn.interactable = false;
                            if (stepTemp.IsFinished)
                            {
                                statusImg.color = Color.green;
                                stepTemp.myUndoBtn?.interactable = false;
                                if (stepTemp.undoEvent.GetPersistentEventCount() > 0)
                                {
                                    if (JudgeCanUndoStep(stepTemp))
                                    {
                                        stepTemp.myUndoBtn?.interactable = true;
                                    }
                                }
                            }
                            else
                            {
                                if (stepTemp.IsActiveStep && stepTemp.TrigerIsActive)
                                {
                                    statusImg.color = Color.cyan;
                                }
                                else
                                {
                                    statusImg.color = Color.white;
                                }
                                stepTemp.myUndoBtn?.interactable = false;
                            }
                            scoreText.text = stepTemp.GetScore.ToString() + " / " + stepTemp.GetFullScoreOfStep.ToString();
                        };
                        stepTemp.myTipsBtn = stepRectTemp.Find("StatusPanels/TipsBtn").GetComponent<Button>();
                        stepTemp.myTipsBtn.onClick.AddListener(() =>
                        {
                            // Nothing happens until the dialog is confirmed; then the window
                            // closes, the tips are shown, and if the mode was not yet locked the
                            // mission is locked into practice mode.
                            MsgWinManager.Instance?.ShowMsg("提示将会扣除本步骤1/4的分数，确定提示吗？", "确定", () => {
                                CloseWindow();
                                stepTemp.ShowStepTips();
                                if (isPracticeToggle.interactable)
                                {
                                    LockExaminePracticeMode(false);
                                }
                            });
                        });
                        stepTemp.myAutoExecuteBtn = stepRectTemp.Find("StatusPanels/AutoBtn").GetComponent<Button>(); 
                        stepTemp.myAutoExecuteBtn.onClick.AddListener(() =>
                        {
                            // The step only auto-runs after the dialog is confirmed, and the
                            // window is closed first so the run is visible.
                            MsgWinManager.Instance?.ShowMsg("自动执行将会扣除本步骤分数，确定吗？", "确定", () => {
                                CloseWindow();
                                stepTemp.AutoExecuteStep();
                            });
                        });
                        // The undo button is optional in the prefab, so myUndoBtn may stay null;
                        // every use of it checks for that.
                        var undoTran = stepRectTemp.Find("StatusPanels/UndoBtn");
                        if (undoTran != null)
                        {
                            stepTemp.myUndoBtn = undoTran.GetComponent<Button>();
                            stepTemp.myUndoBtn?.onClick.AddListener(() =>
                            {
                                // The step is undone before the window closes; the step callbacks
                                // above then refresh this row.
                                MsgWinManager.Instance?.ShowMsg("你确定撤销已经做出的操作吗？", "确定", () => {
                                    stepTemp.Undo();
                                    CloseWindow();
                                });
                            });
                        }

                        // Initial row state for a freshly built list: only an active step with a
                        // live trigger gets usable tips and auto-run buttons, and undo starts
                        // disabled for every unfinished step.
                        if (stepTemp.IsFinished)
                        {
                            statusImg.color = Color.green;
                        }
                        else
                        {
                            if (stepTemp.IsActiveStep && stepTemp.TrigerIsActive)
                            {
                                statusImg.color = Color.cyan;
                                stepTemp.myTipsBtn.interactable = true;
                                stepTemp.myAutoExecuteBtn.interactable = true;
                            }
                            else
                            {
                                statusImg.color = Color.white;
                                stepTemp.myTipsBtn.interactable = false;
                                stepTemp.myAutoExecuteBtn.interactable = false;
                            }
                            if (stepTemp.myUndoBtn != null)
                            {
                                stepTemp.myUndoBtn.interactable = false;
                            }
                        }
                    }
                    // A group with no steps has nothing to fold, so its fold button is disabled.
                    foldUnFoldBtn.interactable = true;
                }
                else
                {
                    foldUnFoldBtn.interactable = false;
                }
            }
            // The layout is refreshed a frame later, after the new rows exist and the old ones
            // have been destroyed.
            StartCoroutine(RefreshUpdateLayout());
        }

		/// <summary>
		/// Re-applies color and button state to every step; steps without a status image have no
		/// built row yet and are skipped.
		/// </summary>
		internal void UpdateStepsStatus()
        {
			foreach (var groupItem in commonMissionSrc.StepGroupList)
            {
                if (groupItem.steps != null && groupItem.steps.Length != 0)
                {
                    foreach (var stepTemp in groupItem.steps)
                    {
                        if (stepTemp.IsFinished)
                        {
                            if (stepTemp.statusImg != null)
                            {
                                stepTemp.statusImg.color = Color.green;
                                stepTemp.myTipsBtn.interactable = false;
                                stepTemp.myAutoExecuteBtn.interactable = false;
                                stepTemp.myUndoBtn?.interactable = false;
                                // Undo is offered only when the step has persistent undo listeners
                                // and the ordering rules in JudgeCanUndoStep allow it.
                                if (stepTemp.undoEvent.GetPersistentEventCount() > 0)
                                {
                                    if (JudgeCanUndoStep(stepTemp))
                                    {
                                        stepTemp.myUndoBtn?.interactable = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (stepTemp.statusImg != null)
                            {
                                if (stepTemp.IsActiveStep && stepTemp.TrigerIsActive)
                                {
                                    stepTemp.statusImg.color = Color.cyan;
                                }
                                else
                                {
                                    stepTemp.statusImg.color = Color.white;
                                }
                                stepTemp.myTipsBtn.interactable = !commonMissionSrc.IsExamine;//考核模式下就锁掉提示按钮
                                // Auto-run stays available for every unfinished step in both
                                // modes; only the tips button depends on the mode.
                                stepTemp.myAutoExecuteBtn.interactable = true;
                                stepTemp.myUndoBtn?.interactable = false;
                            }
                        }
                    }
                }
            }
		}

        /// <summary>
        /// Decides whether a finished step may be undone. With strict group order, the step's group
        /// must be the focused group, or the one before it while the current focus group is still
        /// at its initialization. Within an allowed group, strict step order defers to the group's
        /// CanUndoStep, and free order always allows it. Without strict group order only the
        /// in-group rule is used.
        /// </summary>
        private bool JudgeCanUndoStep(CommonStepBase _step)
        {
            bool rightState = false;
            if (commonMissionSrc.groupSortSeriously)
            {
                if (commonMissionSrc.IsFocusGroup(_step.MyGroup))
                {
                    if (_step.MyGroup.stepSortSeriously)
                    {
                        if (_step.MyGroup.CanUndoStep(_step))
                        {
                            rightState = true;
                        }
                    }
                    else
                    {
                        rightState = true;
                    }
                }
                else
                {
                    if (commonMissionSrc.IsPreFocusGroup(_step.MyGroup))
                    {
                        if (commonMissionSrc.IsCurFocusGroupInitialization())
                        {
                            if (_step.MyGroup.stepSortSeriously)
                            {
                                if (_step.MyGroup.CanUndoStep(_step))
                                {
                                    rightState = true;
                                }
                            }
                            else
                            {
                                rightState = true;
                            }
                        }
                    }
                }
            }
            else
            {
                if (_step.MyGroup.stepSortSeriously)
                {
                    if (_step.MyGroup.CanUndoStep(_step))
                    {
                        rightState = true;
                    }
                }
                else
                {
                    rightState = true;
                }
            }
            return rightState;
        }

		/// <summary>
		/// The steps page opens only after the mission has started (StatTimeTemp above zero);
		/// before that the window opens on whatever page is current.
		/// </summary>
		public void OpenStepsWindow()
        {
            if(commonMissionSrc.StatTimeTemp > 0)
            {
                OpenWindow(1);
                // OpenWindow(1) has already refreshed the page through ShowViewer; this second
                // refresh repeats the same update.
                UpdateStepsUI();
            }
            else
            {
                OpenWindow();
            }
        }


        /// <summary>
        /// Walks the source's flat step list and sets the tips buttons: off for finished steps, and
        /// off for unfinished steps in examine mode; UpdateStepsStatus then re-colors every row.
        /// </summary>
        private void UpdateStepsUI()
        {
            if(commonMissionSrc.stepsList != null)
            {
                for (int i = 0; i < commonMissionSrc.stepsList.Count; i++)
                {
                    if (commonMissionSrc.stepsList[i].IsFinished)//如果步骤已经完成
                    {
                        commonMissionSrc.stepsList[i].myTipsBtn.interactable = false;//锁掉提示按钮
                    }
                    else
                    {
                        commonMissionSrc.stepsList[i].myTipsBtn.interactable = !commonMissionSrc.IsExamine;//考核模式下就锁掉提示按钮
                    }
                }
                StartCoroutine(RefreshUpdateLayout());
            }
            UpdateStepsStatus();
        }

        /// <summary>
        /// The group's state is read from its first step row at child 1: if it is showing, all step
        /// rows are hidden, otherwise they are all shown. A group with only a title counts as open
        /// and is set to folded.
        /// </summary>
        private void FoldUnfoldGroupContent(RectTransform _taskRT, Image _image)
        {
            bool openIt = true;
            if (_taskRT.childCount > 1)
            {
                if (_taskRT.GetChild(1).gameObject.activeInHierarchy)
                {
                    openIt = false;
                }
                else
                {
                    openIt = true;
                }
            }
            else
            {
                openIt = false;
            }

            if (openIt)
            {
                // Starts at 1 so the title row at child 0 stays visible whether the group is
                // folded or not.
                for (int i = 1, count = _taskRT.childCount; i < count; i++)
                {
                    _taskRT.GetChild(i).gameObject.SetActive(true);
                }
                _image.sprite = unfoldSprite;
            }
            else
            {
                for (int i = 1, count = _taskRT.childCount; i < count; i++)
                {
                    _taskRT.GetChild(i).gameObject.SetActive(false);
                }
                _image.sprite = foldSprite;
            }
            StartCoroutine(RefreshUpdateLayout());
        }

        /// <summary>
        /// Waits one frame so rows added, removed or toggled this frame are in place before the
        /// layout is recomputed.
        /// </summary>
        private IEnumerator RefreshUpdateLayout()
        {
            yield return 0;
            allMissionUpdateLayout?.Refresh(true);
        }

        private void InitializeReportWin(bool canSubmitReport = true)
        {
            // Report header setup; the templates and labels must exist under reportContentTran,
            // because Find results are used without null checks.
            logoImg.sprite = SystemSetting.systemLogo;

            if (scrollRect == null)
            {
                scrollRect = transform.Find("ReportScrollView").GetComponent<ScrollRect>();
            }
            taskTextPrefab = reportContentTran.parent.Find("TaskText").GetComponent<RectTransform>();
            stepTextPrefab = reportContentTran.parent.Find("StepText").GetComponent<RectTransform>();
            dataLabel = reportContentTran.Find("DataLabel").GetComponent<RectTransform>();
            summaryLabel = reportContentTran.Find("SummaryLabel").GetComponent<RectTransform>();
            summaryInfo = reportContentTran.Find("SummaryInfo").GetComponent<RectTransform>();

            // The report service is looked up on this object or its parents; without one, every
            // report button is hidden at the end of this method.
            IReport ireport = transform.GetComponentInParent<IReport>();
            if (ireport != null)
            { 
                // Buttons are hidden while the download runs and shown again from its completion
                // callback. The scroll view is passed only on PC and WebGL, otherwise null.
                downloadReportBtn?.onClick.AddListener(() =>
                {
                    ShowBtns(false);
                    ireport?.DownloadSrcReport((CtrllerManager.instance.interactiveType == InteractiveType.PC || CtrllerManager.instance.interactiveType == InteractiveType.WebGL) && scrollRect != null ? scrollRect : null, () =>
                    {
                        ShowBtns(true);
                    });
                });

                if (submitDataBtn != null)
                {
                    // The button stays disabled unless an adapter that can take the data is there;
                    // the adapter checks enable it and add its click listener.
                    submitDataBtn.enabled = false;
                    if (canSubmitReport)
                    {
                        if (commonMissionSrc.stepsList != null && commonMissionSrc.stepsList.Count > 0)
                        {
                            if (SystemSetting.Instance != null)
                            {
                                var dsaTemp = SystemSetting.Instance.gameObject.GetComponent<DataServerAdapterBase>();
                                if (dsaTemp != null)
                                {
                                    if (dsaTemp is SmartEduAdapter && (dsaTemp as SmartEduAdapter).srcCompForSmartEdu != null ||
                                        (dsaTemp is IlabxAdapter && (dsaTemp as IlabxAdapter).srcCompForIlibx != null) ||
                                        (dsaTemp is IlabxtestAdapter && (dsaTemp as IlabxtestAdapter).srcCompForIlibx != null) ||
                                        (dsaTemp is ISVRAdapter))
                                    {
                                        submitDataBtn.enabled = true;
                                        submitDataBtn?.onClick.AddListener(() =>
                                        {
                                            ShowBtns(false);
                                            // Failure is logged and the buttons come back, so a
                                            // failed submit can be tried again.
                                            ireport.SubmitSrcOpData((CtrllerManager.instance.interactiveType == InteractiveType.PC || CtrllerManager.instance.interactiveType == InteractiveType.WebGL) && scrollRect != null ? scrollRect : null, () =>
                                            {
                                                ShowBtns(true);
                                            }, (string str) =>
                                            {
                                                Debug.Log("提交数据失败：" + str);
                                                ShowBtns(true);
                                            });
                                        });
                                    }
                                }
                            }
                        }
                    }
                }

                // The external-server buttons are offered only when SystemSetting has no request
                // URL root; with one set, or with no SystemSetting, both stay hidden.
                if (SystemSetting.Instance != null && string.IsNullOrEmpty(SystemSetting.Instance.extServerRequestUrlRoot))
                {
                    if (submitToSmartBtn != null)
                    {
                        submitToSmartBtn.gameObject.SetActive(false);
                        if (canSubmitReport && commonMissionSrc.stepsList != null && commonMissionSrc.stepsList.Count > 0)
                        {
                            // The config reader is searched from this window's parent downward;
                            // the button is shown only if it has smartedu server info.
                            IGetSrcInfoForExtDataServerFromConfigXML iGetSrcConfigInfo = transform.parent.GetComponentInChildren<IGetSrcInfoForExtDataServerFromConfigXML>();
                            if (iGetSrcConfigInfo != null)
                            {
                                if (iGetSrcConfigInfo.HaveExtDataServerInfo("smartedu"))
                                {
                                    canShowSubmitToSmartBtn = true;
                                    submitToSmartBtn.gameObject.SetActive(true);
                                    submitToSmartBtn?.onClick.AddListener(() =>
                                    {
                                        ShowBtns(false);
                                        // Switches SystemSetting to the SmartEdu server, asks it
                                        // by message to set up the matching adapter, reloads
                                        // source info from the config, then waits for login before
                                        // submitting.
                                        SystemSetting.Instance.extServer = ExtServer.SmartEdu;
                                        SystemSetting.Instance.curExtServerName = "国家智慧教育公共服务平台";
                                        SystemSetting.Instance.SendMessage("InitializeDataServerAdapter", "smartedu");

                                        IGetSrcInfoForExtDataServerFromConfigXML iGetSrcConfigInfoTemp = transform.parent.GetComponentInChildren<IGetSrcInfoForExtDataServerFromConfigXML>();
                                        if (iGetSrcConfigInfoTemp != null)
                                        {
                                            iGetSrcConfigInfoTemp.GetSrcInfoForExtDataServerFromConfigXML();
                                        }
                                        StartCoroutine(WaitFinishingLoginToSubmitData(ireport, () =>
                                        {
                                            ShowBtns(true);
                                        }, (string str) =>
                                        {
                                            Debug.Log("提交数据失败：" + str);
                                            ShowBtns(true);
                                        }));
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
                            Debug.Log("canSubmitReport为false或者commonMissionSrc.stepsList为空");
                        }
                    }
                    else
                    {
                        Debug.Log("submitToSmartBtn为空");
                    }

                    if (submitToILabxBtn != null)
                    {
                        submitToILabxBtn.gameObject.SetActive(false);
                        if (canSubmitReport && commonMissionSrc.stepsList != null && commonMissionSrc.stepsList.Count > 0)
                        {
                            IGetSrcInfoForExtDataServerFromConfigXML iGetSrcConfigInfo = transform.parent.GetComponentInChildren<IGetSrcInfoForExtDataServerFromConfigXML>();
                            if (iGetSrcConfigInfo != null)
                            {
                                if (iGetSrcConfigInfo.HaveExtDataServerInfo("ilabx"))
                                {
                                    canShowSubmitToILabxBtn = true;
                                    submitToILabxBtn.gameObject.SetActive(true);
                                    // Unlike the SmartEdu button, this one does not hide the
                                    // buttons first; they are hidden only when the coroutine
                                    // reaches the submit step.
                                    submitToILabxBtn?.onClick.AddListener(() =>
                                    {
                                        SystemSetting.Instance.extServer = ExtServer.Ilabx;
                                        SystemSetting.Instance.curExtServerName = "国家虚拟仿真实验教学课程共享平台";
                                        SystemSetting.Instance.SendMessage("InitializeDataServerAdapter", "ilab");

                                        IGetSrcInfoForExtDataServerFromConfigXML iGetSrcConfigInfoTemp = transform.parent.GetComponentInChildren<IGetSrcInfoForExtDataServerFromConfigXML>();
                                        if (iGetSrcConfigInfoTemp != null)
                                        {
                                            iGetSrcConfigInfoTemp.GetSrcInfoForExtDataServerFromConfigXML();
                                        }
                                        StartCoroutine(WaitFinishingLoginToSubmitData(ireport, () =>
                                        {
                                            ShowBtns(true);
                                        }, (string str) =>
                                        {
                                            Debug.Log("提交数据失败：" + str);
                                            ShowBtns(true);
                                        }));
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
                            Debug.Log("canSubmitReport为false或者commonMissionSrc.stepsList为空");
                        }
                    }
                    else
                    {
                        Debug.Log("submitToILabxBtn为空");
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
        /// Waits a frame so the adapter set up by SendMessage can appear. It then polls every frame
        /// for the adapter that matches the selected server, keeps polling while the server is None
        /// or the component is missing, waits for haveLogined, and only then submits.
        /// </summary>
        private IEnumerator WaitFinishingLoginToSubmitData(IReport iReport, System.Action doneAction = null, System.Action<string> failedAction = null)
        {
            Debug.Log("开始等待完成登录");
            yield return 0;

            DataServerAdapterBase dsab = null;
            while(dsab == null)
            {
                switch (SystemSetting.Instance.extServer)
                {
                    case ExtServer.None:
                        dsab = null;
                        break;
                    case ExtServer.Ilabx:
                        dsab = SystemSetting.Instance.gameObject.GetComponent<IlabxAdapter>();
                        break;
                    case ExtServer.Apv:
                        dsab = SystemSetting.Instance.gameObject.GetComponent<TFStaticAdapter>();
                        break;
                    case ExtServer.ISVR:
                        dsab = SystemSetting.Instance.gameObject.GetComponent<ISVRAdapter>();
                        break;
                    case ExtServer.SmartEdu:
                        dsab = SystemSetting.Instance.gameObject.GetComponent<SmartEduAdapter>();
                        break;
                    case ExtServer.Ilabxtest:
                        dsab = SystemSetting.Instance.gameObject.GetComponent<IlabxtestAdapter>();
                        break;
                    default:
                        break;
                }
                yield return 0;
            }

            while (!dsab.haveLogined)
            {
                yield return 0;
            }

            // Buttons are hidden right before submitting; doneAction or failedAction shows them
            // again.
            ShowBtns(false);
            iReport.SubmitSrcOpData((CtrllerManager.instance.interactiveType == InteractiveType.PC || CtrllerManager.instance.interactiveType == InteractiveType.WebGL) && scrollRect != null ? scrollRect : null, doneAction, failedAction);
        }

        /// <summary>
        /// The download and data buttons follow the visible argument directly, while the two
        /// external-server buttons do so only if InitializeReportWin allowed them to be shown.
        /// </summary>
        private void ShowBtns(bool visible)
        {
            if (downloadReportBtn != null)
                downloadReportBtn.gameObject.SetActive(visible);
            if (submitDataBtn != null)
                submitDataBtn.gameObject.SetActive(visible);
            if (submitToSmartBtn != null && canShowSubmitToSmartBtn)
                submitToSmartBtn.gameObject.SetActive(visible);
            if (submitToILabxBtn != null && canShowSubmitToILabxBtn)
                submitToILabxBtn.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Like OpenStepsWindow, the report opens only after the mission has started;
        /// UpdateReportUI then rebuilds the rows a second time after ShowViewer already did.
        /// </summary>
        public void OpenReportWindow()
        {
            if (commonMissionSrc.StatTimeTemp > 0)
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
        /// Rebuilds the report from scratch: old generated rows are removed, then a task row per
        /// group with its step rows, then the data rows after dataLabel, and finally the summary at
        /// the bottom.
        /// </summary>
        private void UpdateReportUI()
        {
            titleText.text = "【学习报告】" + commonMissionSrc.nameOfMission;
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
            missionText.text = commonMissionSrc.missionDescription;

            // Generated rows are recognised by their task, step and data name prefixes, which
            // match the names given below, so the fixed template children are left alone. Destroy
            // is deferred, so the child count does not drop during the loop.
            if(reportContentTran.childCount > 8)
            {
                for (int i = 5; i < reportContentTran.childCount; i++)
                {
                    Transform tranTemp = reportContentTran.GetChild(i);
                    if (tranTemp.name.StartsWith("task"))
                    {
                        Destroy(tranTemp.gameObject);
                    }
                    else if (tranTemp.name.StartsWith("step"))
                    {
                        Destroy(tranTemp.gameObject);
                    }
                    else if (tranTemp.name.StartsWith("data"))
                    {
                        Destroy(tranTemp.gameObject);
                    }
                }
            }

            for (int iGroup = 0, groupCount = commonMissionSrc.StepGroupList.Count; iGroup < groupCount; iGroup++)
            {
                CommonStepGroup stepGroupTemp = commonMissionSrc.StepGroupList[iGroup];

                RectTransform taskRT = Instantiate<RectTransform>(taskTextPrefab, reportContentTran);
                taskRT.name = "task" + iGroup;
                // Groups are numbered from 1 in the stage label, and step rows reuse that number,
                // so the second step of the first group reads 1.2.
                taskRT.GetComponent<Text>().text = "【阶段" +  (iGroup+1).ToString() + "】" + stepGroupTemp.groupName;
                int iTaskName = iGroup + 1;
                for (int iStep = 0, stepCount = stepGroupTemp.steps.Length; iStep < stepCount; iStep++)
                {
                    RectTransform stepRT = Instantiate<RectTransform>(stepTextPrefab, reportContentTran);
                    stepRT.name = "step" + iGroup + "_" + iStep;
                    Text stepText = stepRT.GetComponent<Text>();

                    CommonStepBase commonStepTemp = stepGroupTemp.steps[iStep];
                    // With an operation record, its evaluation and scoring model are appended
                    // after the dash; without one, the row ends at the dash.
                    if (commonStepTemp.srcOpStep != null)
                        stepText.text = "【" + iTaskName.ToString() + "." + (iStep+1) + "】" + commonStepTemp.stepName + "——" + commonStepTemp.srcOpStep.evaluation + commonStepTemp.srcOpStep.scoringModel;
                    else
                    {
                        stepText.text = "【" + iTaskName.ToString() + "." + (iStep + 1) + "】" + commonStepTemp.stepName + "——";
                    }

                    // Steps scoring under 60% are shown in red; 0.55 is red, while exactly 0.6
                    // keeps the template color.
                    if (commonStepTemp.percentScoreOfStepPercent < 0.6f)
                    {
                        stepText.color = Color.red; 
                    }

                }
            }

            // The data label is moved to the end, so the data rows instantiated next follow it and
            // come after all the step rows.
            dataLabel.SetAsLastSibling();
            for (int i = 0, count = commonMissionSrc.commonDatumsList.Count; i < count; i++)
            {
                CommonDatum commonDatumTemp = commonMissionSrc.commonDatumsList[i];

                // Data rows reuse the task text template and show the measured value, the
                // reference value and the operation record.
                RectTransform dataRT = Instantiate<RectTransform>(taskTextPrefab, reportContentTran);
                dataRT.name = "data" + i;
                dataRT.GetComponent<Text>().text = "【" + commonDatumTemp.showName + "】" + commonDatumTemp.GetValueString() + "（参考：" + commonDatumTemp.GetRightValueString() + "）；" + commonDatumTemp.OperationRecord + "）；";
            }

            summaryLabel.SetAsLastSibling();
            summaryInfo.SetAsLastSibling();
            // Integer math truncates: 7 of 9 steps gives 700 / 9 = 77, shown as 77%.
            completionRateText.text = (commonMissionSrc.HaveFinishedStepsCount * 100 / commonMissionSrc.StepsCount).ToString() + "%";
            scoreText.text = commonMissionSrc.Score.ToString();
            dateText.text = System.DateTime.Now.ToShortDateString();

            updateLayout?.Refresh(true);
        }

		/// <summary>
		/// Opens the window and switches to the given page: 0 status, 1 steps, anything else the
		/// report.
		/// </summary>
		public void OpenWindow(int winNum = 0)
		{
			OpenWindow();
			ShowViewer(winNum);
		}

		/// <summary>
		/// Every toggle and page is set, so exactly the chosen one is on. SetIsOnWithoutNotify
		/// keeps the toggle listeners from Start from calling back into this method.
		/// </summary>
		private void ShowViewer(int winNum)
		{
			for (int counter = 0; counter < titleToggles.Length; counter++)
			{
				titleToggles[counter].SetIsOnWithoutNotify(counter == winNum);
			}
			for (int counter = 0; counter < mainViewsTran.Length; counter++)
			{
				mainViewsTran[counter].gameObject.SetActive(counter == winNum);
			}
			switch (winNum)
			{
				case 0:
					UpdateMissionStatusUI();
					break;
				case 1:
					UpdateStepsUI();
					break;
				// Any number other than 0 or 1 ends up here, so a negative or too large index
				// still rebuilds the report.
				default:
					UpdateReportUI();
					break;
			}
		}


		/// <summary>
		/// Only hides the tab and its page; the objects stay in place and nothing is destroyed.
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
		/// Activates the object and fades it in over 0.3 s; input is enabled only once the fade
		/// completes, so clicks during the fade go through to what is behind it.
		/// </summary>
		public void OpenWindow()
		{
            gameObject.SetActive(true);
            myCanvasGroup.DOFade(1.0f, 0.3f).onComplete = () =>
            {
                myCanvasGroup.interactable = true;
                myCanvasGroup.blocksRaycasts = true;
            };

            // Step states are refreshed on every open, so rows show progress made while the window
            // was closed.
            UpdateStepsStatus();
        }

        /// <summary>
        /// Fades out over 0.3 s and then blocks input; the object stays active, so Update keeps
        /// positioning and refreshing it until alpha reaches zero.
        /// </summary>
        public void CloseWindow()
        {
            myCanvasGroup.DOFade(0, 0.3f).onComplete = () =>
            {
                myCanvasGroup.interactable = false;
                myCanvasGroup.blocksRaycasts = false;
            };
        }
    }
}
