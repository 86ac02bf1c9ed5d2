/*
 * Abstract base for one scored step of a task flow, placed under a TFTask in the hierarchy. Awake
 * binds the parent task and claims up to two child cameras as enter and trigger viewpoints. Start
 * creates the SrcOpStep record and runs the subclass's InitializeStep. Enter aligns the head to
 * the enter camera and calls the OnEnter hook. Finishing, by manual submit or a direct FinishSelf
 * call, turns the accumulated deductions into a score, fills the record and asks the task to
 * update its status.
 */
using EPOOutline;
using System;
using System.Collections;
using System.Collections.Generic;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.Events;


namespace NorriVan.TaskFlow {
    public abstract class TFStep : MonoBehaviour
    {
        [Tooltip("该步骤的名称")]
        public string stepName = "";


        [Tooltip("该步骤所要做的操作提示")]
        [TextArea(1, 8)]
        public string tipsContent;

        /// <summary>
        /// Outlines toggled together by the highlight methods; the list starts empty.
        /// </summary>
        protected List<Outlinable> tipsHighlightersList = new List<Outlinable>();

        [Header("指定该步骤的满分，为零则表明服从平均分配所在子任务的分数，不服从的优先分配分数，剩下的再平均")]
        public float fullScoreOfStep = 0;
        internal float showFullScoreOfStep;

        /// <summary>
        /// Truncates to one decimal: 12.37 becomes 123.7, is cast to 123, and gives 12.3.
        /// </summary>
        public float GetFullScoreOfStep => ((int)(fullScoreOfStep * 10)) / 10.0f;

        [Space(10)]
        [Tooltip("进入该步骤时触发的事件")]
        public UnityEvent enterEvent;
        /// <summary>
        /// Optional UI callback fired first in Enter, before the camera move and OnEnter.
        /// </summary>
        internal Action uiEventEntering;

        [Tooltip("完成该步骤时触发的事件")]
        public UnityEvent finishEvent;
        /// <summary>
        /// Optional UI callback fired last in FinishSelf, after the task has re-evaluated its
        /// status.
        /// </summary>
        internal Action uiEventExit;

        protected Camera enterCam; //进入该步骤时，相机自动对准的角度
        protected Transform enterCamTarget;
        protected Camera triggerCam; //触发该步骤时，相机自动对准的角度
        protected Transform triggerCamTarget;

        protected TFTask myTask;
        protected bool finished;

        private int numInTask;//在本任务里面是第几个操作步骤

        internal bool IsFinished => finished;

        internal int NumInTask { get => numInTask; set => numInTask = value; }

        protected abstract void InitializeStep();

        /// <summary>
        /// Running total of deductions, held between 0 and fullScoreOfStep by every deduction
        /// method.
        /// </summary>
        private float minusScoreOfStep;
        private float scoreOfStep; //step最终得分
        internal float ScoreOfStep => scoreOfStep;

        /// <summary>
        /// Set only in CalScoreOfStep, so it stays 0 until the step finishes.
        /// </summary>
        public float percentScoreOfStepPercent { get; protected set; } = 0;//该步骤得分占满分的百分比

        internal bool switchNextStepNeedManual;//切换到下一步是否需要手动执行

        /// <summary>
        /// Created in Start; the deduction methods append to its scoringModel, so they need Start
        /// to have run.
        /// </summary>
        public SrcOpStep srcOpStep { get; protected set; }

        protected virtual void Awake()
        {
            // Expects a TFTask on this object or a parent; FinishSelf and the record code
            // dereference it.
            myTask = transform.GetComponentInParent<TFTask>();

            // An empty name falls back to the GameObject's name.
            if (stepName == "")
            {
                stepName = transform.name;
            }

            ParsePreCam();
        }

        private void ParsePreCam()
        {
            //预处理摄像机，主要是在任务评估体的界面空间里查找摄像机并处理
            Camera[] camArray = transform.GetComponentsInChildren<Camera>();
            // Step cameras only mark viewpoints: each is disabled and loses its AudioListener, so
            // it neither renders nor adds a second listener to the scene.
            foreach (var cam in camArray)
            {
                cam.enabled = false;
                if (cam.GetComponent<AudioListener>())
                {
                    Destroy(cam.GetComponent<AudioListener>());
                }
            }
            if (camArray.Length != 0)
            {
                // Child order decides the role: the first camera found is the enter viewpoint, the
                // second the trigger viewpoint, and any further ones are ignored.
                enterCam = camArray[0];

                if (enterCam.transform.childCount > 0)
                {
                    enterCamTarget = enterCam.transform.GetChild(0);
                    // An existing first child is moved onto the camera's local forward axis,
                    // keeping only its depth, so it acts as a look-at point straight ahead.
                    enterCamTarget.localPosition = new Vector3(0, 0, enterCamTarget.localPosition.z);
                }
                else
                {
                    // Without a child, a new empty object one unit ahead of the camera serves as
                    // the target.
                    GameObject tempGo = new GameObject();
                    enterCamTarget = tempGo.transform;
                    enterCamTarget.SetParent(enterCam.transform);
                    enterCamTarget.localPosition = new Vector3(0, 0, 1);
                }

                //摄像机1-查，一般不能超过两个
                if (camArray.Length > 1)
                {
                    triggerCam = camArray[1];

                    if (triggerCam.transform.childCount > 0)
                    {
                        triggerCamTarget = triggerCam.transform.GetChild(0);
                        triggerCamTarget.localPosition = new Vector3(0, 0, triggerCamTarget.localPosition.z);
                    }
                    else
                    {
                        GameObject tempGo = new GameObject();
                        triggerCamTarget = tempGo.transform;
                        triggerCamTarget.SetParent(triggerCam.transform);
                        triggerCamTarget.localPosition = new Vector3(0, 0, 1);
                    }

                }
            }
        }

        protected virtual void Start()
        {
            srcOpStep = new SrcOpStep();
            InitializeStep();
        }
        internal void Enter()
        {
            // Start stamp for the record; RecordSrcOpStepInfo subtracts it from the end stamp.
            srcOpStep.startTime = GeneralUtility.GetLongTimeStamp();
            if (uiEventEntering != null) uiEventEntering();
            if (enterCam != null)
            {
                // Needs the controller manager singleton whenever the step has an enter camera.
                GeneralCtrller.CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(enterCam, enterCamTarget, null);
            }
            // Subclass setup runs before the inspector enterEvent, so listeners see the step
            // already prepared.
            OnEnter();
            if (enterEvent != null)
            {
                enterEvent.Invoke();
            }
        }

        protected virtual void OnEnter()
        {

        }

        public void AutoExecute()
        {
            // Deducting the full score clamps the total at fullScoreOfStep, so an auto-completed
            // step scores 0; the subclass hook then performs the step.
            MinusScoreOfStep(fullScoreOfStep, "");
            if (TipsWinManager.Instance != null) TipsWinManager.Instance.ShowTips("正在自动完成本步骤操作，自动完成步骤不得分。", 0f);
            OnAutoExecute();
        }

        protected virtual void OnAutoExecute()
        {

        }

        public void SubmitStepManuall()
        {
            OnSubmitStep();
            // OnSubmitStep lets subclasses act before the shared finishing sequence.
            FinishSelf();
        }

        protected virtual void OnSubmitStep()
        {

        }
        internal void FinishSelf()
        {
            if (finishEvent != null)
            {
                finishEvent.Invoke();
            }
            // Order matters: the flow's finished-steps counter is raised before the record reads
            // it as its sequence number. The score is computed before the record copies it and
            // before the task judges its status.
            finished = true;
            myTask.MyTaskFlowSrc.HaveFinishedStepsCount++;
            CalScoreOfStep();
            RecordSrcOpStepInfo();
            myTask.JudgeAndUpdateTaskStatus();
            if (uiEventExit != null) uiEventExit();
        }

        private void RecordSrcOpStepInfo()
        {
            Debug.Log("RecordSrcOpStepInfo:" + stepName);
            srcOpStep.seq = myTask.MyTaskFlowSrc.HaveFinishedStepsCount;
            srcOpStep.title = stepName;
            srcOpStep.endTime = GeneralUtility.GetLongTimeStamp();
            // The stamp difference is divided by 1000 and truncated; expectTime is simply given
            // the same value.
            srcOpStep.timeUsed = (int)((srcOpStep.endTime - srcOpStep.startTime) / 1000);
            srcOpStep.expectTime = srcOpStep.timeUsed;
            // Both scores are truncated to int here, while the evaluation text keeps one decimal.
            srcOpStep.maxScore = (int)fullScoreOfStep;
            srcOpStep.score = (int)scoreOfStep;
            srcOpStep.repeatCount = 1;

            // Grades by share of the full score with strict bounds: 9 of 10 gives 0.9, which is
            // not above 0.9, so it is graded 良; 5 of 10 falls through to 差.
            if (percentScoreOfStepPercent > 0.9f)
            {
                srcOpStep.evaluation = "【" + scoreOfStep.ToString("F1") + "(优)】";
            }
            else if (percentScoreOfStepPercent > 0.7f)
            {
                srcOpStep.evaluation = "【" + scoreOfStep.ToString("F1") + "(良)】";
            }
            else if (percentScoreOfStepPercent > 0.5f)
            {
                srcOpStep.evaluation = "【" + scoreOfStep.ToString("F1") + "(中)】";
            }
            else
            {
                srcOpStep.evaluation = "【" + scoreOfStep.ToString("F1") + "(差)】";
            }

            srcOpStep.remarks = tipsContent;
            srcOpStep.ext_data = null;
        }
        

        internal void ShowTips() {
            Debug.Log("提示：" + tipsContent);
            if (TipsWinManager.Instance != null) TipsWinManager.Instance.ShowTips(tipsContent, 3f);
            // Asking for a hint costs a quarter of the step's full score and lights the outlines
            // for 3 seconds.
            MinusOperateScoreOfTask(0.25f);
            ShowHighLighter(3);
        }

        /// <summary>
        /// 显示高亮提示
        /// </summary>
        /// <param name="duration">持续时间</param>
        protected virtual void ShowHighLighter(float duration = 0)
        {
            foreach (Outlinable o in tipsHighlightersList)
            {
                o.enabled = true;
                o.FrontParameters.Enabled = true;
            }
            // A positive duration schedules hiding; 0 leaves the outlines on until
            // HideHighLighter.
            if (duration > 0) StartCoroutine(DelayToHideHighlighter(duration));
        }

        IEnumerator DelayToHideHighlighter(float duration = 3)
        {
            yield return new WaitForSeconds(duration);
            foreach (Outlinable o in tipsHighlightersList)
            {
                o.enabled = false;
                o.FrontParameters.Enabled = false;
            }
        }

        protected virtual void HideHighLighter()
        {
            foreach (Outlinable o in tipsHighlightersList)
            {
                o.enabled = false;
                o.FrontParameters.Enabled = false;
            }
        }

        private void CalScoreOfStep()
        {
            // Example: a full score of 10 with 2.5 deducted gives 7.5 and a ratio of 0.75.
            scoreOfStep = fullScoreOfStep - minusScoreOfStep;
            percentScoreOfStepPercent = scoreOfStep / fullScoreOfStep;
            // The reasonable-operation note is written only when nothing was deducted; otherwise
            // scoringModel keeps the appended deduction messages.
            if (Mathf.Approximately(minusScoreOfStep, 0))
            {
                srcOpStep.scoringModel = "本步操作合理。";
            }
        }

        /// 步骤中扣分，其实主要是调用任务中的扣分逻辑
        /// 但是注意任务扣分调用后是0-1的比率，而步骤中，
        /// 实际上是根据总分进行扣分，也是为了更方便点，不用根据总分再去计算比率
        ///  
        public void MinusScoreOfStep(float _scoreWillBeMinused, string reason = "")
        {
            // Takes an absolute amount: with a full score of 10, deducting 4 then 8 totals 12,
            // which is clamped to 10. The default message quotes showFullScoreOfStep rather than
            // fullScoreOfStep.
            minusScoreOfStep = Mathf.Clamp(minusScoreOfStep + _scoreWillBeMinused, 0, fullScoreOfStep);
            // A non-empty reason replaces the default text, both in the record and in the tip
            // shown.
            string content = string.IsNullOrEmpty(reason) ? "操作错误扣分，从本步骤总分(" + showFullScoreOfStep.ToString() + "分)中扣除" + _scoreWillBeMinused.ToString() + "分；" : reason;
            srcOpStep.scoringModel += content;
            if (TipsWinManager.Instance != null) TipsWinManager.Instance.ShowTips(content, 0f);
        }
        /// <summary>
        /// 步骤中扣分-方式1【按比率扣除本步骤总分的某比例分数】
        /// </summary>
        /// <param name="rationValue"></param>
        public void MinusOperateScoreOfStepByRatio(float rationValue = 1, string reason = "")
        {
            rationValue = Mathf.Clamp(rationValue, 0, 1);
            // The amount is a share of the full score rounded to one decimal: a full score of 10
            // at ratio 0.25 gives 2.5. A ratio outside 0..1 is clamped first.
            float value = Mathf.RoundToInt(fullScoreOfStep * rationValue * 10) / 10f;
            minusScoreOfStep = Mathf.Clamp(minusScoreOfStep + value, 0, fullScoreOfStep);
            string content = string.IsNullOrEmpty(reason) ? "操作错误扣分：从本步骤总分(" + GetFullScoreOfStep.ToString() + "分)中扣除" + value.ToString() + "分；" : reason;
            srcOpStep.scoringModel += content;
            if (TipsWinManager.Instance != null) TipsWinManager.Instance.ShowTips(content, 0f);
        }
        /// <summary>
        /// 步骤中扣分,这里的步骤其实都是任务具体操作步骤，几与所属task这个级别一样的概念
        /// 按比率扣除任务（本步骤）总分的分数，默认扣除全部分数
        /// 这部分主要是定性的扣分主要是调用任务中的扣分逻辑
        /// 但是注意任务扣分调用后是0-1的比率，而步骤中，
        /// 实际上是根据总分进行扣分，也是为了更方便点，不用根据总分再去计算比率
        /// </summary>
        /// <param name="rateValue"></param>
        public void MinusOperateScoreOfTask(float rateValue = 1f, string reason = "")
        {
            rateValue = Mathf.Clamp(rateValue, 0, 1);
            // Same arithmetic and record handling as MinusOperateScoreOfStepByRatio, except that
            // it defaults to the whole score.
            float value = Mathf.RoundToInt(fullScoreOfStep * rateValue * 10) / 10f;
            minusScoreOfStep = Mathf.Clamp(minusScoreOfStep + value, 0, fullScoreOfStep);
            string content = string.IsNullOrEmpty(reason) ? "操作错误扣分：从本步骤总分(" + GetFullScoreOfStep.ToString() + "分)中扣除" + value.ToString() + "分；" : reason;
            srcOpStep.scoringModel += content;
            if (TipsWinManager.Instance != null) TipsWinManager.Instance.ShowTips(content, 0f);
        }

    }

}
