/*
 * Runs one sub-task as a sequence of child TFStep components and keeps its score. Awake gathers
 * and numbers the steps and finds the owning TFTaskGroup and TaskFlowSrc. SetStepScore turns each
 * step's fullScoreOfStep into points out of fullScoreOfTask. Enter fires the start events and
 * enters the first step; each later call to JudgeAndUpdateTaskStatus enters the next step, or the
 * first unfinished one when stepsBySort is off, until none remain and TaskFlowSrc.FinishCurTask is
 * called. FinishOnlyByTFMission totals the step scores and fires the exit events.
 */
using UnityEngine;
using UnityEngine.Events;
using GeneralCtrller;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 任务流子任务类
    /// </summary>
    public class TFTask : MonoBehaviour
    {
        /// <summary>
        /// 子任务的ID号
        /// </summary>
        private string taskID;

        /// <summary>
        /// 获得子任务ID号
        /// </summary>
        public string GetTaskID { get => taskID; }

        /// <summary>
        /// 设置子任务ID号
        /// </summary>
        internal string SetTaskID { set => taskID = value; }

        /// <summary>
        /// 子任务是否按步骤的顺序逐步进行
        /// </summary>
        public bool stepsBySort = true;
        #region "额外功能附加组件"

        /// <summary>
        /// TaskFlowSrc引用
        /// </summary>
        private TaskFlowSrc myTaskFlowSrc;

        /// <summary>
        /// TaskFlowSrc引用（属性）
        /// </summary>
        internal TaskFlowSrc MyTaskFlowSrc { get => myTaskFlowSrc; }

        /// <summary>
        /// 手动写入当前子任务步骤的名称
        /// </summary>
        public string nameOfTask;

        /// <summary>
        /// 手动写入任务的描述
        /// </summary>
        public string descriptOfTask;

        /// <summary>
        /// 子任务的满分
        /// </summary>
        public float fullScoreOfTask;

        /// <summary>
        /// 步骤中的扩展音频信息
        /// </summary>
        public ExtAudio[] extAudios;

        /// <summary>
        /// 任务中的扩展视频信息
        /// </summary>
        public ExtVideo[] extVideos;

        /// <summary>
        /// 任务中的扩展文本信息
        /// </summary>
        public ExtText[] extTexts;

        /// <summary>
        /// 任务中的扩展图片信息
        /// </summary>
        public ExtPicture[] extPictures;

        /// <summary>
        /// 是否已经匹配了完成该子任务的条件
        /// </summary>
        private bool haveMatchedNeedCondition;

        /// <summary>
        /// 是否已经匹配了完成该子任务的条件（属性）
        /// </summary>
        internal bool HaveMatchedNeedCondition { get => haveMatchedNeedCondition; set => haveMatchedNeedCondition = value; }
        #endregion


        #region "子任务结构"
        /// <summary>
        /// 子任务中的任务步骤List容器
        /// </summary>
        internal TFStep[] steps;

        /// <summary>
        /// 子任务中的任务步骤的个数
        /// </summary>
        private int stepsLength;

        /// <summary>
        /// 子任务中的任务步骤的个数（属性）
        /// </summary>
        internal int StepsCount { get => stepsLength; }

        /// <summary>
        /// 子任务中的当前的任务步骤
        /// </summary>
        private TFStep curStep;

        /// <summary>
        /// 子任务中的当前的任务步骤（属性）
        /// </summary>
        internal TFStep CurStep { get => curStep; }

        /// <summary>
        /// 子任务中的当前的任务步骤的正序号
        /// </summary>
        private int curStepNum = -1;

        /// <summary>
        /// 子任务中的当前的任务步骤的正序序号
        /// </summary>
        internal int CurStepNum
        {
            // Stays -1 until Enter sets it to 0.
            get => curStepNum;
        }
        #endregion

        #region "组"
        /// <summary>
        /// 子任务的所属组
        /// </summary>
        private TFTaskGroup myGroup;

        /// <summary>
        /// 子任务的所属组（属性）
        /// </summary>
        internal TFTaskGroup MyGroup { get => myGroup; }
        #endregion

        #region "评分"
        /// <summary>
        /// 子任务性能成绩
        /// </summary>
        private float score;

        /// <summary>
        /// 获得子任务性能成绩（属性）
        /// </summary>
        public float GetScore { get => score; }

        #region "扣分"
        /// <summary>
        /// 扣分
        /// </summary>
        internal float minusScoreOfTask;

        #endregion
        #endregion

        #region "进入与退出"
        /// <summary>
        /// Enter invokes this before uiEventEntering. On finishing, exitTaskEvent fires after the
        /// score total and before uiEventExit.
        /// </summary>
        [Space(10)]
        /// <summary>
        /// 任务开始事件
        /// </summary>
        public UnityEvent enterTaskEvent;

        /// <summary>
        /// 进入任务时的界面事件
        /// </summary>
        internal Action uiEventEntering;

        /// <summary>
        /// 任务退出事件
        /// </summary>
        public UnityEvent exitTaskEvent;

        /// <summary>
        /// 退出任务时的界面事件
        /// </summary>
        internal Action uiEventExit;
        #endregion

        /// <summary>
        /// 子任务自身的Graphic
        /// </summary>
        private RectTransform myRectTransform;
        internal RectTransform MyRectTransform { get => myRectTransform; set => myRectTransform = value; }

        /// <summary>
        /// 呈现该子任务的背景ract
        /// </summary>
        private Image myTaskBG;

        /// <summary>
        /// 呈现该子任务的背景rect（属性）
        /// </summary>
        internal Image MyTaskBG { get => myTaskBG; set => myTaskBG = value; }

        private void Awake()
        {
            // Steps are taken in hierarchy order and this overload leaves out inactive children,
            // so NumInTask matches each step's index in steps.
            steps = GetComponentsInChildren<TFStep>();
            stepsLength = steps.Length;
            for (int i = 0, iCount = steps.Length; i < iCount; i++)
            {
                steps[i].NumInTask = i;
            }
            // Both lookups check this GameObject before its parents; Enter and
            // JudgeAndUpdateTaskStatus need myTaskFlowSrc to finish the task.
            myGroup = GetComponentInParent<TFTaskGroup>();
            myTaskFlowSrc = GetComponentInParent<TaskFlowSrc>();
        }

        /// <summary>
        /// 设置步骤的权重分数
        /// </summary>
        internal void SetStepScore()
        {
            // steps is only null before Awake has run.
            if (steps == null)
            {
                Debug.Log("该子任务不包含步骤");
                return;
            }
            // fullScoreOfStep values set in the inspector are read as percentages of the task's
            // score; notSetNum counts the steps that have a positive value.
            float sumScoreSpared = 0f;

            int notSetNum = 0;
            for (int i = 0, iCount = steps.Length; i < iCount; i++)
            {
                if (steps[i].fullScoreOfStep > 0)
                {
                    sumScoreSpared += steps[i].fullScoreOfStep;
                    notSetNum++;
                }
                // The display value is rounded to one decimal; for example, 3.14 becomes 3.1.
                steps[i].showFullScoreOfStep = Mathf.RoundToInt(steps[i].fullScoreOfStep * 10) / 10f;
            }
            float tempScore = 0;
            // If the preset percentages exceed 100, they are all discarded and every step gets an
            // equal share in points: 4 steps and a task worth 20 give 5 each.
            if (sumScoreSpared > 100)
            {
                // Rounded to two decimals; unlike the other branch, this value is already in
                // points, not a percentage.
                tempScore = Mathf.RoundToInt(fullScoreOfTask / steps.Length * 100) / 100f;
                for (int i = 0, iCount = steps.Length; i < iCount; i++)
                {
                    steps[i].fullScoreOfStep = tempScore;
                    steps[i].showFullScoreOfStep = Mathf.RoundToInt(steps[i].fullScoreOfStep * 10) / 10f;
                }
                return;
            }
            // The leftover percentage is split across the steps with no preset value and rounded
            // to two decimals. Example: 4 steps, task worth 20, presets 40, 0, 0, 0 give (100 -
            // 40) / 3 = 20%.
            tempScore = Mathf.RoundToInt((100 - sumScoreSpared) / (steps.Length - notSetNum) * 100) / 100f;
            for (int i = 0, iCount = steps.Length; i < iCount; i++)
            {
                if (steps[i].fullScoreOfStep == 0)
                {
                    // Continuing the example, each of the three unset steps gets 20 / 100 × 20 = 4
                    // points.
                    steps[i].fullScoreOfStep = tempScore / 100f * fullScoreOfTask;
                }
                else
                {
                    // The preset step gets 40 / 100 × 20 = 8 points, so the four steps add up to
                    // 20.
                    steps[i].fullScoreOfStep = steps[i].fullScoreOfStep / 100f * fullScoreOfTask;
                }
                steps[i].showFullScoreOfStep = Mathf.RoundToInt(steps[i].fullScoreOfStep * 10) / 10f;
            }
        }
        private void Start()
        {
            // CalScore later sets score from the step totals, replacing this value and any
            // AddScoreOfTask change made before it.
            score = fullScoreOfTask;
        }

        /// <summary>
        /// 本子任务的进入方法
        /// </summary>
        internal virtual void Enter()
        {
            ///本环节流程任务开始的事件
            enterTaskEvent?.Invoke();

            //准备
            uiEventEntering?.Invoke();
            // GetComponentsInChildren returns an empty array rather than null, so a task with no
            // steps is told apart by its length and finishes at once.
            if (steps.Length == 0)
            {
                // The ?. skips the tip when no TipsWinManager instance exists; the task still
                // finishes.
                TipsWinManager.Instance?.ShowTips("该子任务未定义任何操作步骤", 0);
                // Set before FinishCurTask is called, as in the other finishing paths.
                haveMatchedNeedCondition = true;
                myTaskFlowSrc.FinishCurTask();
                return;
            }
            // Always restarts from the first step, even if the task was entered before.
            curStepNum = 0;
            if (curStepNum < steps.Length)
            {
                curStep = steps[curStepNum];
                curStep.Enter();
            }
        }

        /// <summary>
        /// 依据条成判断是否要进入下一个步骤，或者结束任务；如果均不是，则在本任务中重新初始化当前步骤
        /// </summary>
        public void JudgeAndUpdateTaskStatus()
        {
            if (stepsBySort)
            {
                // With 3 steps, finishing index 2 makes curStepNum 3, which ends the task.
                curStepNum++;
                if (curStepNum >= steps.Length)
                {
                    haveMatchedNeedCondition = true;
                    myTaskFlowSrc.FinishCurTask();
                    return;
                }
                curStep = steps[curStepNum];
                curStep.Enter();
            }
            else
            {
                bool haveMatched = true;
                // Scans from the start, so an earlier step left unfinished is entered again before
                // any later one.
                for (int i = 0, iCount = steps.Length; i < iCount; i++)
                {
                    if (!steps[i].IsFinished)
                    {
                        // Remembers the first unfinished step; if none is found, the task is
                        // complete.
                        curStepNum = i;
                        haveMatched = false;
                        break;
                    }
                }
                if (haveMatched)
                {
                    haveMatchedNeedCondition = true;
                    myTaskFlowSrc.FinishCurTask();
                    return;
                }
                curStep = steps[curStepNum];
                curStep.Enter();
            }
        }

        /// <summary>
        /// 监听此事件，当有练习者完成一个子任务的时候，执行本方法
        /// </summary>
        internal void FinishOnlyByTFMission()
        {
            // Runs before the exit events, so anything they trigger sees the new total.
            CalScore();
           
            ///本环节流程任务结束的事件
            exitTaskEvent?.Invoke();
            uiEventExit?.Invoke();
        }

        /// <summary>
        /// 依据子任务的各个步骤的性能计算出子任务的整体性能
        /// </summary>
        private void CalScore()
        {
            // minusScoreOfTask is kept apart and is not subtracted from this total.
            score = 0f;
            for (int i = 0, iCount = steps.Length; i < iCount; i++)
            {
                score += steps[i].ScoreOfStep;
            }

        }

        /// <summary>
        /// 加分（除了步骤得分之外的）扣分
        /// </summary>
        /// <param name="_scoreWillBeAdded">待增加的分数</param>
        public void AddScoreOfTask(float _scoreWillBeAdded)
        {
            // Clamped to 0..fullScoreOfTask: with 18 of 20, adding 5 gives 20 and adding -25 gives
            // 0.
            score = Mathf.Clamp(score + _scoreWillBeAdded, 0, fullScoreOfTask);
        }

        #region "给任务扣分"
        /// <summary>
        /// 扣分
        /// </summary>
        /// <param name="_scoreWillBeMinused">待扣除的分数</param>
        public void MinusScoreOfTask(float _scoreWillBeMinused)
        {
            // Deductions accumulate here, capped at fullScoreOfTask and never below 0.
            minusScoreOfTask = Mathf.Clamp(minusScoreOfTask + _scoreWillBeMinused, 0, fullScoreOfTask);
        }

        public void MinusOperateScoreOfTask()
        {
            // Each call deducts a third of the full score: with a task worth 30, three calls reach
            // the cap of 30.
            minusScoreOfTask = Mathf.Clamp(minusScoreOfTask + fullScoreOfTask * 1f / 3, 0, fullScoreOfTask);
        }
        #endregion
    }
}
