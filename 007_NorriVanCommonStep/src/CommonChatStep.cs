/*
 * Implements two step components, a dialogue step and an input-field step, which derive from
 * CommonStepBase and are built the same way. The first call to ShowTrigger loads a window prefab
 * from Resources and caches its RectTransform. The parent is either a world-space canvas or the
 * mission's 2D trigger viewer, chosen from inspector settings and the controller's screen type.
 * The step then hands itself to the trigger component on the window, and later calls only
 * reactivate the cached window. An optional scene actor gates each step: Awake links it back,
 * TrigerIsActive asks it, and lock, unlock and active changes hide or disable it. The serializable
 * item classes hold the per-entry data kept in each step's list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 显示对话步骤
    /// </summary>
    public class CommonChatStep : CommonStepBase
    {
        [Header("触发显示对话窗口的触发器")]
        public CommonChatTriggerShowingActor actorForShowingTrigger;
        /// <summary>
        /// Found on the instantiated window in ShowTrigger; it is null until the first ShowTrigger
        /// and again after ClearTrigger.
        /// </summary>
        private CommonChatTrigger myStepTrigger;

        [Header("选择完毕显示答案后点击确定执行的行为")]
        public CommonResponseBehaviour responseBehaviourWhenTrigger;

        /// <summary>
        /// Cached window instance. Once it is set, ShowTrigger reactivates this object instead of
        /// instantiating the prefab again.
        /// </summary>
        private RectTransform triggerTran;

        [Header("窗口需要直接设置在场景中的情况下，在场景中设置好Canvas，设为WorldSpace模式，添加CanvasShowCtrl设为WorldPos模式，调成1920*1080，在场景中摆好位置")]
        public Canvas winParentWorldCanvas;
        [Header("勾选的话chatWin会始终生成在windParentWorldCanvas里，不勾选的话,仅仅在键鼠立体设备的情况下显示在windParentWorldCanvas画布中")]
        public bool viewerWillBeInWinParentWorldCanvasAllways;

        /// <summary>
        /// 触发器生效情况，覆盖基类
        /// </summary>
        public override bool TrigerIsActive
        {
            get
            {
                // With no actor assigned, the step's trigger counts as always active.
                if (actorForShowingTrigger != null)
                {
                    return actorForShowingTrigger.IsActive();
                }
                else
                {
                    return true;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (actorForShowingTrigger != null)
            {
                // Gives the actor a reference back to this step. Without an actor only a warning
                // is logged, and ShowStepTips opens the window directly instead of highlighting.
                actorForShowingTrigger.targetStep = this;
            }
            else
            {
                Debug.LogWarning("没有为" + stepName + "（" + this.gameObject.name + ")步骤指定显示步骤触发器的入口actorForShowingTrigger");
            }
        }

        /// <summary>
        /// 自动执行步骤相关操作
        /// </summary>
        protected override void OnAutoExecuteStep()
        {
            // Auto-execution opens the same window a player would get and shows a tip alongside
            // it.
            ShowTrigger();
            TipsWinManager.Instance.ShowTips("关闭该窗口视为自动完成",0);
        }

        /// <summary>
        /// 显示步骤提示相关操作
        /// </summary>
        internal override void ShowStepTips()
        {
            // The view is aligned to the tip camera only when both a tip camera and the controller
            // manager exist; otherwise this part is skipped.
            if (tipCamera != null && GeneralCtrller.CtrllerManager.instance != null)
            {
                GeneralCtrller.CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(tipCamera, tipCameraTarget);
            }
            // Without an actor the window itself is the hint. With one, the actor is highlighted
            // instead (duration 3f, count argument 3) and the window is not opened.
            if (actorForShowingTrigger == null)
            {
                ShowTrigger();
            }
            else
            {
                actorForShowingTrigger.ShowHighlight(3f, 3);
            }

            // Every request for tips passes a ratio of 0.25 to the base scoring method; the
            // appended log text records it as a quarter deduction.
            MinusOperateScoreOfStepByRatio(0.25f, tipsContent + "【显示提示,扣1/4的分数】");
        }

        /// <summary>
        /// 显示触发器
        /// </summary>
        public void ShowTrigger()
        {
            // Reuse path: the cached window is reactivated and the 2D viewer is opened, whichever
            // parent the window was created under.
            if (triggerTran != null)
            {
                triggerTran.gameObject.SetActive(true);
                MyCommonMissionSrc.trigger2DViewer.OpenWindow();
            }
            else
            {
                // Parent choice: a world canvas with the "always" flag set gets the window. A
                // world canvas without the flag gets it only if the controller manager exists and
                // screenType is KeyboardAndMouse, Keyboard or Mouse. Every other case, including
                // no world canvas or no manager, parents the window to trigger2DViewer and opens
                // that viewer.
                RectTransform chatWinPre = Resources.Load<RectTransform>("CommonChatWinPrefab");
                if (winParentWorldCanvas != null)
                {
                    if (viewerWillBeInWinParentWorldCanvasAllways)
                    {
                        triggerTran = GameObject.Instantiate(chatWinPre, winParentWorldCanvas.transform);
                        // World-canvas placements do not open the 2D viewer; the window shows in
                        // the scene instead.
                        SetWorldCanvasForTriggerWin(triggerTran);
                    }
                    else
                    {
                        if (GeneralCtrller.CtrllerManager.instance != null)
                        {
                            if (GeneralCtrller.CtrllerManager.instance.screenType == GeneralCtrller.ScreenType.KeyboardAndMouse || GeneralCtrller.CtrllerManager.instance.screenType == GeneralCtrller.ScreenType.Keyboard || GeneralCtrller.CtrllerManager.instance.screenType == GeneralCtrller.ScreenType.Mouse)
                            {
                                triggerTran = GameObject.Instantiate(chatWinPre, winParentWorldCanvas.transform);
                                SetWorldCanvasForTriggerWin(triggerTran);
                            }
                            else
                            {
                                //放在传统窗口中
                                triggerTran = GameObject.Instantiate(chatWinPre, MyCommonMissionSrc.trigger2DViewer.transform);
                                MyCommonMissionSrc.trigger2DViewer.OpenWindow();
                            }
                        }
                        else
                        {
                            //放在传统窗口中
                            triggerTran = GameObject.Instantiate(chatWinPre, MyCommonMissionSrc.trigger2DViewer.transform);
                            MyCommonMissionSrc.trigger2DViewer.OpenWindow();
                        }
                    }
                }
                else
                {
                    //放在传统窗口中
                    triggerTran = GameObject.Instantiate(chatWinPre, MyCommonMissionSrc.trigger2DViewer.transform);
                    MyCommonMissionSrc.trigger2DViewer.OpenWindow();
                }
                // The trigger component is looked up on the root object of the instantiated window
                // only.
                myStepTrigger = triggerTran.GetComponent<CommonChatTrigger>();
                
                if (myStepTrigger != null)
                {
                    // The trigger is initialised with this step first, then given the response
                    // behaviour, then the target GameObject.
                    myStepTrigger.InitializeTrigger(this);
                    myStepTrigger.responseBehaviourWhenTrigger = responseBehaviourWhenTrigger;
                    myStepTrigger.SetTargetStep(this.gameObject);
                }
                else
                {
                    // The window stays cached even without a trigger component, so later calls
                    // only reactivate it and never retry this lookup.
                    Debug.Log("没有为“" + stepName + "”（" + this.gameObject.name + "）指定相应的触发器物体（stepTriggerGameObject）");
                }
            }
        }

        /// <summary>
        /// 设置步骤是否激活
        /// </summary>
        /// <param name="v"></param>
        public override void SetStepActive(bool v)
        {
            if (actorForShowingTrigger != null)
            {
                // The actor's collider follows the step's active state before the base class
                // applies it.
                actorForShowingTrigger.SetColliderActive(v);
            }
            base.SetStepActive(v);
        }

        /// <summary>
        /// 清空步骤驱动与触发器
        /// </summary>
        internal void ClearTrigger()
        {
            // Drops the driver and trigger references but keeps triggerTran. The next ShowTrigger
            // therefore reactivates the existing window and leaves myStepTrigger null.
            myDriver = null;
            myStepTrigger = null;
        }

        /// <summary>
        /// Resets the window's local scale, rotation and position so it sits at the canvas origin.
        /// It also makes sure the canvas has a CanvasRaycastTarget for HTC 3D pointer raycasts and
        /// a CanvasShowCtrl set to WorldPos. Each component is added only when it is missing, so
        /// repeated windows on one canvas share them.
        /// </summary>
        private void SetWorldCanvasForTriggerWin(RectTransform triggerTran)
        {
            triggerTran.localScale = Vector3.one;
            triggerTran.localEulerAngles = Vector3.zero;
            triggerTran.localPosition = Vector3.zero;
            if (winParentWorldCanvas.GetComponent<HTC.UnityPlugin.Pointer3D.CanvasRaycastTarget>() == null)
            {
                winParentWorldCanvas.gameObject.AddComponent<HTC.UnityPlugin.Pointer3D.CanvasRaycastTarget>();
            }
            GeneralCtrller.CanvasShowCtrl csc = winParentWorldCanvas.gameObject.GetComponent<GeneralCtrller.CanvasShowCtrl>();
            if (csc == null)
            {
                csc = winParentWorldCanvas.gameObject.AddComponent<GeneralCtrller.CanvasShowCtrl>();
            }
            if (csc != null)
            {
                csc.myShowType = GeneralCtrller.UIShowType.WorldPos;
            }
        }

        public override void LockStep()
        {
            // Locking hides the actor object after the base lock, so it cannot be used to open the
            // window.
            base.LockStep();
            if (actorForShowingTrigger != null)
            {
                actorForShowingTrigger.gameObject.SetActive(false);
            }
        }
        public override void UnlockStep()
        {
            base.UnlockStep();
            // Unlocking opens the window right away, creating it on first use, and then shows the
            // actor again.
            ShowTrigger();
            if (actorForShowingTrigger != null)
            {
                actorForShowingTrigger.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// Dialogue entries configured in the inspector for this step.
        /// </summary>
        [Header("窗口对话条目内容列表")]
        public List<CommonChatItemInfo> chatItemInfoList = new List<CommonChatItemInfo>();
    }

    /// <summary>
    /// 常规聊天UI的数据类
    /// </summary>
    [System.Serializable]
    public class CommonChatItemInfo
    {
        [Header("说话人的名字")]
        public string chatPeopleName;
        [Header("对话条目内容")]
        public string chatContent;
        [Header("如果有标准答案的情况下，选错时，所显示的解析文本")]
        public string analysisStr;
        [Header("有标准答案且选择正确时，或者无标准答案做出“继续”操作时，所执行的事件")]
        public UnityEvent rightEvetn;
        [Header("有标准答案且选择错误时，所执行的事件")]
        public UnityEvent wrongEvetn;
        [Header("回答的内容所对应的数据，没有就置空")]
        [SerializeField]
        public CommonDatum targetDatum;

        /// <summary>
        /// Internal fields are not serialized by Unity, so answerContent and answerRight hold
        /// runtime state only and start as null and false.
        /// </summary>
        internal string answerContent;
        internal bool answerRight;

        [Header("标记answerOptions中第一个选项是否是标准答案，是，则将answerOptions的第一项设为正确答案；否，则视为每个选项都可以选，不存在标准答案")]
        public bool theFirstOptionIsStandardAnswer = true;
        [Header("回答的选项，为空视为“继续”，填一个视为按钮文字，直接呈现，填多个（建议三个及以内）则作为回答选项呈现")]
        public List<string> answerOptions = new List<string>();
    }

    /// <summary>
    /// 常规输入框步骤
    /// </summary>
    public class CommonInputFieldStep:CommonStepBase
    {
        [Header("触发显示选项的触发器")]
        public CommonInputFieldTriggerShowingActor actorForShowingTrigger;
        [Header("输入的窗口顶部显示的提示语")]
        [TextArea(1, 10)]
        public string titleStr;
        /// <summary>
        /// Set from the CommonInputFieldTrigger found on the instantiated input window.
        /// </summary>
        private CommonInputFieldTrigger myStepTrigger;

        [Header("选择完毕显示答案后点击确定执行的行为")]
        public CommonResponseBehaviour responseBehaviourWhenTrigger;

        private RectTransform triggerTran;

        [Header("窗口需要直接设置在场景中的情况下，在场景中设置好Canvas，设为WorldSpace模式，添加CanvasShowCtrl设为WorldPos模式，调成1920*1080，在场景中摆好位置")]
        public Canvas winParentWorldCanvas;
        [Header("勾选的话chatWin会始终生成在windParentWorldCanvas里，不勾选的话,仅仅在键鼠立体设备的情况下显示在windParentWorldCanvas画布中")]
        public bool viewerWillBeInWinParentWorldCanvasAllways;

        /// <summary>
        /// 触发器生效情况，覆盖基类
        /// </summary>
        public override bool TrigerIsActive
        {
            get
            {
                if (actorForShowingTrigger != null)
                {
                    return actorForShowingTrigger.IsActive();
                }
                else
                {
                    return true;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (actorForShowingTrigger != null)
            {
                actorForShowingTrigger.targetStep = this;
            }
            else
            {
                Debug.LogWarning("没有为" + stepName + "（" + this.gameObject.name + ")步骤指定显示步骤触发器的入口actorForShowingTrigger");
            }
        }

        /// <summary>
        /// 自动执行步骤相关操作
        /// </summary>
        protected override void OnAutoExecuteStep()
        {
            ShowTrigger();
            // Auto-execution behaves exactly as in the chat step, opening the input window and
            // showing the same tip.
            TipsWinManager.Instance.ShowTips("关闭该窗口视为自动完成",0);
        }

        /// <summary>
        /// 显示步骤提示相关操作
        /// </summary>
        internal override void ShowStepTips()
        {
            if (tipCamera != null && GeneralCtrller.CtrllerManager.instance != null)
            {
                GeneralCtrller.CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(tipCamera, tipCameraTarget);
            }
            if (actorForShowingTrigger == null)
            {
                ShowTrigger();
            }
            else
            {
                // Same highlight arguments as the chat step, so both step types hint identically.
                actorForShowingTrigger.ShowHighlight(3f, 3);
            }

            // Same 0.25 ratio deduction as the chat step whenever tips are shown.
            MinusOperateScoreOfStepByRatio(0.25f, tipsContent + "【显示提示,扣1/4的分数】");
        }

        /// <summary>
        /// 显示触发器
        /// </summary>
        public void ShowTrigger()
        {
            if (triggerTran != null)
            {
                triggerTran.gameObject.SetActive(true);
                MyCommonMissionSrc.trigger2DViewer.OpenWindow();
            }
            else
            {
                // Loads the input-field window prefab by name from a Resources folder; the parent
                // choice below follows the same rules as the chat step.
                RectTransform chatWinPre = Resources.Load<RectTransform>("CommonInputFieldWinPrefab");
                if (winParentWorldCanvas != null)
                {
                    if (viewerWillBeInWinParentWorldCanvasAllways)
                    {
                        triggerTran = GameObject.Instantiate(chatWinPre, winParentWorldCanvas.transform);
                        SetWorldCanvasForTriggerWin(triggerTran);
                    }
                    else
                    {
                        if (GeneralCtrller.CtrllerManager.instance != null)
                        {
                            if (GeneralCtrller.CtrllerManager.instance.screenType == GeneralCtrller.ScreenType.KeyboardAndMouse || GeneralCtrller.CtrllerManager.instance.screenType == GeneralCtrller.ScreenType.Keyboard || GeneralCtrller.CtrllerManager.instance.screenType == GeneralCtrller.ScreenType.Mouse)
                            {
                                triggerTran = GameObject.Instantiate(chatWinPre, winParentWorldCanvas.transform);
                                SetWorldCanvasForTriggerWin(triggerTran);
                            }
                            else
                            {
                                //放在传统窗口中
                                triggerTran = GameObject.Instantiate(chatWinPre, MyCommonMissionSrc.trigger2DViewer.transform);
                                MyCommonMissionSrc.trigger2DViewer.OpenWindow();
                            }
                        }
                        else
                        {
                            //放在传统窗口中
                            triggerTran = GameObject.Instantiate(chatWinPre, MyCommonMissionSrc.trigger2DViewer.transform);
                            MyCommonMissionSrc.trigger2DViewer.OpenWindow();
                        }
                    }
                }
                else
                {
                    //放在传统窗口中
                    triggerTran = GameObject.Instantiate(chatWinPre, MyCommonMissionSrc.trigger2DViewer.transform);
                    MyCommonMissionSrc.trigger2DViewer.OpenWindow();
                }
                // Looked up on the root of the instantiated input window, as in the chat step.
                myStepTrigger = triggerTran.GetComponent<CommonInputFieldTrigger>();

                if (myStepTrigger != null)
                {
                    // Only the step and the target GameObject are passed here;
                    // responseBehaviourWhenTrigger is not assigned to this trigger.
                    myStepTrigger.InitializeTrigger(this);
                    myStepTrigger.SetTargetStep(this.gameObject);
                }
                else
                {
                    Debug.Log("没有为“" + stepName + "”（" + this.gameObject.name + "）指定相应的触发器物体（stepTriggerGameObject）");
                }
            }
        }

        /// <summary>
        /// 设置步骤是否激活
        /// </summary>
        /// <param name="v"></param>
        public override void SetStepActive(bool v)
        {
            if (actorForShowingTrigger != null)
            {
                actorForShowingTrigger.SetColliderActive(v);
            }
            base.SetStepActive(v);
        }

        /// <summary>
        /// 清空步骤驱动与触发器
        /// </summary>
        internal void ClearTrigger()
        {
            // As in the chat step, triggerTran is kept, so a later ShowTrigger reactivates the
            // window without fetching the trigger again.
            myDriver = null;
            myStepTrigger = null;
        }

        /// <summary>
        /// Same canvas preparation as the chat step: the window is reset to the canvas origin, and
        /// the raycast and WorldPos display components are added only if missing.
        /// </summary>
        private void SetWorldCanvasForTriggerWin(RectTransform triggerTran)
        {
            triggerTran.localScale = Vector3.one;
            triggerTran.localEulerAngles = Vector3.zero;
            triggerTran.localPosition = Vector3.zero;
            if (winParentWorldCanvas.GetComponent<HTC.UnityPlugin.Pointer3D.CanvasRaycastTarget>() == null)
            {
                winParentWorldCanvas.gameObject.AddComponent<HTC.UnityPlugin.Pointer3D.CanvasRaycastTarget>();
            }
            GeneralCtrller.CanvasShowCtrl csc = winParentWorldCanvas.gameObject.GetComponent<GeneralCtrller.CanvasShowCtrl>();
            if (csc == null)
            {
                csc = winParentWorldCanvas.gameObject.AddComponent<GeneralCtrller.CanvasShowCtrl>();
            }
            if (csc != null)
            {
                csc.myShowType = GeneralCtrller.UIShowType.WorldPos;
            }
        }

        public override void LockStep()
        {
            base.LockStep();
            if (actorForShowingTrigger != null)
            {
                actorForShowingTrigger.gameObject.SetActive(false);
            }
        }
        public override void UnlockStep()
        {
            base.UnlockStep();
            // Unlocking immediately opens or reactivates the input window before the actor is
            // shown again.
            ShowTrigger();
            if (actorForShowingTrigger != null)
            {
                actorForShowingTrigger.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// Input entries for this step. With no Header attribute, the inspector shows it under its
        /// field name.
        /// </summary>
        public List<CommonInputFieldItemInfo> inputItemInfoList = new List<CommonInputFieldItemInfo>();
    }

    /// <summary>
    /// 常规输入条目数据类
    /// </summary>
    [System.Serializable]
    public class CommonInputFieldItemInfo
    {
        [Header("输入条目的数据类型")]
        [SerializeField]
        public InputType inputType;
        [Header("条目标题,可以为空，空标题和非空标题会调用量中国不同的UI条目供输入")]
        public string title;
        [Header("输入项的解析展示文本，没有可置空")]
        public string analysisStr;
        [Header("输入的数据最终对应的目标数据")]
        [SerializeField]
        public CommonDatum targetDatum;
        [Header("指定标准答案，要求文本至少符合标准答案列表中的至少一个,置空表示为主观输入无关对错")]
        public List<string> standardAnswers = new List<string>();
        [Header("输入框的指定高度，标准值（也是最小有效值）为96，文字多的话可以设置大一些")]
        public int inputFieldAreaHeight = 96;

        /// <summary>
        /// Not serialized and initialised to true, so an entry counts as right until runtime code
        /// sets it to false.
        /// </summary>
        internal bool answerRight = true;
    }
}
