/*
 * Base for objects whose completion is scored and logged for a course. Awake finds the
 * GeneralSrcInfo above the object and calls the subclass's SetTrackingAction, Start creates the
 * SrcOpStep record, and TrackSelf marks the object finished and writes that record. Deductions
 * accumulate in minusScoreOfStep through the two Minus methods. They become scoreOfStep and
 * GetScore only when the record is written, together with a time penalty when expectTime is set.
 * GeneralSrcInfo's shared fields carry the sequence of simple records, the previous record and the
 * timestamp from which the next duration is measured.
 */
using GeneralCtrller;
using System;
using NorriVan.Course;
using UnityEngine;

namespace NorriVan.CommonStep
{
    public abstract class GeneralTrackedObject : MonoBehaviour
    {
        [Header("本步骤期望的完成时长（上一步结束这一步触发的时长），为0不计时，步骤触发超时将扣分")]
        public int expectTime = 0;
        [Header("该步骤的总分，为0自动均分分数，非0则按指定的分数计")]
        public float fullScoreOfStep = 0;
        [Header("该步骤所要做的操作提示文本")]
        [TextArea(1, 8)]
        public string tipsContent;
        [Header("该追踪交互知识点的名称")]
        public string stepName = "";
        /// <summary>
        /// Running total of deductions, kept between 0 and fullScoreOfStep by both Minus methods.
        /// </summary>
        private float minusScoreOfStep = 0;


        internal int studyDuration = 0;//本步骤操作时长记录（（从上次操作或开始操作至本次操作完成）），考核时使用
        public GeneralSrcInfo MyGeneralSrcInfo { get; protected set; }//所属srcInfo
        public SrcOpStep objOpStep { get; protected set; }
        internal Action uiActionFinishingEvent;
        // Read from fullScoreOfStep, so preset scores and XML overrides that write the field directly
        // show too (as CommonStepBase does).
        public float GetFullScoreOfStep { get { return Mathf.RoundToInt(fullScoreOfStep * 10) / 10f; } }//实际取得的满分值，看情况有进行一定的修改，用于检查者检查分数使用
        public bool IsFinished { get; protected set; }
        public float scoreOfStep { get; protected set; }
        public float GetScore { get; internal set; }//最终得分
        protected virtual void Awake()
        {
            // The GeneralSrcInfo may sit on this object or any ancestor; every recording and
            // counting step below uses it.
            MyGeneralSrcInfo = GetComponentInParent<GeneralSrcInfo>();
            SetTrackingAction();
        }
        protected virtual void Start()
        {
            // objOpStep is created here, so recording and deductions need Start to have run first.
            objOpStep = new SrcOpStep();
        }
        #region 分值记录及计算相关

        public void SetFullScoreOfStep(float f)
        {
            // GetFullScoreOfStep rounds to one decimal, e.g. 7.46 gives 7.5; fullScoreOfStep keeps
            // the unrounded value.
            fullScoreOfStep = f;
        }




        /*新的计算规则*/
        /// <summary>
        /// 操作完，计算分数
        /// </summary>
        internal void TrackSelf(string operatingDesc)
        {
            // The finished count rises only on the first finish; a repeated TrackSelf still
            // rewrites the record.
            if (!IsFinished)
            { 
                MyGeneralSrcInfo.HaveFinishedStepsCount++;
            }
            IsFinished = true; 
            RecordSrcOpStepInfo(operatingDesc);//保存本步骤信息
            MyGeneralSrcInfo.UpdateFinishingStep(this);
        }

        /// <summary>
        /// Order matters: the previous record is saved and this one is written while
        /// startStampNextStep still holds the time the last record was made; only afterwards is the
        /// stamp reset.
        /// </summary>
        protected virtual void RecordSrcOpStepInfo(string operatingDesc)
        {
            // 更新上一个操作步骤
            MyGeneralSrcInfo.UpdatePreSimpleOpStep();//在下一个步骤完成时候，保存上一步骤
            // 保存本步骤操作记录,并计算分数
            // MyGeneralSrcInfo.FinishedAll = true代表全部步骤完成了；
            UpdateObjOpStep(operatingDesc);
            if (MyGeneralSrcInfo.FinishedAll)
                return;

            // 下一个步骤的操作记录信息

            SrcSimpleOpStep t = new SrcSimpleOpStep();
            // seq is the list count before Add, so records are numbered from 0.
            t.seq = MyGeneralSrcInfo.srcSimpleOpSteps.Count;
            t.title = stepName;
            t.startTime = DateTime.Now;
            t.endTime = DateTime.Now;
            t.evaluation = "已操作";
            t.opDesc = operatingDesc;
            // The next tracked object's UpdateObjOpStep and CalScoreForTime measure elapsed time
            // from this stamp.
            MyGeneralSrcInfo.startStampNextStep = GeneralUtility.GetLongTimeStamp();
            MyGeneralSrcInfo.preSimpleOpStep = t;
            MyGeneralSrcInfo.srcSimpleOpSteps.Add(t);
            MyGeneralSrcInfo.focusTrackedObj = this;
        }

        internal void UpdateObjOpStep(string operatingDesc = "")
        {
            CalScoreOfStep();

            if (MyGeneralSrcInfo.startStampNextStep > 0)
            {//到下一步骤开始，使用时间
                // Whole seconds since startStampNextStep, added to time from earlier repeats; with
                // no stamp yet, timeUsed resets to 0.
                int duration = (int)((GeneralUtility.GetLongTimeStamp() - MyGeneralSrcInfo.startStampNextStep) / 1000);
                objOpStep.timeUsed += duration;
            }
            else
            {
                objOpStep.timeUsed = 0;
            }
            objOpStep.endTime = GeneralUtility.GetLongTimeStamp();
            // Without an expected time, the used time is reported as the expectation.
            objOpStep.expectTime = expectTime > 0 ? expectTime : objOpStep.timeUsed;
            // The integer fields truncate, e.g. 7.5 becomes 7; the ori fields keep the float
            // values.
            objOpStep.maxScore = (int)fullScoreOfStep;
            objOpStep.score = (int)scoreOfStep;
            objOpStep.oriMaxScore = fullScoreOfStep;
            objOpStep.oriScore = scoreOfStep;

            // Each call counts as one more repeat, and the evaluation text is appended again.
            objOpStep.repeatCount += 1;
            objOpStep.seq = MyGeneralSrcInfo.srcSimpleOpSteps.Count;
            objOpStep.title = stepName;
            if (objOpStep.startTime == 0)
            {
                objOpStep.startTime = GeneralUtility.GetLongTimeStamp();
            }

            objOpStep.evaluation += "已操作";
            objOpStep.remarks = tipsContent;
            if (operatingDesc != "")
                objOpStep.ext_data = operatingDesc;
            uiActionFinishingEvent?.Invoke();
        }

     
        private void CalScoreOfStep()
        {
            // With no deduction the scoring text is replaced, not appended, by the
            // correct-operation remark.
            scoreOfStep = fullScoreOfStep - minusScoreOfStep;
            //如果没有扣分输出正确描述
            if (Mathf.Approximately(minusScoreOfStep, 0))
            {
                objOpStep.scoringModel = "本步操作合理。";
            }
            //步骤需要考虑时间
            if (expectTime > 0)
            {
                CalScoreForTime();
            }
            // Keeps the score within 0 and the full score; GetScore rounds it to one decimal.
            scoreOfStep = Mathf.Clamp(scoreOfStep, 0, fullScoreOfStep);
            GetScore = Mathf.RoundToInt(scoreOfStep * 10) / 10f;
        }

        private void CalScoreForTime()
        {
            // Elapsed whole seconds beyond expectTime, relative to expectTime, clamped to 0..1 and
            // halved, so at most half the full score; e.g. expectTime 10, 15 s elapsed and full
            // score 8 give rate 0.25 and a deduction of 2.
            float rate = MyGeneralSrcInfo.startStampNextStep > 0 ? (float)((GeneralUtility.GetLongTimeStamp() - MyGeneralSrcInfo.startStampNextStep) / 1000 - expectTime) / expectTime : 0;
            rate = Mathf.Clamp(rate, 0, 1);
            rate = rate * 0.5f;
            if (rate > 0)
            {
                scoreOfStep -= fullScoreOfStep * rate;
                objOpStep.scoringModel += "本步操作时间未在期望时段内，按偏离比例扣除部分分数。";
            }
            else
                objOpStep.scoringModel += "在要求时间内完成本步。";
        }

        public void MinusScoreOfStep(float _scoreWillBeMinused, string reason = "")
        {
           
            // The raw amount is added without rounding, and the default reason reports it.
            minusScoreOfStep = Mathf.Clamp(minusScoreOfStep + _scoreWillBeMinused, 0, fullScoreOfStep);
            string r = string.IsNullOrEmpty(reason) ? ("操作错误，扣除【" + _scoreWillBeMinused.ToString() + "分】;\n") : reason;
            objOpStep.scoringModel += r;

            TipsWinManager.Instance?.ShowTips(r);
        }
        public void MinusOperateScoreOfStepByRatio(float rationValue = 1, string reason = "")
        {
            rationValue = Mathf.Clamp(rationValue, 0, 1);
            // Rounded to one decimal, e.g. fullScoreOfStep 10 with ratio 0.25 deducts 2.5.
            float valueForMinus = Mathf.RoundToInt(fullScoreOfStep * rationValue * 10) / 10.0f;
            minusScoreOfStep = Mathf.Clamp(minusScoreOfStep + valueForMinus, 0, fullScoreOfStep);
            string reasonStr = string.IsNullOrEmpty(reason) ? 
                "操作扣分：从本步骤总分【" + GetFullScoreOfStep.ToString() + "分】中扣除【" + (valueForMinus).ToString()
                + "分】；\n" 
                : reason;
            objOpStep.scoringModel += reasonStr;
            
            TipsWinManager.Instance?.ShowTips(reasonStr);
        }
        #endregion

        /// <summary>
        /// Called from Awake after MyGeneralSrcInfo is set, before Start creates objOpStep.
        /// </summary>
        protected abstract void SetTrackingAction();
    }



}
