/*
 * A holdable actor that records voice for a CommonVoiceJudgeStep and requires a
 * WmhMicrophoneToMulti component. A press is checked against the step being active; if it is not,
 * the hold is rejected with an error sound and a score deduction. The press also fires
 * startPressEvent. Releasing fires endPressEvent if the start event ran, and when the hold lasted
 * at least one second it asks the step to show its trigger panel.
 */
using GeneralBehaviour;
using GeneralCtrller;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Wormhole;

namespace NorriVan.CommonStep
{
    [RequireComponent(typeof(WmhMicrophoneToMulti))]
    public class CommonVoicePickupActor : Actor
    {
        internal CommonVoiceJudgeStep targetStep;

        [Header("开始按压的时候执行的事件")]
        public UnityEvent startPressEvent;
        [Header("结束按压时候执行的事件")]
        public UnityEvent endPressEvent;

        /// <summary>
        /// When true, startPressEvent fires only after the active-step check passes. When false, it
        /// fires before the check, even for a press that is then rejected.
        /// </summary>
        public bool pressEventsNeedCondition = true;

        /// <summary>
        /// Records that startPressEvent fired, so endPressEvent runs once per started press and
        /// never without a start.
        /// </summary>
        bool startPressEventLoaded = false;

        internal bool IsRunning
        {
            get; private set;
        }

        float starTime;
        protected override void Awake()
        {
            base.Awake();
            pausingMouseRotViewWhenHolding = true;
        }

        public override void DoWnFuncBtnDn(Hand hand)
        {
            base.DoWnFuncBtnDn(hand);

            if (null != startPressEvent && !pressEventsNeedCondition)
            {
                startPressEvent.Invoke();
                startPressEventLoaded = true;
            }


            if (!JudgeHolddableSpecialCondition(hand))
            {
                hand.ClearCurHoldActor();
                return;
            }

            if (null != startPressEvent && pressEventsNeedCondition)
            {
                startPressEvent.Invoke();
                startPressEventLoaded = true;
            }

            starTime = Time.time;
        }


        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);

            // The end event runs first, so a hold shorter than 1 s still stops the recording
            // started by the start event; such a hold then opens no window.
            if (null != endPressEvent && startPressEventLoaded)
            {
                endPressEvent.Invoke();
                startPressEventLoaded = false;
            }

            // starTime is set only after a press passes the check; a 0.8 s hold shows a tip and
            // returns.
            if (Time.time-starTime < 1)
            {
                TipsWinManager.Instance.ShowTips("音频时间太短无效");
                return;
            }

            targetStep.ShowTrigger();
        }

        protected virtual bool JudgeHolddableSpecialCondition(Hand _hand)
        {
            if (null!= targetStep)
            {
                if (!targetStep.IsActiveStep)
                {
                    SoundManager.Instance?.PlaySimpleErrorAudioClip();
                    // Deducts a quarter of the step score. The message prints fullScoreOfStep / 4
                    // with one decimal, so a 10-point step reads 2.5.
                    targetStep.MinusOperateScoreOfStepByRatio(0.25f, "当前步骤不应该做此操作，扣除该步骤内" + (targetStep.fullScoreOfStep / 4f).ToString("F1") + "分，该步骤共" + targetStep.GetFullScoreOfStep + "分");
                    return false;
                }
            }
            return true;
        }     
    }
}
