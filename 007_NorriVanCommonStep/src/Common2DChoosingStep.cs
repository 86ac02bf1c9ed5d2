/*
 * Presents a multiple-choice question as a 2D window. The step holds the question text, 2-4 option
 * settings and an analysis text. On demand it instantiates Common2DChoosingWinPrefab from
 * Resources and hands itself to the CommonChoosable2DTrigger on that window. When
 * actorForShowingTrigger is assigned, the actor is linked to the step in Awake. Auto execution,
 * unlocking and tips without an actor call ShowTrigger directly. Where the window is parented
 * depends on winParentWorldCanvas, the always flag and the controller's screen type. Once created,
 * triggerTran is reused rather than rebuilt, and ClearTrigger closes the viewer window and drops
 * the trigger references.
 */
using GeneralCtrller;
using System;
using UnityEngine;
using UnityEngine.Events;


namespace NorriVan.CommonStep
{
    /// <summary>
    /// Serializable so each entry of choosable2DTriggerOptionInfos is edited inline in the step's
    /// Inspector array.
    /// </summary>
    [Serializable]
    public class Choosable2DTriggerOptionInfo
    {
        [Header("选项配文")]
        public string optionText;
        [Header("选项要指定的图片（非必要")]
        public Sprite optionImage;

        [Header("标记本选项是否是正确答案")]
        public bool isAnswer;//这个option text   trigger是否为正确答案
        [Header("该选项被选择，确定后触发的事件")]
        public UnityEvent selectedEvent;
        [Header("错选的情况显示的文本，置空则由程序自动给出")]
        public string wrongMsg = "";
        internal bool isSelected;//用于确认本步骤的时候，已经触发了的选项，此次不允许再次重复触发
    }

    public class Common2DChoosingStep : CommonStepBase
    {
        [Header("触发显示选项的触发器")]
        public CommonChoosable2DTriggerShowingActor actorForShowingTrigger;
        [Header("选择题的题目")]
        [TextArea(1, 10)]
        public string titleStr;//option message,option title
        [Header("2-4个选项的设置")]
        public Choosable2DTriggerOptionInfo[] choosable2DTriggerOptionInfos;
        [Header("答案解析文字段落")]
        [TextArea(1, 10)]
        public string analysisStr;//analysis
        /// <summary>
        /// Taken from the instantiated window in ShowTrigger and set back to null by ClearTrigger.
        /// </summary>
        CommonChoosable2DTrigger myStepTrigger;

        [Header("选择完毕显示答案后点击确定执行的行为")]
        public CommonResponseBehaviour responseBehaviourWhenTrigger;
        [Header("选项内容将驱动的目标数据体")]
        public CommonDatum myDatum;
        /// <summary>
        /// Root of the instantiated window; ClearTrigger leaves it set, so later ShowTrigger calls
        /// only re-enable it instead of instantiating again.
        /// </summary>
        RectTransform triggerTran;

        [Header("窗口需要直接设置在场景中的情况下，在场景中设置好Canvas，设为WorldSpace模式，添加CanvasShowCtrl设为WorldPos模式，调成1920*1080，在场景中摆好位置")]
        public Canvas winParentWorldCanvas;
        [Header("勾选的话chatWin会始终生成在windParentWorldCanvas里，不勾选的话,仅仅在键鼠立体设备的情况下显示在windParentWorldCanvas画布中")]
        public bool viewerWillBeInWinParentWorldCanvasAllways = false;//自定义stepViewer始终显示在引用Canvas节点内部

        /// <summary>
        /// True when no showing actor is assigned, since the window is then opened directly;
        /// otherwise it reports the actor's own active state.
        /// </summary>
        public override bool TrigerIsActive
        {
            get
            {
                return actorForShowingTrigger == null ? true : actorForShowingTrigger.IsActive();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Back-links the actor to this step; without an actor the step still opens through
            // auto execution, tips and unlocking, which call ShowTrigger directly.
            if (actorForShowingTrigger != null)
            {
                actorForShowingTrigger.targetStep = this;
            }
            else
            {
                Debug.LogWarning("没有为" + stepName + "（" + this.gameObject.name + ")步骤指定显示步骤触发器的入口actorForShowingTrigger");
            }
        }

        protected override void Start()
        {
            base.Start();
        }
        protected override void OnAutoExecuteStep()
        {
            ShowTrigger();
        }
        internal override void ShowStepTips()
        {
            // Turns the head to the tip camera's view first, only when both a tip camera and the
            // controller manager exist.
            if (tipCamera != null && CtrllerManager.instance != null)
            {
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(tipCamera, tipCameraTarget, null);
            }
            // Without an actor the tip opens the question itself; with one it only highlights the
            // actor for the user to trigger.
            if (actorForShowingTrigger == null)
            {
                ShowTrigger();
            }
            else
            {
                actorForShowingTrigger.ShowHighlight();
            }
            // Each tip call deducts again, e.g. fullScoreOfStep 8 loses 2 per tip; the running
            // deduction is capped at the full score.
            MinusOperateScoreOfStepByRatio(0.25f, tipsContent + "【显示提示,扣1/4的分数】");
        }
      

        /// <summary>
        /// 生成交互界面
        /// </summary>
        public void ShowTrigger()
        {
            // Reuse path: the existing window is re-enabled and the viewer window is opened,
            // whichever parent the window was created under.
            if(triggerTran != null)
            {
                triggerTran.gameObject.SetActive(true);
                MyCommonMissionSrc.trigger2DViewer.OpenWindow();
                return;
            }
            // The prefab must sit in a Resources folder under this exact name and carry a
            // CommonChoosable2DTrigger.
            RectTransform typeTran = Resources.Load<RectTransform>("Common2DChoosingWinPrefab");

            if (winParentWorldCanvas != null)
            {
                // Always flag set: the window goes onto the world canvas on every screen type.
                if (viewerWillBeInWinParentWorldCanvasAllways)
                {//如果步骤界面将始终显示在标定的Canvas上
                    triggerTran = Instantiate<RectTransform>(typeTran, winParentWorldCanvas.transform);
                    SetWorldCanvasForTriggerWin(triggerTran);
                }//显示到世界画布上(举个例子，盲操作中界面始终是显示在桌子上）
                else
                {
                    // With no controller manager the screen type is unknown, so the window falls
                    // back to the screen viewer.
                    if (CtrllerManager.instance != null)
                    {
                        // Without the always flag only these three screen types use the world
                        // canvas; every other screen type gets the viewer instead.
                        if (CtrllerManager.instance.screenType == ScreenType.System3DHMD ||
                            CtrllerManager.instance.screenType == ScreenType.PC3DKeyboard0 ||
                            CtrllerManager.instance.screenType == ScreenType.PC3DKeyboard1)
                        {
                            triggerTran = Instantiate<RectTransform>(typeTran, winParentWorldCanvas.transform);
                            SetWorldCanvasForTriggerWin(triggerTran);
                        } else
                        //显示到Viewer画布上（举个例子，用户操作中界面始终是显示在屏幕上）
                        {
                            triggerTran = Instantiate<RectTransform>(typeTran, MyCommonMissionSrc.trigger2DViewer.transform);
                            MyCommonMissionSrc.trigger2DViewer.OpenWindow();
                        }    
                    }
                    else
                    {
                        //显示到Viewer画布上（举个例子，用户操作中界面始终是显示在屏幕上）
                        triggerTran = Instantiate<RectTransform>(typeTran, MyCommonMissionSrc.trigger2DViewer.transform);
                        MyCommonMissionSrc.trigger2DViewer.OpenWindow();
                    }
                }
            }
            else
            //显示到Viewer画布上（举个例子，用户操作中界面始终是显示在屏幕上）
            {
                // No world canvas assigned: the viewer is the only possible parent.
                triggerTran = Instantiate<RectTransform>(typeTran, MyCommonMissionSrc.trigger2DViewer.transform);
                MyCommonMissionSrc.trigger2DViewer.OpenWindow();
            }
            // InitializeTrigger receives this step first, then the step's response behaviour and
            // target datum are copied onto the trigger.
            myStepTrigger = triggerTran.GetComponent<CommonChoosable2DTrigger>();
            myStepTrigger.InitializeTrigger(this);
            myStepTrigger.responseBehaviourWhenTrigger = responseBehaviourWhenTrigger;
            myStepTrigger.myDatum = myDatum;
            if (myStepTrigger != null)
            {
                // Registers this step's GameObject as the trigger's target and enables the
                // trigger.
                myStepTrigger.SetTargetStep(this.gameObject);
                myStepTrigger.SetTriggerActive(true);
            }
            else
            {
                Debug.Log("没有为“" + stepName + "”（" + this.gameObject.name + "）指定相应的触发器物体（stepTriggerGameObject）");
            }
        }


        /// <summary>
        /// The actor's collider is switched with the step's active state before the base class
        /// applies the rest.
        /// </summary>
        public override void SetStepActive(bool v)
        {
            if (actorForShowingTrigger != null)
            {
                actorForShowingTrigger.SetColliderActive(v);
            }
            base.SetStepActive(v);
        }

        /// <summary>
        /// Closes the viewer window and releases the driver and trigger references; triggerTran is
        /// kept, so the next ShowTrigger takes the reuse path.
        /// </summary>
        internal void ClearTrigger()
        {


            MyCommonMissionSrc.trigger2DViewer.CloseWindow();

            myDriver = null;
            myStepTrigger = null;
        }
        /// <summary>
        /// 显示viewer世界画布上
        /// </summary>
        /// <param name="triggerTran"></param>
        private void SetWorldCanvasForTriggerWin(RectTransform triggerTran)
        {
            // Resets the local transform so the window sits at the canvas origin and takes the
            // canvas's own scale and rotation.
            triggerTran.localScale = Vector3.one;
            triggerTran.localEulerAngles = Vector3.zero;
            triggerTran.localPosition = Vector3.zero;
            // Both components are added only when absent, so repeated calls leave one of each;
            // CanvasRaycastTarget comes from HTC Pointer3D, and CanvasShowCtrl is forced to
            // WorldPos mode.
            if (winParentWorldCanvas.GetComponent<HTC.UnityPlugin.Pointer3D.CanvasRaycastTarget>() == null)
            {
                winParentWorldCanvas.gameObject.AddComponent<HTC.UnityPlugin.Pointer3D.CanvasRaycastTarget>();
            }
            CanvasShowCtrl cst = winParentWorldCanvas.gameObject.GetComponent<CanvasShowCtrl>();
            if (cst == null)
            {
                cst = winParentWorldCanvas.gameObject.AddComponent<CanvasShowCtrl>();
            }
            if (cst != null)
            {
                cst.myShowType = UIShowType.WorldPos;
            }
        }

        /// <summary>
        /// Locking hides the whole actor object, not just its collider.
        /// </summary>
        public override void LockStep()
        {
            base.LockStep();
            if (actorForShowingTrigger != null)
            {
                actorForShowingTrigger.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Unlocking does not re-enable the actor; it opens the question window directly through
        /// ShowTrigger.
        /// </summary>
        public override void UnlockStep()
        {
            base.UnlockStep();
            ShowTrigger();
        }

    }
}
