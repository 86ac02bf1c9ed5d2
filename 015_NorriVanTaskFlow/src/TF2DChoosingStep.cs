/*
 * Defines a multiple-choice step whose options are set in the inspector as
 * Choosable2DTriggerOptionInfo entries. On entering, the step loads a choice window from
 * Resources. It places the window either in a world-space reference canvas or under the task
 * flow's step viewer. It then hands itself and the after-answer behaviour to the window's
 * Choosable2DTrigger. Auto-execution goes through that trigger reference, so it depends on OnEnter
 * having run first.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.TaskFlow
{
    [Serializable]
    public class Choosable2DTriggerOptionInfo
    {
        public string optionText;
        public Sprite optionImage;
        public bool isAnswer;
        [Header("选择该选项确定后会触发的事件")]
        public UnityEvent selectedEvent;
        /// <summary>
        /// Internal and not marked SerializeField, so Unity neither serializes it nor shows it in
        /// the inspector.
        /// </summary>
        internal bool isSelected;
    }

    public class TF2DChoosingStep : TFStep
    {
        [Tooltip("选择题的题目")]
        [TextArea(1, 10)]
        public string titleStr;//题目

        [Tooltip("2-4个选项的设置")]
        public Choosable2DTriggerOptionInfo[] choosable2DTriggerOptionInfos;//选项列表

        [Tooltip("答案解析文字段落")]
        [TextArea(1, 10)]
        public string analysisStr;//最后题目解析段落

        /// <summary>
        /// Assigned in OnEnter from the spawned window and stays null until then.
        /// </summary>
        private Choosable2DTrigger myStepTrigger;

        [Header("选择完毕显示答案后点击确定执行的行为")]
        public ResponseBehaviour responseBehaviourWhenTrigger;//提交后该步骤的下一步，选择程序是跳转到选择动画到场景中，还是直接进入下一个步骤

        [Header("本步骤的触发相机是否处于动态跟随TriggerCamera的状态")]
        public bool followTriggerCamera;


        //关于二次元ui及3D 选择答案时的初始化
        [Header("步骤查看和选择题等需要直接设置在场景中的情况下，在场景中设置好Canvas，设为WorldSpace模式，调成1920*1080，在场景中摆好位置")]
        public Canvas stepViewerRefCanvas;

        [Header("勾选的话StepViewer会始终生成在stepViewerRefCanvas里，不勾选的话,仅仅在键鼠立体设备的情况下显示在stepViewerRefCanvas画布中")]
        public bool viewerWillBeInRefCanvasAllways;

        /// <summary>
        /// Exposes the second child camera that TFStep.ParsePreCam took as the trigger camera, or
        /// null when fewer than two were found.
        /// </summary>
        internal Camera TriggerCam { get => triggerCam; }
        protected override void Start()
        {
            base.Start();
        }
        protected override void InitializeStep()
        {
            Debug.Log("任务流Text选择步骤初始化完毕！");
        }


        protected override void OnEnter()
        {
            base.OnEnter();
            // Loaded by name from a Resources folder; its root must carry a Choosable2DTrigger,
            // since that component is fetched from the instance below.
            RectTransform responseJumpPrefab = Resources.Load<RectTransform>("2DChoosingWinPrefab");


            RectTransform responseJump;
            // The reference canvas is used when the always flag is set, or when the controller
            // manager exists and reports one of the three head-mounted screen types; every other
            // case, including no reference canvas, parents the window under the flow's step
            // viewer.
            if (stepViewerRefCanvas != null)
            {
                if (viewerWillBeInRefCanvasAllways)
                {
                    responseJump = Instantiate(responseJumpPrefab, stepViewerRefCanvas.transform);
                    // Centre anchors and pivot with a zero 3D position put the window in the
                    // middle of the reference canvas.
                    responseJump.anchorMin = new Vector2(0.5f, 0.5f);
                    responseJump.anchorMax = new Vector2(0.5f, 0.5f);
                    responseJump.pivot = new Vector2(0.5f, 0.5f);
                    responseJump.anchoredPosition3D = new Vector3();

                    // The Pointer3D raycast target is added only if absent, so 3D pointers can hit
                    // the world-space canvas.
                    if (stepViewerRefCanvas.GetComponent<HTC.UnityPlugin.Pointer3D.CanvasRaycastTarget>() == null)
                    {
                        stepViewerRefCanvas.gameObject.AddComponent<HTC.UnityPlugin.Pointer3D.CanvasRaycastTarget>();
                    }
                }
                else
                {
                    if(GeneralCtrller.CtrllerManager.instance != null)
                    {
                        if (GeneralCtrller.CtrllerManager.instance.screenType == GeneralCtrller.ScreenType.HTCVIVE
                        || GeneralCtrller.CtrllerManager.instance.screenType == GeneralCtrller.ScreenType.PSVR_HMD
                        || GeneralCtrller.CtrllerManager.instance.screenType == GeneralCtrller.ScreenType.SIM_HMD)//键鼠立体设备的情况下显示在stepViewerRefCanvas画布中
                        {
                            responseJump = Instantiate(responseJumpPrefab, stepViewerRefCanvas.transform);
                            responseJump.anchorMin = new Vector2(0.5f, 0.5f);
                            responseJump.anchorMax = new Vector2(0.5f, 0.5f);
                            responseJump.pivot = new Vector2(0.5f, 0.5f);
                            responseJump.anchoredPosition3D = new Vector3();

                            if (stepViewerRefCanvas.GetComponent<HTC.UnityPlugin.Pointer3D.CanvasRaycastTarget>() == null)
                            {
                                stepViewerRefCanvas.gameObject.AddComponent<HTC.UnityPlugin.Pointer3D.CanvasRaycastTarget>();
                            }
                        }
                        else
                        {
                            responseJump = Instantiate(responseJumpPrefab, myTask.MyTaskFlowSrc.myTaskStepViewer.transform);
                        }
                    }
                    else
                    {
                        responseJump = Instantiate(responseJumpPrefab, myTask.MyTaskFlowSrc.myTaskStepViewer.transform);
                    }
                }
            }
            else
            {
                responseJump = Instantiate(responseJumpPrefab, myTask.MyTaskFlowSrc.myTaskStepViewer.transform);
            }

            
            
            // The response behaviour is copied after InitializeTrigger, so it is not yet set on
            // the trigger while that call runs.
            myStepTrigger = responseJump.GetComponent<Choosable2DTrigger>();
            myStepTrigger.InitializeTrigger(this);
            myStepTrigger.responseBehaviourWhenTrigger = responseBehaviourWhenTrigger;
        }

        protected override void OnAutoExecute()
        {
            // Base AutoExecute has already zeroed this step's score before this runs; a trigger
            // exists only if OnEnter ran.
            myStepTrigger.AutoExecuteTrigger();
        }

        protected override void ShowHighLighter(float duration = 0)
        {
            // Passes 0 whatever duration was asked, so the base class starts no delayed-hide
            // coroutine and outlines stay on until HideHighLighter.
            base.ShowHighLighter(0);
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
