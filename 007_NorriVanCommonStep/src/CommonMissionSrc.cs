/*
 * Holds one mission's step groups, steps, data items and UI viewers, and tracks its progress,
 * group order and score. Awake gathers the child groups and steps, registers data items by id and
 * shares 100 points among the steps; Start then opens either every group or only the first when
 * strict group order is set. OverrideSrcInfo can rewrite texts, scores and actor names from an XML
 * node matched by transform path, then reruns the score split. After InitializeUI builds the
 * viewers, steps report finishing, undo and focus back here, which moves the progress value, the
 * current group and the finished state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Xml;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 任务源，保存了任务包/任务中所使用的图片文字等数据和相关功能
    /// </summary>
    public class CommonMissionSrc : MonoBehaviour, NorriVan.ICommonMissionSrc
    {
        /// <summary>
        /// Besides naming the mission, this becomes the group name of the group Awake adds when the
        /// object has no child step groups.
        /// </summary>
        [Header("任务名称")]
        public string nameOfMission = "";

        /// <summary>
        /// Filled once in Awake in hierarchy order; that order is the unlock order used by
        /// groupSortSeriously and curFocusGroupNum.
        /// </summary>
        internal List<CommonStepGroup> StepGroupList { get; private set; } = new List<CommonStepGroup>();
        /// <summary>
        /// Every step under this object, across all groups, in hierarchy order; StepsCount is taken
        /// from its length in Awake, so steps added later are not counted.
        /// </summary>
        internal List<CommonStepBase> stepsList = new List<CommonStepBase>();
        // Score each step held before InitializeStepScore gave it a share.
        private Dictionary<CommonStepBase, float> autoScoreBackup = new Dictionary<CommonStepBase, float>();
        /// <summary>
        /// 任务显示控制器
        /// </summary>
        internal CommonStepsViewer myCommonStepViewer;


        /// <summary>
        /// Set only by InitializeUI, like myCommonStepViewer; Destroy and FinishMission use these
        /// viewers, so they need InitializeUI to have run first.
        /// </summary>
        internal CommonTrigger2DViewer trigger2DViewer;

        /// <summary>
        /// 任务概念图 
        /// </summary>
        [TooltipAttribute("任务概念图")]
        public Texture2D missionImage;

        /// <summary>
        /// 任务要求的文字描述
        /// </summary>
        [TooltipAttribute("任务要求文字描述")]
        [TextArea(5, 15)]
        public string missionDescription;

        /// <summary>
        /// Fraction of finished steps from 0 to 1, recomputed from HaveFinishedStepsCount on every
        /// finish or undo and forced to 1 by FinishMission.
        /// </summary>
        float progressValue;
        public float ProgressValue { get => progressValue; }

        /// <summary>
        /// 任务的完成得分
        /// </summary>
        internal float score { get; set; }
        /// <summary>
        /// 完成的得分
        /// </summary>
        public float Score { get => Mathf.RoundToInt(score * 10)/10f; } 

        // 任务过程记录用数据 //
        public float PastTime { get; private set; }
        /// <summary>
        /// Time.time at which timing began; while it is above zero Update keeps PastTime equal to
        /// the time since then, and zero or less leaves PastTime frozen.
        /// </summary>
        internal float StatTimeTemp { get; set; }
        /// <summary>
        /// 任务所有的步骤的数量
        /// </summary>
        public int StepsCount { get; protected set; } = 0;

        /// <summary>
        /// Changed only through FocusStep, which also fires the previous step's unfocusingEvent.
        /// </summary>
        internal CommonStepBase CurFocusStep { get; private set; }
        /// <summary>
        /// Unlike the float timers here, this holds a long stamp from GeneralUtility, reset at the
        /// end of each UpdateFinishingStep.
        /// </summary>
        internal long startStampNextStep { get; set; }//每次交互结束后重新计时
        public int HaveFinishedStepsCount { get; set; } = 0;
        public bool FinishedAll { get; protected set; } = false;
        public float TotalUsedTime { get; protected set; }
        internal bool Started { get; private set; }
        public bool IsExamine { get; protected set; }


        #region 步骤交互顺序相关的参数

        /// <summary>
        /// 步骤组是否严格按照步骤执行，勾选则每个步骤组中所有步骤都交互完毕，下一个组才会解锁。
        /// </summary>
        [Header("步骤组是否严格按照步骤执行，勾选则每个步骤组中所有步骤都交互完毕，下一个组才会解锁。")]
        public bool groupSortSeriously;
        /// <summary>
        /// Index in StepGroupList of the group that is open under strict order; it can reach
        /// StepGroupList.Count once the last group is done, so every use checks the range first.
        /// </summary>
        int curFocusGroupNum = 0;

        #endregion

        #region 生命周期事件相关的参数
        /// <summary>
        /// Invoked once from Start, after group activation has been set, so listeners see the
        /// opened and locked groups.
        /// </summary>
        [Header("整个资源启动初始化想要执行的事件")]
        /// <summary>
        /// 整个资源启动初始化想要执行的事件
        /// </summary>
        public UnityEvent initializingEvent;
        /// <summary>
        /// 任务正式开始是想要执行的事件
        /// </summary>
        [Header("点击任务正式开始是执行的事件")]
        public UnityEvent missionStartingEvent;
        #endregion

        #region 参数

        /// <summary>
        /// When set, InitializeUI may place both viewers inside this world-space canvas instead of
        /// under the uiParent it is given.
        /// </summary>
        [Header("步骤查看和选择题等需要直接设置在场景中的情况下，在场景中设置好Canvas，设为WorldSpace模式，调成1920*1080，在场景中摆好位置")]
        public Canvas stepViewerRefCanvas;
        /// <summary>
        /// With this off, the reference canvas is used only when CtrllerManager reports a
        /// stereoscopic screen; otherwise the viewers go under uiParent.
        /// </summary>
        [Header("勾选的话StepViewer会始终生成在stepViewerRefCanvas里，不勾选的话,仅仅在键鼠立体设备的情况下显示在stepViewerRefCanvas画布中")]
        public bool viewerWillBeInRefCanvasAllways;

        #endregion
        #region 任务数据

        /// <summary>
        /// 有具体的子任务步骤
        /// </summary>
        public bool HaveSteps()
        {
            // Lets callers tell a mission that only shows data apart from one with steps to do.
            return stepsList != null && stepsList.Count > 0;
        }
        #endregion


        #region 生命周期
        /// <summary>
        /// Collects groups, steps and data here rather than in Start so that the lists, StepsCount
        /// and the score split are ready before Start and before any other object's Start reads
        /// them.
        /// </summary>
        private void Awake()
        {
            // 初始化数据 //
            // 组件初始化 //
            CommonStepGroup[] stepGroups = GetComponentsInChildren<CommonStepGroup>();
            // A mission with steps but no groups still needs one group for the ordering and
            // completion checks, so a group is added to this very object.
            if (stepGroups == null || stepGroups.Length == 0)
            {
                CommonStepGroup tempGroup = gameObject.AddComponent<CommonStepGroup>();
                tempGroup.groupName = nameOfMission;
                StepGroupList.Add(tempGroup);
            }
            else
            {
                StepGroupList.AddRange(stepGroups);
            }

            // Unity's default call skips components on inactive children, so steps under disabled
            // objects are left out of stepsList and StepsCount.
            CommonStepBase[] steps_ = GetComponentsInChildren<CommonStepBase>();
            stepsList.AddRange(steps_);

            StepsCount = stepsList.Count;

            for (int i = 0; i < StepsCount; i++)
            {
                // Done after every step is collected and before the scores are set, once per step.
                stepsList[i].SetTargetStepForTrigger();
            }

            // Data items are registered before the score split; the two do not depend on each
            // other.
            InitializeData();

            InitializeStepScore();
        }

        /// <summary>
        /// Gives each step a share of 100 points. Only positive fullScoreOfStep values count toward
        /// the total and toward lineCount, and the original value of each changed step is stored in
        /// autoScoreBackup once, so later reruns can restore it.
        /// </summary>
        public void InitializeStepScore()
        {
            if (StepsCount == 0)
            {
                Debug.Log("任务没有具体的子任务步骤");
                return;
            }

            // totalScore sums the fixed scores and lineCount counts the steps that have one; the
            // branch below is chosen from these two.
            float totalScore = 0;
            int lineCount = 0;
            for (int i = 0; i < StepsCount; i++)
            {
                if (stepsList[i].fullScoreOfStep > 0)
                {
                    totalScore += stepsList[i].fullScoreOfStep;
                    lineCount++;
                }
            }

            float averageScore = 0;
            
            //计算是否每一步都有指定的得分，并且都相加等于小于100，如果正是如此，那么就直接按照步骤指定的得分分配。
            if(totalScore > 100)
            {
                // Fixed scores over 100 are all replaced: with 3 steps each gets RoundToInt(100 /
                // 3 * 1000) / 1000 = 33.333, whatever they held.
                averageScore = Mathf.RoundToInt(100f / stepsList.Count * 1000) / 1000f;
                for (int i = 0; i < stepsList.Count; i++)
                {
                    // ContainsKey keeps the first stored value, so a second run does not back up a
                    // share this method set itself.
                    if (!autoScoreBackup.ContainsKey(stepsList[i]))
                        autoScoreBackup.Add(stepsList[i], stepsList[i].fullScoreOfStep);
                    stepsList[i].SetFullScoreOfStep(averageScore);
                }
            }
            else if (StepsCount > lineCount)
            {
                // Example: 4 steps with 30, 20, 0, 0 give total 50 and lineCount 2, so each 0 step
                // gets (100 - 50) / 2 = 25. When every step has a positive score totaling 100 or
                // less, neither branch runs and the fixed scores stay even if they add up to under
                // 100.
                averageScore = Mathf.RoundToInt((100 - totalScore) / (stepsList.Count - lineCount) * 1000)/1000f;
                for (int i = 0; i < stepsList.Count; i++)
                {
                    // Only steps at exactly 0 get the share; a negative score is excluded from the
                    // total but is also not replaced.
                    if(stepsList[i].fullScoreOfStep == 0)
                    {
                        if (!autoScoreBackup.ContainsKey(stepsList[i]))
                            autoScoreBackup.Add(stepsList[i], 0);
                        stepsList[i].SetFullScoreOfStep(averageScore);
                    }
                }
            }
        }

        /// <summary>
        /// Runs after every Awake, so StepGroupList is already filled when the groups are opened or
        /// closed here.
        /// </summary>
        private void Start()
        {
             Debug.Log("设置组的状态顺序");

            // In strict order only the first group is opened; UpdateFinishingStep opens the others
            // one by one as each group is finished.
            if (groupSortSeriously)
            {
                if (StepGroupList.Count > 0)
                {
                    StepGroupList[0].SetGroupActive(true);
                }

                for (int i = 1; i < StepGroupList.Count; i++)
                {
                    StepGroupList[i].SetGroupActive(false);
                }
            }
            else
            {
                for (int i = 0; i < StepGroupList.Count; i++)
                {
                    StepGroupList[i].SetGroupActive(true);
                }
            }

            #region 任务前期正式开始前的初始化
            if (initializingEvent != null)
                initializingEvent.Invoke();
            #endregion
        }


        /// <summary>
        /// 开始任务
        /// </summary>
        public void StartMission()
        {
            // Nothing else happens on start here; what starting a mission means is entirely up to
            // the listeners of missionStartingEvent.
            if (missionStartingEvent != null)
                missionStartingEvent.Invoke();
        }
        #endregion

        #region 复写
        //另外一种直接通过xml文件向CommonMissionSrc中添加组件、设置参数的方式
        public void OverrideSrcInfo(XmlNode xn = null)
        {
            // Null is the default argument and means no override, leaving all Inspector values as
            // they are.
            if (xn == null)
            {
                Debug.Log("无外部复写信息。");
                return;
            }

            // The node must be an element; the attribute calls below are made on the cast result.
            XmlElement xe = xn as XmlElement;

            if (xe.HasAttribute("nameOfMission"))
            {
                nameOfMission = xe.GetAttribute("nameOfMission");
            }

            if (xe.HasAttribute("missionDescription"))
            {
                missionDescription = xe.GetAttribute("missionDescription");
            }

            // Groups are looked up again here instead of using StepGroupList, so a group added in
            // Awake to this object is matched by its own transform name too.
            CommonStepGroup[] stepGroups = GetComponentsInChildren<CommonStepGroup>();

            foreach (CommonStepGroup group in stepGroups)
            {
                // Groups are matched by an XPath on the tranPath attribute, built as
                // "StepGroupContent/" plus the group's transform name, so two groups with the same
                // name both get the first matching node.
                XmlElement xle_GroupNode = xe.SelectSingleNode("stepGroup[@tranPath='StepGroupContent/" + group.transform.name + "']") as XmlElement;
                // A group node without a groupName attribute is skipped whole, including all of
                // its step nodes.
                if (xle_GroupNode != null && xle_GroupNode.HasAttribute("groupName"))
                {
                    group.groupName = xle_GroupNode.GetAttribute("groupName");

                    CommonStepBase[] stepList = group.GetComponentsInChildren<CommonStepBase>();
                    foreach (CommonStepBase step in stepList)
                    {
                        if (step == null)
                            continue;

                        // Each step's path adds its own transform name under the group's, for
                        // example StepGroupContent/G1/S2, again matched by name only.
                        XmlNode xle_StepNode = xle_GroupNode.SelectSingleNode("step[@tranPath='StepGroupContent/" + group.transform.name + "/" + step.transform.name + "']");
                        if (xle_StepNode != null)
                        {
                            XmlElement xle = xle_StepNode as XmlElement;

                            if (xle.HasAttribute("stepName"))
                            {
                                step.stepName = xle.GetAttribute("stepName");
                            }
                            if (xle.HasAttribute("tipsContent"))
                            {
                                step.tipsContent = xle.GetAttribute("tipsContent");
                            }
                            if (xle.HasAttribute("expectTime"))
                            {
                                // int.Parse and float.Parse throw a FormatException on text they
                                // cannot read, which ends the override at that point; float.Parse
                                // follows the current culture's decimal separator.
                                int _expectTime = int.Parse(xle.GetAttribute("expectTime"));
                                step.expectTime = _expectTime;
                            }
                            if (xle.HasAttribute("fullScoreOfStep"))
                            {
                                float _fullScoreOfStep = float.Parse(xle.GetAttribute("fullScoreOfStep"));
                                // Removing the backup before the new score is set stops the
                                // restore loop at the end of this method from overwriting the XML
                                // value with the old one.
                                autoScoreBackup.Remove(step);
                                step.SetFullScoreOfStep(_fullScoreOfStep);
                            }

                            if (step is Common2DChoosingStep)
                            {
                                Common2DChoosingStep tt = step as Common2DChoosingStep;
                                if (xle.HasAttribute("titleStr"))
                                {
                                    tt.titleStr = xle.GetAttribute("titleStr");
                                }
                                if (xle.HasAttribute("analysisStr"))
                                {
                                    tt.analysisStr = xle.GetAttribute("analysisStr");
                                }

                                // Options are matched by position, and only when the XML gives
                                // exactly as many option nodes as the step has options; any other
                                // count leaves all options untouched.
                                var optionList = xle_StepNode.SelectNodes("option");
                                if (optionList.Count == tt.choosable2DTriggerOptionInfos.Length)
                                {
                                    for (int j = 0; j < tt.choosable2DTriggerOptionInfos.Length; j++)
                                    {
                                        XmlElement xle_ = optionList[j] as XmlElement;
                                        if (xle_.HasAttribute("optionText"))
                                        {
                                            tt.choosable2DTriggerOptionInfos[j].optionText = xle_.GetAttribute("optionText");
                                        }
                                        if (xle_.HasAttribute("isAnswer"))
                                        {
                                            // isAnswer is true only for the text "true" in any
                                            // letter case; any other text sets it to false.
                                            tt.choosable2DTriggerOptionInfos[j].isAnswer = xle_.GetAttribute("isAnswer").ToLower() == "true";
                                        }
                                    }
                                }
                            }
                            else if (step is Common3DChoosingStep)
                            {
                                Common3DChoosingStep tt = step as Common3DChoosingStep;
                                if (xle.HasAttribute("titleStr"))
                                {
                                    tt.titleStr = xle.GetAttribute("titleStr");
                                }
                                if (xle.HasAttribute("analysisStr"))
                                {
                                    tt.analysisStr = xle.GetAttribute("analysisStr");
                                }
                                var optionList = xle_StepNode.SelectNodes("option");
                                // Same position and count rule as for the 2D choosing step,
                                // applied to its option array.
                                if (optionList.Count == tt.choosableTriggerOptionInfos.Length)
                                {
                                    for (int j = 0; j < tt.choosableTriggerOptionInfos.Length; j++)
                                    {
                                        XmlElement xle_ = optionList[j] as XmlElement;
                                        if (xle_.HasAttribute("optionText"))
                                        {
                                            tt.choosableTriggerOptionInfos[j].optionText = xle_.GetAttribute("optionText");
                                        }
                                        if (xle_.HasAttribute("isAnswer"))
                                        {
                                            tt.choosableTriggerOptionInfos[j].isAnswer = xle_.GetAttribute("isAnswer").ToLower() == "true";
                                        }
                                    }
                                }
                            }


                        }

                    }
                }

            }

            // Triggers, tools and data items are found by transform.Find, so their tranPath is a
            // path relative to this object and not the group-prefixed path used for steps.
            var stepTriggerList = xe.SelectNodes("stepTrigger");

            for (int i = 0; i < stepTriggerList.Count; i++)
            {
                XmlElement xle_tri = stepTriggerList[i] as XmlElement;
                if (xle_tri.HasAttribute("tranPath"))
                {
                    string _tranPath = xle_tri.GetAttribute("tranPath");
                    Transform _tr = transform.Find(_tranPath);
                    if (_tr != null)
                    {
                        CommonStepTrigger _obj = _tr.GetComponent<CommonStepTrigger>();
                        if (_obj != null)
                        {
                            if (xle_tri.HasAttribute("actorName"))
                            {
                                _obj.actorName = xle_tri.GetAttribute("actorName");
                            }
                            if(_obj is CommonSelectableStepTrigger)
                            {
                                // Wrong-option paths are also resolved from this object, not from
                                // the trigger they belong to.
                                var wrongOptionList = xle_tri.SelectNodes("wrongOption");
                                for (int j = 0; j < wrongOptionList.Count; j++)
                                {
                                    XmlElement xle_wrongOp = wrongOptionList[j] as XmlElement;
                                    if (xle_wrongOp.HasAttribute("tranPath"))
                                    {
                                        Transform _optionTran = transform.Find(xle_wrongOp.GetAttribute("tranPath"));
                                        if (_optionTran != null)
                                        {
                                            CommonSelectableStepTriggerWrongOption _triggerObj = _optionTran.GetComponent<CommonSelectableStepTriggerWrongOption>();
                                            if (_triggerObj != null)
                                            {
                                                if (xle_wrongOp.HasAttribute("actorName"))
                                                {
                                                    _triggerObj.actorName = xle_wrongOp.GetAttribute("actorName");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if(_obj is CommonSetParaStepTrigger)
                            {
                                // Parameter options use the same path lookup and change only
                                // actorName.
                                var paraOptionList = xle_tri.SelectNodes("paraOption");
                                for (int j = 0; j < paraOptionList.Count; j++)
                                {
                                    XmlElement xle_paraOp = paraOptionList[j] as XmlElement;
                                    if (xle_paraOp.HasAttribute("tranPath"))
                                    {
                                        Transform _optionTran = transform.Find(xle_paraOp.GetAttribute("tranPath"));
                                        if (_optionTran != null)
                                        {
                                            CommonSetParaStepTriggerOption _triggerObj = _optionTran.GetComponent<CommonSetParaStepTriggerOption>();
                                            if (_triggerObj != null)
                                            {
                                                if (xle_paraOp.HasAttribute("actorName"))
                                                {
                                                    _triggerObj.actorName = xle_paraOp.GetAttribute("actorName");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Tool nodes change only the actorName of the CommonTool found at the path; paths that
            // find no object or no tool are skipped without a message.
            var toolList = xe.SelectNodes("tool");

            for (int i = 0; i < toolList.Count; i++)
            {
                XmlElement xle_tri = toolList[i] as XmlElement;
                if (xle_tri.HasAttribute("tranPath"))
                {
                    string _tranPath = xle_tri.GetAttribute("tranPath");
                    Transform _tr = transform.Find(_tranPath);
                    if (_tr != null)
                    {
                        CommonTool _obj = _tr.GetComponent<CommonTool>();
                        if (_obj != null)
                        {
                            if (xle_tri.HasAttribute("actorName"))
                            {
                                _obj.actorName = xle_tri.GetAttribute("actorName");
                            }
                        }
                    }
                }
            }

            // Data nodes change only showName; a datum's id, and so its key in dicIDtoCommonDatum,
            // stays as it was.
            var datums = xe.SelectNodes("datum");

            for (int i = 0; i < datums.Count; i++)
            {
                XmlElement xle_tri = datums[i] as XmlElement;
                if (xle_tri.HasAttribute("tranPath"))
                {
                    string _tranPath = xle_tri.GetAttribute("tranPath");
                    Transform _tr = transform.Find(_tranPath);
                    if (_tr != null)
                    {
                        CommonDatum _obj = _tr.GetComponent<CommonDatum>();
                        if (_obj != null)
                        {
                            if (xle_tri.HasAttribute("showName"))
                            {
                                _obj.showName = xle_tri.GetAttribute("showName");
                            }
                        }
                    }
                }
            }

            // Scores are recomputed because the XML may have set new fullScoreOfStep values on
            // some steps. Shares given earlier are undone first.
            foreach (KeyValuePair<CommonStepBase, float> kv in autoScoreBackup)
            {
                // Example: a step filled in with 25 goes back to 0, while a step whose score the
                // XML set is no longer in the backup and keeps the XML value, so the split below
                // starts from the right inputs.
                kv.Key.SetFullScoreOfStep(kv.Value);
            }
            autoScoreBackup.Clear();
            InitializeStepScore();

        }

        /// <summary>
        /// 添加初始化数据检测
        /// </summary>
        public void AddSrcOpDataContainer()
        {
            // Each call adds another CommonOpDataContainer component; nothing here checks for one
            // already present.
            gameObject.AddComponent<CommonOpDataContainer>();
        }

        #endregion

        #region 任务窗口和UI
        /// <summary>
        /// 根据传入的参数ui父物体是否为空决定是在场景中初始化还是在画布下初始化，返回实例化出来的GameObject，方便进一步的拓展
        /// </summary>
        public GameObject InitializeUI(RectTransform uiParent = null, bool canSubmitReport = true)
        {
            // The two viewers always take the same placement path; only the choice of parent and
            // position differs between the branches.
            RectTransform stepsViewerRT;
            RectTransform trigger2DViewerRT;

            if (stepViewerRefCanvas != null)
            {
                // This branch and the next are the same; the flag just skips the stereoscopic
                // check.
                if(viewerWillBeInRefCanvasAllways)
                {
                    stepsViewerRT = Instantiate(Resources.Load<RectTransform>("CommonStepsViewer"), stepViewerRefCanvas.transform);
                    SetWorldCanvasForViewer(stepsViewerRT);

                    trigger2DViewerRT = Instantiate(Resources.Load<RectTransform>("CommonTrigger2DViewer"), stepViewerRefCanvas.transform);
                    SetWorldCanvasForViewer(trigger2DViewerRT);
                }
                else if(GeneralCtrller.CtrllerManager.instance != null && GeneralCtrller.CtrllerManager.instance.screenType == GeneralCtrller.ScreenType.stereoscopic)
                {
                    stepsViewerRT = Instantiate(Resources.Load<RectTransform>("CommonStepsViewer"), stepViewerRefCanvas.transform);
                    SetWorldCanvasForViewer(stepsViewerRT);

                    trigger2DViewerRT = Instantiate(Resources.Load<RectTransform>("CommonTrigger2DViewer"), stepViewerRefCanvas.transform);
                    SetWorldCanvasForViewer(trigger2DViewerRT);
                }
                else
                {
                    // Uses the canvas above uiParent, so in this branch uiParent must be set and
                    // sit under a canvas.
                    Canvas uiParentCanvas = uiParent.GetComponentInParent<Canvas>();

                    stepsViewerRT = Instantiate(Resources.Load<RectTransform>("CommonStepsViewer"), uiParent);
                    // Moves the viewer to the canvas origin, resets scale and rotation, then
                    // zeroes only the local z so it lies flat on the canvas plane.
                    stepsViewerRT.position = uiParentCanvas.transform.position;
                    stepsViewerRT.localScale = Vector3.one;
                    stepsViewerRT.localEulerAngles = Vector3.zero;
                    stepsViewerRT.localPosition = new Vector3(stepsViewerRT.localPosition.x, stepsViewerRT.localPosition.y, 0);

                    trigger2DViewerRT = Instantiate(Resources.Load<RectTransform>("CommonTrigger2DViewer"), uiParent);
                    trigger2DViewerRT.position = uiParentCanvas.transform.position;
                    trigger2DViewerRT.localScale = Vector3.one;
                    trigger2DViewerRT.localEulerAngles = Vector3.zero;
                    trigger2DViewerRT.localPosition = new Vector3(trigger2DViewerRT.localPosition.x, trigger2DViewerRT.localPosition.y, 0);
                }

            }
            else
            {
                // With no reference canvas and a null uiParent, the viewers are created at the
                // scene root.
                stepsViewerRT = Instantiate(Resources.Load<RectTransform>("CommonStepsViewer"), uiParent);
                trigger2DViewerRT = Instantiate(Resources.Load<RectTransform>("CommonTrigger2DViewer"), uiParent);
                if (GeneralCtrller.CtrllerManager.instance != null && GeneralCtrller.CtrllerManager.instance.screenType == GeneralCtrller.ScreenType.stereoscopic)
                {
                    // Places the viewer 80% of the way from the head toward the head's parent:
                    // with the head at (0, 1.6, 0) and its parent at (0, 0, 0) the result is (0,
                    // 0.32, 0). The local x and y are then zeroed, keeping only the local z.
                    stepsViewerRT.position = GeneralCtrller.CtrllerManager.instance.myCtrller.head.transform.position + (GeneralCtrller.CtrllerManager.instance.myCtrller.head.transform.parent.position - GeneralCtrller.CtrllerManager.instance.myCtrller.head.transform.position) * 0.8f;
                    stepsViewerRT.localScale = Vector3.one;
                    stepsViewerRT.localEulerAngles = Vector3.zero;
                    stepsViewerRT.localPosition = new Vector3(0, 0, stepsViewerRT.localPosition.z);

                    trigger2DViewerRT.position = GeneralCtrller.CtrllerManager.instance.myCtrller.head.transform.position + (GeneralCtrller.CtrllerManager.instance.myCtrller.head.transform.parent.position - GeneralCtrller.CtrllerManager.instance.myCtrller.head.transform.position) * 0.8f;
                    trigger2DViewerRT.localScale = Vector3.one;
                    trigger2DViewerRT.localEulerAngles = Vector3.zero;
                    trigger2DViewerRT.localPosition = new Vector3(0, 0, trigger2DViewerRT.localPosition.z);
                }
                else if (uiParent != null)
                {
                    Canvas uiParentCanvas = uiParent.GetComponentInParent<Canvas>();

                    stepsViewerRT.position = uiParentCanvas.transform.position;
                    stepsViewerRT.localScale = Vector3.one;
                    stepsViewerRT.localEulerAngles = Vector3.zero;
                    stepsViewerRT.localPosition = new Vector3(stepsViewerRT.localPosition.x, stepsViewerRT.localPosition.y, 0);

                    trigger2DViewerRT.position = uiParentCanvas.transform.position;
                    trigger2DViewerRT.localScale = Vector3.one;
                    trigger2DViewerRT.localEulerAngles = Vector3.zero;
                    trigger2DViewerRT.localPosition = new Vector3(trigger2DViewerRT.localPosition.x, trigger2DViewerRT.localPosition.y, 0);
                }
            }

            myCommonStepViewer = stepsViewerRT.gameObject.GetComponent<CommonStepsViewer>();
            // Gives the viewer this mission so it can read the steps and data; canSubmitReport is
            // only handed on.
            myCommonStepViewer.LoadUIOfCommonMissionSrc(this,canSubmitReport);

            trigger2DViewer = trigger2DViewerRT.gameObject.GetComponent<CommonTrigger2DViewer>();

 
            // The mission button always goes under uiParent, whatever branch placed the viewers,
            // and each click opens the step viewer window.
            RectTransform gbtn = Instantiate(Resources.Load<RectTransform>("CommonMissionBtn"), uiParent);
            Button missionBtn = gbtn.GetComponent<Button>();
            missionBtn.onClick.AddListener(() => {
                myCommonStepViewer.OpenWindow();
                });

            // Returns the steps viewer only; the 2D trigger viewer and the button stay reachable
            // through their own parents.
            return stepsViewerRT.gameObject;
        }

        /// <summary>
        /// Centers the viewer on the reference canvas and prepares that canvas for pointer input
        /// and display; with maxInCanvas the viewer is also sized to the whole canvas.
        /// </summary>
        private void SetWorldCanvasForViewer(RectTransform _stepsViewerRT, bool maxInCanvas = false)
        {
            if(maxInCanvas)
            {
                _stepsViewerRT.anchorMin = new Vector2(0.5f, 0.5f);
                _stepsViewerRT.anchorMax = new Vector2(0.5f, 0.5f);
                _stepsViewerRT.pivot = new Vector2(0.5f, 0.5f);
                _stepsViewerRT.anchoredPosition3D = Vector3.zero;
                _stepsViewerRT.sizeDelta = stepViewerRefCanvas.GetComponent<RectTransform>().sizeDelta;
            }
            else
            {
                _stepsViewerRT.anchorMin = new Vector2(0.5f, 0.5f);
                _stepsViewerRT.anchorMax = new Vector2(0.5f, 0.5f);
                _stepsViewerRT.pivot = new Vector2(0.5f, 0.5f);
                _stepsViewerRT.anchoredPosition3D = Vector3.zero;
            }

            // The pointer raycast target and the display controller are added to the canvas only
            // when absent, so calling this once per viewer adds each at most once.
            if (stepViewerRefCanvas.GetComponent<HTC.UnityPlugin.Pointer3D.CanvasRaycastTarget>() == null)
            {
                stepViewerRefCanvas.gameObject.AddComponent<HTC.UnityPlugin.Pointer3D.CanvasRaycastTarget>();
            }

            GeneralCtrller.CanvasShowCtrl _canvasShowCtrl = stepViewerRefCanvas.gameObject.GetComponent<GeneralCtrller.CanvasShowCtrl>();
            if (_canvasShowCtrl == null)
            {
                _canvasShowCtrl = stepViewerRefCanvas.gameObject.AddComponent<GeneralCtrller.CanvasShowCtrl>();
            }
            if(_canvasShowCtrl != null)
            {
                // Sets how the canvas is shown every time, even when the controller was already on
                // the canvas.
                _canvasShowCtrl.myShowType = GeneralCtrller.UIShowType.cameraCenter;
            }
        }

        /// <summary>
        /// Removes both viewers before the mission object; both must exist, so InitializeUI has to
        /// have run first.
        /// </summary>
        public void Destroy()
        {
            Destroy(myCommonStepViewer.gameObject);
            Destroy(trigger2DViewer.gameObject);
            Destroy(this.gameObject);
        }
        #endregion

        internal void FocusStep(CommonStepBase _commonStep)
        {
            // The previous step gets its unfocusingEvent even when the same step is passed in
            // again.
            if (CurFocusStep != null)
            {
                if (CurFocusStep.unfocusingEvent != null)
                    CurFocusStep.unfocusingEvent.Invoke();
            }
            CurFocusStep = _commonStep;
        }

        #region 步骤计时
        /// <summary>
        /// 步骤计时_用于保存结果_每帧@Update
        /// </summary>
        private void Update()
        {
            // PastTime stops changing once StatTimeTemp is zero or less; example: timing began at
            // 12.5 s and Time.time is 40, so PastTime is 27.5.
            if (StatTimeTemp > 0)
            {
                PastTime = Time.time - StatTimeTemp;
            }
        }

        #endregion

        #region 是否是考核模式



        /// <summary>
        /// 设置是否是考核模式
        /// </summary>
        internal void SetIsExamine(bool _isExamine)
        {
            IsExamine = _isExamine;
        }

        #endregion

        #region 任务进行过程中逻辑判断

        internal void UpdateMissionInfo()
        {
            // Multiplying by 1f makes the division floating point: 3 of 8 steps gives 0.375.
            // StepsCount of 0 gives NaN or infinity instead of an exception.
            progressValue = HaveFinishedStepsCount * 1f / StepsCount;
        }

        internal void UpdateFinishingStep(CommonStepBase _step)
        {
            // HaveFinishedStepsCount is expected to have been raised by the caller before this
            // runs.
            progressValue = HaveFinishedStepsCount * 1f / StepsCount;


            // Under strict order, finishing the last step of a group closes that group and opens
            // the next; after the last group curFocusGroupNum equals Count and nothing more is
            // opened.
            if (groupSortSeriously && _step.MyGroup.IsFinished)
            {
                if (curFocusGroupNum < StepGroupList.Count)
                {
                    StepGroupList[curFocusGroupNum].SetGroupActive(false);
                }
                curFocusGroupNum++;
                if (curFocusGroupNum < StepGroupList.Count)
                {
                    StepGroupList[curFocusGroupNum].SetGroupActive(true);
                }
            }


            // Completion is decided by every group's IsFinished rather than by the step count, so
            // a mission ends when all groups are done.
            bool allGroupsHaveBeenFinished = true;
            for (int i = 0; i < StepGroupList.Count; i++)
            {
                if (!StepGroupList[i].IsFinished)
                {
                    allGroupsHaveBeenFinished = false;
                    break;
                }
            }
            if (allGroupsHaveBeenFinished)
            {
                FinishMission();
            }


            // Taken after any FinishMission call so the next step's timing starts from the end of
            // this one.
            startStampNextStep = GeneralUtility.GetLongTimeStamp();
        }

        private void FinishMission()
        {
            // Progress is forced to 1 and PastTime is copied as the total used time at that
            // moment.
            progressValue = 1;
            FinishedAll = true;
            TotalUsedTime = PastTime;
            myCommonStepViewer.UpdateFinishingMission();
        }

        #endregion

        #region 任务数据

        public CommonDatum FindDatum(string _id)
        {
            // Returns null and logs the id when no datum has it; a null id makes ContainsKey throw
            // an ArgumentNullException.
            if (dicIDtoCommonDatum.ContainsKey(_id))
            {
                return dicIDtoCommonDatum[_id];
            }
            Debug.LogFormat("任务中不包含该项数据{0};", _id);
            return null;
        }

        public void InitializeData()
        {
            // Called from Awake; calling it again registers every datum another time in
            // commonDatumsList.
            CommonDatum[] taskDatums = GetComponentsInChildren<CommonDatum>();
            for (int i = 0; i < taskDatums.Length; i++)
            {
                RegDatum(taskDatums[i]);
            }
        }

        private void RegDatum(CommonDatum _taskDatum)
        {
            // The list keeps every datum, duplicates included, while the dictionary below keeps
            // only the last one seen for each id.
            commonDatumsList.Add(_taskDatum);
            //需要确保字典中的word不重复，如果字典中已有此物体，则更新
            if (dicIDtoCommonDatum.ContainsKey(_taskDatum.id))
            {
                Debug.LogFormat("字典中已经包含id为{0}的物体", _taskDatum.id);
                dicIDtoCommonDatum[_taskDatum.id] = _taskDatum;
            }
            else
            {
                dicIDtoCommonDatum.Add(_taskDatum.id, _taskDatum);
            }
        }

        /// <summary>
        /// 任务数据
        /// </summary>
        public List<CommonDatum> commonDatumsList { get; protected set; } = new List<CommonDatum>();

        /// <summary>
        /// Keyed by datum id; filled by RegDatum and read by FindDatum.
        /// </summary>
        public Dictionary<string, CommonDatum> dicIDtoCommonDatum = new Dictionary<string, CommonDatum>();

        #endregion

        #region 回退

        /// <summary>
        /// Stores the report text handed in; this class does not build it.
        /// </summary>
        internal void SetReportContent(string content)
        {
            reportContent = content;
        }

        #endregion

        public string reportContent { get; protected set; }

        #region 内部撤销


        /// <summary>
        /// 任务内部撤销
        /// </summary>
        /// <param name="_step">具体的撤销步骤</param>
        internal void UndoUpdateFinishingStep(CommonStepBase _step)
        {

            // Steps back one group only when strict order is on, the undone step's group is
            // exactly the one before the current group, and the current group reports it is still
            // at initialization or the index is out of range; undoing in an earlier group leaves
            // the open group as it is.
            if (groupSortSeriously && !IsFocusGroup(_step.MyGroup) && IsPreFocusGroup(_step.MyGroup) && IsCurFocusGroupInitialization())
            {
                // After the last group curFocusGroupNum equals Count, so there is no group to
                // close and the index just drops back to the last group, which is opened again.
                if (curFocusGroupNum > 0 && curFocusGroupNum < StepGroupList.Count)
                {
                    StepGroupList[curFocusGroupNum].SetGroupActive(false);
                }
                curFocusGroupNum--;
                if (curFocusGroupNum >= 0 && curFocusGroupNum < StepGroupList.Count)
                {
                    StepGroupList[curFocusGroupNum].SetGroupActive(true);
                }
            }


            // Recomputed last, so HaveFinishedStepsCount should already be lowered by the caller.
            progressValue = HaveFinishedStepsCount * 1f / StepsCount;
        }

        internal bool IsFocusGroup(CommonStepGroup _group)
        {
            // The range check makes this false once curFocusGroupNum has moved past the last
            // group.
            if (curFocusGroupNum >= 0 && curFocusGroupNum < StepGroupList.Count && StepGroupList[curFocusGroupNum] == _group)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scans the list to find the group's index and reports whether it is exactly
        /// curFocusGroupNum - 1; a group that is not in the list gives false.
        /// </summary>
        internal bool IsPreFocusGroup(CommonStepGroup _group)
        {
            for (int i = 0; i < StepGroupList.Count; i++)
            {
                if (StepGroupList[i] == _group)
                {
                    if (curFocusGroupNum - 1 == i)
                        return true;
                }
            }
            return false;
        }

        internal bool IsCurFocusGroupInitialization()
        {
            // An index past either end counts as initialized, so undoing the last step of the
            // final group can step back even though no group is open.
            if (curFocusGroupNum >= StepGroupList.Count || curFocusGroupNum < 0 || StepGroupList[curFocusGroupNum].IsInitialization())
                return true;

            return false;
        }
        #endregion

        #region 步骤的锁定和解锁

        /// <summary>
        /// Walks the groups' own step lists rather than stepsList, so steps that belong to no group
        /// are not locked.
        /// </summary>
        public void LockAllSteps()
        {
            for (int i = 0; i < StepGroupList.Count; i++)
            {
                for (int j = 0; j < StepGroupList[i].StepsCount; j++)
                {
                    StepGroupList[i].steps[j].LockStep();
                }
            }
        }

        public void LockStep(GameObject stepGObj)
        {
            if (stepGObj != null)
            {
                // Only a CommonStepBase on the given object itself is used; its children are not
                // searched.
                CommonStepBase _common = stepGObj.GetComponent<CommonStepBase>();
                if (_common != null)
                {
                    _common.LockStep();
                    return;
                }
                Debug.Log(stepGObj.name + "物体上没有找到CommonStepBase");
                return;
            }
            Debug.Log("要锁定的物体为空");
        }

        /// <summary>
        /// Same lookup as LockStep; a missing object or component is only logged.
        /// </summary>
        public void UnlockStep(GameObject stepGObj)
        {
            if (stepGObj != null)
            {
                CommonStepBase _common = stepGObj.GetComponent<CommonStepBase>();
                if (_common != null)
                {
                    _common.UnlockStep();
                    return;
                }
                Debug.Log(stepGObj.name + "物体上没有找到CommonStepBase");
                return;
            }
            Debug.Log("要解锁的物体为空");
        }

        #endregion
    }
    /// <summary>
    /// 任务的资源包——StepGroup任务步骤组——Steps任务步骤
    /// </summary>
    public interface ICommonMissionSrc
    {
        /// <summary>
        /// The operations a mission source offers to outside code: override from XML, add the
        /// operation data container and build the UI.
        /// </summary>
        void OverrideSrcInfo(XmlNode xn = null);
        void AddSrcOpDataContainer();
        GameObject InitializeUI(RectTransform uiParent = null,bool canSubmitReport = true);
    }

}
