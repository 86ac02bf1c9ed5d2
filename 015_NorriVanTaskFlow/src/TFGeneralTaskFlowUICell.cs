/*
 * Drives the UI cell for a task-flow resource. It finds the child TaskStepViewer, shows it, asks
 * it to load the task flow, then waits for the loaded main body so it can pick up its TaskFlowSrc.
 * LoadSrcUI is the normal entry point; in the Unity editor, Start also offers a test path that
 * loads an assigned curTaskFlowSrc directly. ShowSrc and HideSrc pass visibility changes to the
 * viewer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using NorriVan;
using NorriVan.Course;
using GeneralBehaviour;
using UnityEngine.Serialization;


namespace NorriVan.TaskFlow
{
    public class TFGeneralTaskFlowUICell : BaseSourceUICell
    {
        private TFGeneralTaskFlow myTaskFlow;

        private RectTransform taskFlowViewerRectTran;
        private TaskStepViewer myTaskStepViewer;
        private RectTransform toolLibViewerRectTran;
        protected ShowOrHideBehavior myTaskStepViewerShowOrHideBehavior;
        protected ShowOrHideBehavior myToolLibViewerShowOrHideBehavior;


        //以下是本地测试专用
        public TaskFlowSrc curTaskFlowSrc;
        /// <summary>
        /// Editor only: with a test source assigned, the viewer is found by its child name and
        /// loaded one frame later. Without one, an error is logged unless the cell's parent is
        /// named ActiveSrcList.
        /// </summary>
        void Start()
        {
            if (Application.platform == RuntimePlatform.WindowsEditor ||
                Application.platform == RuntimePlatform.OSXEditor)
            {
                if (curTaskFlowSrc != null)
                {
                    Debug.Log("编辑器编辑本地测试专用");

                    taskFlowViewerRectTran = transform.Find("TaskStepViewer").GetComponent<RectTransform>();
                    myTaskStepViewer = taskFlowViewerRectTran.GetComponent<TaskStepViewer>();
                    
                    StartCoroutine(LoadLocalTaskFlowSrc());
                }
                else
                {
                    if (transform.parent.name != "ActiveSrcList")
                    {
                        Debug.LogError("你必须为TFGeneralTaskFlowUICell脚本curTaskFlowSrc指定TaskFlowSrc脚本的物体。");
                    }
                }
            }
        }

        IEnumerator LoadLocalTaskFlowSrc()
        {
            yield return 0;

            if (curTaskFlowSrc != null)
            {
                myTaskStepViewer.LoadTaskFlowSrcUI(curTaskFlowSrc.gameObject);
            }
            else
            {
                Debug.Log("未指定目标资源，curTaskFlowSrc == null");
            }
        }

        /// <summary>
        /// InitializeBaseSrcUIInfo must run first, because it looks up taskFlowViewerRectTran,
        /// which the viewer lookup below needs. The cell also registers itself on the task flow as
        /// its UI cell.
        /// </summary>
        public void LoadSrcUI(TFGeneralTaskFlow _taskFlow, Action onExitAction = null)
        {
            InitializeBaseSrcUIInfo(_taskFlow, onExitAction);

            myTaskFlow = _taskFlow;
            myTaskFlow.MySrcUICell = this;
            myText.text = _taskFlow.Name;

            myTaskStepViewer = taskFlowViewerRectTran.GetComponent<TaskStepViewer>();
            StartCoroutine(LoadSrc());
        }

        protected override void InitializeBaseSrcUIInfo(TFSrcCell _mySrcCell, Action onExitAction = null)
        {
            base.InitializeBaseSrcUIInfo(_mySrcCell, onExitAction);
            srcBtn.image.sprite = CourseSrcUtility.instance.taskFlowIcon;
            taskFlowViewerRectTran = transform.Find("TaskStepViewer").GetComponent<RectTransform>();
            // Falls back to a UIShowOrHideViaScaleAlpha child when no ShowOrHideBehavior is found.
            myTaskStepViewerShowOrHideBehavior = GetComponentInChildren<ShowOrHideBehavior>();
            if (myTaskStepViewerShowOrHideBehavior == null)
            {
                myTaskStepViewerShowOrHideBehavior = gameObject.GetComponentInChildren<UIShowOrHideViaScaleAlpha>();
            }
        }

        protected IEnumerator LoadSrc()
        {
            yield return 0;

            myTaskStepViewerShowOrHideBehavior.Show();
            myTaskStepViewer.LoadTaskFlowSrc(myTaskFlow);
            // Polls every frame with no limit until the task flow's main body exists; nothing
            // after this loop runs before then.
            do
            {
                yield return 0;
            } while (myTaskFlow.MyMainBody == null);
            //加载后操作-------------
            curTaskFlowSrc = myTaskFlow.MyMainBody.GetComponent<TaskFlowSrc>();
            // The data container is added only when the task flow has a non-empty ID.
            if (!string.IsNullOrEmpty(myTaskFlow.ID))
            {
                curTaskFlowSrc.gameObject.AddComponent<TaskFlowOpDataContainer>();
            }
        }

        public override void ShowSrc()
        {
            base.ShowSrc();
            myTaskStepViewer.ShowTaskFlowSrc();
        }

        public override void HideSrc()
        {
            myTaskStepViewer.HideTaskFlowSrc();
            myTaskStepViewer.CloseWindow();
        }
        
    }
}
