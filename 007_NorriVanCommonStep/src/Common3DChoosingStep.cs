/*
 * Presents a multiple-choice question whose options are 3D models. ShowTrigger instantiates
 * CommonChoose3DTriggerPrefab from Resources as a scene-root object, hands this step to its
 * CommonChoosable3DTrigger, then places and scales it. Update keeps the window in front of the
 * user's head on the screen types that need it. Placement depends on choosing3DStepViewerRefTran,
 * the always flag and CtrllerManager's screen type: a reference transform fixes the window in the
 * scene, while head-relative placement scales it from the camera field of view. The window is
 * created once and reused; auto execution, unlocking and tips without an actor lead to
 * ShowTrigger.
 */
using GeneralCtrller;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// Serializable so each option is edited inline in the step's Inspector array.
    /// </summary>
    [Serializable]
    public class Choosable3DTriggerOptionInfo
    {
        [Header("选项配文")]
        public string optionText;
        [Header("选项要指定的三维模型（一般是Prefab）")]
        public GameObject optionGameObject;
        [Header("选项要指定三维模型在选项框中的本地旋转角度")]
        public Vector3 optionObjRotOffset;

        [Header("标记本选项是否是正确答案")]
        public bool isAnswer;
        [Header("选择时触发的事件")]
        public UnityEvent selectedEvent;
        [Header("选择错误时的文字提示，置空程序会自动给相应提示")]
        public string wrongMsg = "";
    }
    public class Common3DChoosingStep : CommonStepBase
    {
        [Header("触发显示选项的触发器")]
        public CommonChoosable3DTriggerShowingActor actorForShowingTrigger;
        [Header("选择题的题目")]
        [TextArea(1, 10)]
        public string titleStr;//option message,option title
        [Header("2-4个选项的设置")]
        public Choosable3DTriggerOptionInfo[] choosableTriggerOptionInfos;
        [Header("答案解析文字段落")]
        [TextArea(1, 10)]
        public string analysisStr;//analysis
        /// <summary>
        /// Taken from the instantiated window in ShowTrigger and set back to null by ClearTrigger.
        /// </summary>
        CommonChoosable3DTrigger myStepTrigger;

        [Header("选择完毕显示答案后点击确定执行的行为")]
        public CommonResponseBehaviour responseBehaviourWhenTrigger;
        public CommonDatum myDatum;
        /// <summary>
        /// Root of the instantiated window; Update does nothing until it exists, and ClearTrigger
        /// keeps it so ShowTrigger reuses it.
        /// </summary>
        Transform tran;
        [Header("步骤查看和选择题等需要直接设置在场景中的情况下，在场景中设置好Canvas，设为WorldSpace模式，调成1920*1080，在场景中摆好位置")]
        public Transform choosing3DStepViewerRefTran;
        [Header("勾选的话StepViewer会始终生成在stepViewerRefCanvas里，不勾选的话,仅仅在键鼠立体设备的情况下显示在stepViewerRefCanvas画布中")]
        public bool viewerWillBeInRefTranAllways = false;//自定义stepViewer始终显示在引用Canvas节点内部
        /// <summary>
        /// True when no showing actor is assigned, otherwise it reports the actor's active state.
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
            // Back-links the actor to this step; without one the window is still opened by auto
            // execution, tips and unlocking.
            if (actorForShowingTrigger != null)
            {
                actorForShowingTrigger.targetStep = this;
            }
            else
            {
                Debug.LogWarning("没有为" + stepName + "（" + this.gameObject.name + ")步骤指定显示步骤触发器的入口actorForShowingTrigger");
            }
        }

        protected override void OnAutoExecuteStep()
        {
            ShowTrigger();
        }
        /// <summary>
        /// Runs every frame to keep a head-relative window in front of the head; cases that
        /// ShowTrigger placed at the reference transform return early so the window stays fixed.
        /// </summary>
        private void Update()
        {
            if (tran != null)
            {
                if (choosing3DStepViewerRefTran != null)
                {
                    // With the always flag this block is skipped, so the window never leaves the
                    // reference placement.
                    if (!viewerWillBeInRefTranAllways)
                    {
                        // Same screen-type test as ShowTrigger: these types, or no controller
                        // manager, keep the reference placement, so nothing is updated.
                        if (CtrllerManager.instance == null ||
                            (CtrllerManager.instance.screenType == ScreenType.System3DHMD ||
                        CtrllerManager.instance.screenType == ScreenType.PC3DKeyboard0 ||
                        CtrllerManager.instance.screenType == ScreenType.PC3DKeyboard1))
                        {
                            return;
                        }
                        // AR follows the head at 0.5 forward and 0.15 down in head space, e.g. a
                        // head at the origin facing +Z puts the window at (0, -0.15, 0.5).
                        if (CtrllerManager.instance != null &&
                     (CtrllerManager.instance.screenType == ScreenType.ScreentAR))
                        {
                            tran.eulerAngles = CtrllerManager.instance.myCtrller.head.transform.eulerAngles;
                            tran.position = CtrllerManager.instance.myCtrller.head.transform.TransformPoint(new Vector3(0, -0.15f, 0.5f));
                            return;
                        }
                        // CtrllerManager.instance is not null here: without it the options stay
                        // at the reference transform.
                        tran.eulerAngles = CtrllerManager.instance.myCtrller.head.transform.eulerAngles;
                        // Other screen types sit 0.5 straight ahead of the head with no vertical
                        // offset.
                        tran.position = CtrllerManager.instance.myCtrller.head.transform.TransformPoint(new Vector3(0, 0f, 0.5f));
                        return;
                    }
                }
                else
                {//点击按钮显示步骤文本
                    // No reference transform: the window always takes the head's rotation, and its
                    // position is chosen by screen type.
                    tran.eulerAngles = CtrllerManager.instance.myCtrller.head.transform.eulerAngles;
                    if (CtrllerManager.instance != null &&
                        (CtrllerManager.instance.screenType == ScreenType.System3DHMD ||
                        CtrllerManager.instance.screenType == ScreenType.PC3DKeyboard0 ||
                        CtrllerManager.instance.screenType == ScreenType.PC3DKeyboard1))
                    {
                        // These types place the window 80% of the way from the head to the head's
                        // parent, e.g. head (0,1.6,0) and parent (0,0,0) give (0,0.32,0).
                        tran.position = CtrllerManager.instance.myCtrller.head.transform.position +
                            (CtrllerManager.instance.myCtrller.head.transform.parent.position - CtrllerManager.instance.myCtrller.head.transform.position) * 0.8f;


                        return;
                    }

                    // AR and the remaining types use the same head-space offsets as the
                    // reference-transform branch.
                    if (CtrllerManager.instance.screenType == ScreenType.ScreentAR)
                    {
                        tran.position = CtrllerManager.instance.myCtrller.head.transform.TransformPoint(new Vector3(0, -0.15f, 0.5f));
                        return;
                    }
                    tran.position = CtrllerManager.instance.myCtrller.head.transform.TransformPoint(new Vector3(0, 0f, 0.5f));
                }
            }
        }
     
        internal override void ShowStepTips()
        {
            // Turns the head to the tip camera's view first, only when both a tip camera and the
            // controller manager exist.
            if (tipCamera != null && CtrllerManager.instance != null)
            {
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(tipCamera, tipCameraTarget, null);
            }
            // Without an actor the tip opens the question; with one it only highlights the actor.
            if (actorForShowingTrigger == null)
            {
                ShowTrigger();
            }
            else
            {
                actorForShowingTrigger.ShowHighlight();
            }
            // Every tip deducts again, e.g. fullScoreOfStep 8 loses 2 per tip, with the running
            // total capped at the full score.
            MinusOperateScoreOfStepByRatio(0.25f, tipsContent + "【显示提示,扣1/4的分数】");
        }

        /// <summary>
        /// 生成交互界面
        /// </summary>
        public void ShowTrigger()
        {
            // Reuse path: only re-enables the window; Update refreshes its position where
            // placement is head-relative.
            if (tran != null)
            {
                tran.gameObject.SetActive(true);
                return;
            }
            // Must exist in a Resources folder under this name and carry a
            // CommonChoosable3DTrigger; it is instantiated without a parent, so localScale acts as
            // world scale.
            Transform typeTran = Resources.Load<Transform>("CommonChoose3DTriggerPrefab");
            tran = Instantiate<Transform>(typeTran);
            myStepTrigger = tran.GetComponent<CommonChoosable3DTrigger>();
            myStepTrigger.InitializeTrigger(this);

            if (choosing3DStepViewerRefTran != null)
            {
                // Always flag: copy the reference transform's scale, rotation and position on
                // every screen type.
                if (viewerWillBeInRefTranAllways)
                {
                    tran.localScale = choosing3DStepViewerRefTran.localScale;
                    tran.eulerAngles = choosing3DStepViewerRefTran.eulerAngles;
                    tran.position = choosing3DStepViewerRefTran.position;
                }//始终显示在引用Canvas节点内部
                else
                {
                  

                    // Without the flag, the reference placement is used only with no controller
                    // manager or on these three screen types; other types get a head-relative
                    // window.
                    if (CtrllerManager.instance == null ||
                        (CtrllerManager.instance.screenType == ScreenType.System3DHMD ||
                        CtrllerManager.instance.screenType == ScreenType.PC3DKeyboard0 ||
                        CtrllerManager.instance.screenType == ScreenType.PC3DKeyboard1))
                    {
                        tran.localScale = choosing3DStepViewerRefTran.localScale;
                        tran.eulerAngles = choosing3DStepViewerRefTran.eulerAngles;
                        tran.position = choosing3DStepViewerRefTran.position;
                    }//不在需要的画面中的时候才显示在引用Canvas节点内部
                    else
                    {
                        // AR ignores the camera's field of view and uses 30 degrees instead.
                        float fov = CtrllerManager.instance.myCtrller.head.myMainCam.fieldOfView;
                        if (CtrllerManager.instance.screenType == ScreenType.ScreentAR)
                        {
                            fov = 30;
                        }
                        // The 0.5f*2 factors multiply to 1, so tanDot is tan(fov/2); fov 60 gives
                        // about 0.577 and sidlen 0.1, while the AR value 30 gives about 0.268 and
                        // sidlen about 0.046.
                        float tanDot = Mathf.Tan(Mathf.Deg2Rad * fov * 0.5f) * 0.5f * 2;
                        float sidlen = tanDot / 0.577f * 0.1f;
                        tran.localScale = new Vector3(sidlen, sidlen, sidlen);

                    
                        // Faces the head's rotation and sits 0.5 ahead in head space, lowered by
                        // 0.15 on AR.
                        tran.eulerAngles = CtrllerManager.instance.myCtrller.head.transform.eulerAngles;

                        if (CtrllerManager.instance.screenType == ScreenType.ScreentAR)
                        {
                            tran.position = CtrllerManager.instance.myCtrller.head.transform.TransformPoint(new Vector3(0, -0.15f, 0.5f));
                        }
                        else
                        {
                            tran.position = CtrllerManager.instance.myCtrller.head.transform.TransformPoint(new Vector3(0, 0f, 0.5f));
                        }
                    }
                }
            }
            else
            {//点击按钮显示步骤文本
                // Same field-of-view scaling as the branch above; the three screen types below
                // replace it with their own scale.
                float fov = CtrllerManager.instance.myCtrller.head.myMainCam.fieldOfView;
                if (CtrllerManager.instance.screenType == ScreenType.ScreentAR)
                {
                    fov = 30;
                }
                float tanDot = Mathf.Tan(Mathf.Deg2Rad * fov * 0.5f) * 0.5f * 2;
                float sidlen = tanDot / 0.577f * 0.1f;//0.577 is the tan of 30Degree,0.1f is the offset from trans to canvas
                tran.localScale = new Vector3(sidlen, sidlen, sidlen);
                tran.eulerAngles = CtrllerManager.instance.myCtrller.head.transform.eulerAngles;
                if (CtrllerManager.instance != null &&
                    (CtrllerManager.instance.screenType == ScreenType.System3DHMD ||
                    CtrllerManager.instance.screenType == ScreenType.PC3DKeyboard0 ||
                    CtrllerManager.instance.screenType == ScreenType.PC3DKeyboard1))
                {
                    // The smaller divisor enlarges the window, e.g. fov 60 gives sidlen about
                    // 0.192 instead of 0.1.
                    sidlen = tanDot / 0.3f * 0.1f;//0.3 is tan(16.7),the toptional viewing angle for human eye,0.1f is the offset from trans to canvas
                    tran.localScale = new Vector3(sidlen, sidlen, sidlen);
                    // Same 80%-toward-parent position that Update keeps for these types.
                    tran.position = CtrllerManager.instance.myCtrller.head.transform.position +
                        (CtrllerManager.instance.myCtrller.head.transform.parent.position - CtrllerManager.instance.myCtrller.head.transform.position) * 0.8f;
                }
                else if (CtrllerManager.instance.screenType == ScreenType.ScreentAR)
                {
                    tran.position = CtrllerManager.instance.myCtrller.head.transform.TransformPoint(new Vector3(0, -0.15f, 0.5f));

                }
                else
                {
                    tran.position = CtrllerManager.instance.myCtrller.head.transform.TransformPoint(new Vector3(0, 0f, 0.5f));
                }
            }

            // Registers this step's GameObject as the trigger's target and activates the trigger.
            if (myStepTrigger != null)
            {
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
        /// Only drops the driver and trigger references; the window is neither hidden nor
        /// destroyed, and tran stays set so ShowTrigger reuses it.
        /// </summary>
        internal void ClearTrigger()
        {
            myDriver = null;
            myStepTrigger = null;
        }
        /// <summary>
        /// Locking hides the whole actor object.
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
        /// Unlocking does not re-enable the actor; it opens the window directly through
        /// ShowTrigger.
        /// </summary>
        public override void UnlockStep()
        {
            base.UnlockStep();
            ShowTrigger();
        }

    }
}
