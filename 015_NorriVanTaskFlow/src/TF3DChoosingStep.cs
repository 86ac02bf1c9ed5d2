/*
 * Shows a 3D choice question as a viewer object loaded from the Resources prefab
 * "Choose3DTriggerPrefab" when the step is entered. The viewer is placed either at an inspector
 * reference transform or in front of the controller head. OnEnter creates the viewer, keeps its
 * Transform in tran, takes its Choosable3DTrigger into myStepTrigger and hands that trigger this
 * step. Update then keeps tran aligned with the head on each frame for the screen types that are
 * not pinned to the reference. OnAutoExecute and ShowHighLighter read myStepTrigger, so they
 * depend on OnEnter having run first.
 */
using UnityEngine;
using NorriVan;
using GeneralBehaviour;

using GeneralCtrller;
using GeneralRichText;

using UnityEngine.UI;
using DG.Tweening;
using EPOOutline;
using DG.Tweening.Core.Enums;
using UnityEngine.Events;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 3D选择题步骤
    /// </summary>
    public class TF3DChoosingStep : TFStep
    {
        /// <summary>
        /// 选择步骤题目
        /// </summary>

        [TextArea(1, 10), Tooltip("选择题的题目")]
        public string titleStr;

        /// <summary>
        /// 选择答案
        /// </summary>
        [Tooltip("2-4个选项的设置")]
        public Choosable3DTriggerOptionInfo[] choosableTriggerOptionInfos;

        /// <summary>
        /// 解析
        /// </summary>
        [TextArea(1, 10), Tooltip("答案解析文字段落")]
        public string analysisStr;

        /// <summary>
        /// 步骤触发器
        /// </summary>
        private Choosable3DTrigger myStepTrigger;

        /// <summary>
        /// 步骤通过触发器时的行为
        /// </summary>
        [Header("选择完毕显示答案后点击确定执行的行为")]
        public ResponseBehaviour responseBehaviourWhenTrigger;

        #region "额外功能附加组件"

        public TaskDatum myDatum;

        /// <summary>
        /// 本步骤的触发相机
        /// </summary>
        internal Camera TriggerCam { get => triggerCam; }

        [Header("本步骤的触发相机是否处于动态跟随TriggerCamera的状态")]
        public bool followTriggerCamera;

        #endregion

        #region "StepViewer"

        /// <summary>
        /// StepViewer
        /// </summary>
        private Transform tran;

        /// <summary>
        /// When set, OnEnter copies this transform's scale, rotation and position onto the viewer
        /// in three cases: viewerWillBeInRefTranAllways is on, the screen type is ScreenType.键鼠, 混合
        /// or 手柄, or there is no CtrllerManager. Otherwise the viewer is sized from the camera
        /// field of view and put in front of the head.
        /// </summary>
        [Header("步骤查看和选择题等需要直接设置在场景中的情况下，在场景中设置好Canvas，设为WorldSpace模式，调成1920*1080，在场景中摆好位置")]
        public Transform choosing3DStepViewerRefTran;
        /// <summary>
        /// When true, the reference transform is used for every screen type, and Update does not
        /// move the viewer while the reference is set.
        /// </summary>
        [Header("勾选的话StepViewer会始终生成在stepViewerRefCanvas里，不勾选的话,仅仅在键鼠立体设备的情况下显示在stepViewerRefCanvas画布中")]
        public bool viewerWillBeInRefTranAllways = false;

        #endregion
        protected override void InitializeStep()
        {
            Debug.Log("任务流3D选择步骤初始化完毕！");
        }

        /// <summary>
        /// Nothing happens until OnEnter has created tran.
        /// </summary>
        private void Update()
        {
            if (tran != null)
            {
                if (choosing3DStepViewerRefTran != null)
                {
                    // Follows the head only in the screen types that OnEnter did not pin to the
                    // reference transform, so a pinned viewer stays where it was placed.
                    if (!viewerWillBeInRefTranAllways
                      && (CtrllerManager.instance != null
                   && (CtrllerManager.instance.screenType != ScreenType.键鼠
                   && CtrllerManager.instance.screenType != ScreenType.混合
                   && CtrllerManager.instance.screenType != ScreenType.手柄)))
                    {
                        // This branch is reached only when CtrllerManager.instance is not null.
                        tran.eulerAngles = CtrllerManager.instance.myCtrller.head.transform.eulerAngles;

                        // For ScreenType.立体 the viewer sits 0.15 lower, with the same 0.5 forward
                        // offset in the head's local space as OnEnter uses.
                        if (CtrllerManager.instance.screenType == ScreenType.立体)
                        {
                            tran.position = CtrllerManager.instance.myCtrller.head.transform.TransformPoint(new Vector3(0.0f, -0.15f, 0.5f));
                        }
                        else
                        {
                            tran.position = CtrllerManager.instance.myCtrller.head.transform.TransformPoint(new Vector3(0.0f, 0f, 0.5f));
                        }
                    }
                }
                else
                {
                    // Without a reference transform, the viewer is re-placed 0.5 ahead of the head
                    // every frame for every screen type. This includes ScreenType.键鼠, 混合 and 手柄,
                    // which OnEnter had placed 80% of the way toward the head's parent.
                    tran.eulerAngles = CtrllerManager.instance.myCtrller.head.transform.eulerAngles;
                    tran.position = CtrllerManager.instance.myCtrller.head.transform.TransformPoint(new Vector3(0.0f, 0f, 0.5f));
                }
            }


        }

        protected override void OnEnter()
        {
            base.OnEnter();
            //创建StepViewer
            tran = UnityEngine.Object.Instantiate<Transform>(Resources.Load<Transform>("Choose3DTriggerPrefab"));
            myStepTrigger = tran.GetComponent<Choosable3DTrigger>();
            // The trigger must be initialized with this step before OnAutoExecute or
            // ShowHighLighter use it.
            myStepTrigger.InitializeTrigger(this);

            if (choosing3DStepViewerRefTran != null)
            {
                if (viewerWillBeInRefTranAllways)
                {
                    tran.localScale = choosing3DStepViewerRefTran.localScale;
                    tran.eulerAngles = choosing3DStepViewerRefTran.eulerAngles;
                    tran.position = choosing3DStepViewerRefTran.position;
                }
                else if (CtrllerManager.instance == null
                    || (CtrllerManager.instance.screenType == ScreenType.键鼠
                || CtrllerManager.instance.screenType == ScreenType.混合
                || CtrllerManager.instance.screenType == ScreenType.手柄))
                {
                    tran.localScale = choosing3DStepViewerRefTran.localScale;
                    tran.eulerAngles = choosing3DStepViewerRefTran.eulerAngles;
                    tran.position = choosing3DStepViewerRefTran.position;
                }
                else
                {
                    // ScreenType.立体 ignores the camera's own field of view and uses 45 degrees.
                    var fovTemp = CtrllerManager.instance.myCtrller.head.myMainCam.fieldOfView;
                    if (CtrllerManager.instance.screenType == ScreenType.立体)
                    {
                        fovTemp = 45;
                    }
                    // tan(fov/2) × 0.5 × 2 is the visible height at 0.5 ahead of the camera,
                    // matching the 0.5 forward offset used for the position. That height is
                    // divided by 0.577 and scaled by 0.1. With fov 45: tan 22.5° ≈ 0.414, /0.577 ≈
                    // 0.718, ×0.1 ≈ 0.072.
                    var my3DStepViewerScale = Mathf.Tan(Mathf.Deg2Rad * fovTemp / 2) * 0.5f * 2 / 0.577f * 0.1f;
                    tran.localScale = new Vector3(my3DStepViewerScale, my3DStepViewerScale, my3DStepViewerScale);

                    tran.eulerAngles = CtrllerManager.instance.myCtrller.head.transform.eulerAngles;
                    if (CtrllerManager.instance.screenType == ScreenType.立体)
                    {
                        tran.position = CtrllerManager.instance.myCtrller.head.transform.TransformPoint(new Vector3(0.0f, -0.15f, 0.5f));
                    }
                    else
                    {
                        tran.position = CtrllerManager.instance.myCtrller.head.transform.TransformPoint(new Vector3(0.0f, 0f, 0.5f));
                    }
                }
            }
            else
            {
                var fovTemp = CtrllerManager.instance.myCtrller.head.myMainCam.fieldOfView;
                if (CtrllerManager.instance.screenType == ScreenType.立体)
                {
                    fovTemp = 45;
                }
                // This is the same visible height at 0.5 ahead as above; with a 60 degree field of
                // view it is about 0.577.
                var disFromPoint = Mathf.Tan(Mathf.Deg2Rad * fovTemp / 2) * 0.5f * 2;
                // With that 0.577 height, the scale comes out at about 0.1.
                var my3DStepViewerScale = disFromPoint / 0.577f * 0.1f;
                tran.localScale = new Vector3(my3DStepViewerScale, my3DStepViewerScale, my3DStepViewerScale);

                tran.eulerAngles = CtrllerManager.instance.myCtrller.head.transform.eulerAngles;
                if (CtrllerManager.instance.screenType == ScreenType.键鼠
                || CtrllerManager.instance.screenType == ScreenType.混合
                || CtrllerManager.instance.screenType == ScreenType.手柄)
                {
                    // ScreenType.键鼠, 混合 and 手柄 divide by 0.3 instead, which makes the viewer
                    // larger: with a 60 degree field of view, 0.577 / 0.3 × 0.1 ≈ 0.19.
                    my3DStepViewerScale = disFromPoint / 0.3f * 0.1f;
                    tran.localScale = new Vector3(my3DStepViewerScale, my3DStepViewerScale, my3DStepViewerScale);

                    // Places the viewer 80% of the way from the head toward the head's parent
                    // position, rather than ahead of the head.
                    tran.position = CtrllerManager.instance.myCtrller.head.transform.position
                        + (CtrllerManager.instance.myCtrller.head.transform.parent.position - CtrllerManager.instance.myCtrller.head.transform.position) * 0.8f;
                }
                else
                {
                    if (CtrllerManager.instance.screenType == ScreenType.立体)
                    {

                        tran.position = CtrllerManager.instance.myCtrller.head.transform.TransformPoint(new Vector3(0.0f, -0.15f, 0.5f));
                    }
                    else
                    {
                        tran.position = CtrllerManager.instance.myCtrller.head.transform.TransformPoint(new Vector3(0.0f, 0f, 0.5f));
                    }
                }
            }
        }

        protected override void OnAutoExecute()
        {
            // Lets the trigger answer the question itself; myStepTrigger is only set once OnEnter
            // has run.
            myStepTrigger.AutoExecuteTrigger();
        }

        protected override void ShowHighLighter(float duration = 0f)
        {
            // The base always receives 0, whatever duration the caller passed.
            base.ShowHighLighter(0);

            // Only logs when the step has not been entered yet; in either case no further
            // highlighting happens here.
            if (myStepTrigger == null)
            {
                Debug.Log("没指定myStepTrigger");
                return;
            }

        }

        protected override void HideHighLighter()
        {
            base.HideHighLighter();
        }
    }
}
