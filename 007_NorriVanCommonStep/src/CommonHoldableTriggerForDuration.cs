/*
 * Turns how long the trigger is held into an experiment datum. While the trigger is held, the time
 * since the press, capped at targetHoldingDuration, is written live into a bool, int or float
 * datum. On release the value is checked, and the step completes either at once or after a confirm
 * dialog. Completing writes the held time once more; a wrong value then costs the step's score and
 * is replaced by the right value. OnStartDraggingTrigger must run before OnHoldingTrigger, because
 * it sets the press start time and resets the duration that the later stages read.
 */
using GeneralCtrller;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{

    /// <summary>
    /// 按压持续时间为条件的触发器。
    /// </summary>
    public class CommonHoldableTriggerForDuration : CommonHoldableTrigger
    {
        /// <summary>
        /// Only CommonBoolDatum, CommonIntDatum and CommonFloatDatum are written from the hold
        /// time; any other datum type only gets a warning at commit.
        /// </summary>
        [Header("触发改变的实验数据，CommonBoolDatum则达标为true,CommonFloatDatum则计入按压时间")]
        public CommonDatum triggerDatum;

        /// <summary>
        /// 以扳机按压的方式触发所驱动的实验数据，扳机按下的时间超过一定阈值则触发数据为true，并完成目标步骤。
        /// </summary>
        [Header("达到按压要求的目标时间长度（最小值）")]
        public float targetHoldingDuration = 1;
        /// <summary>
        /// 开始按压的时刻。
        /// </summary>
        private float startPressTime;
        /// <summary>
        /// 已按压的时长。
        /// </summary>
        private float pressingDuration;
        [Header("默认为false，设为true时，松开鼠标或扳机时，若数据正确，则自动完成不再询问")]
        public bool autoFinishWhenDatumGetRight;
        [Header("数据不在正确区间内时触发的事件")]
        public UnityEvent datumWrongAction;
        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnStartDraggingTrigger(Hand hand)
        {
            // Reset on every press, so each hold is measured from its own start and a previous
            // hold never carries over.
            startPressTime=Time.time;
            pressingDuration = 0;
            base.OnStartDraggingTrigger(hand);
        }
        protected override void OnHoldingTrigger(Hand hand)
        {
            // Clamped to 0..targetHoldingDuration. With a target of 1, holding 1.4 s gives 1, so a
            // bool datum reads true and an int datum reads 1; holding 0.6 s gives false and int 0.
            pressingDuration =Mathf.Clamp(Time.time-startPressTime,0,targetHoldingDuration);
            // Skipped once triggered is set, so further holding can't overwrite a value that was
            // already committed.
            if (triggerDatum!=null&&!triggered)
            {
                if (triggerDatum is CommonBoolDatum)
                {
                    ((CommonBoolDatum)triggerDatum).SetValue(pressingDuration >= targetHoldingDuration ? "true" : "false");
                }
                else if (triggerDatum is CommonIntDatum)
                {
                    ((CommonIntDatum)triggerDatum).SetValue(((int)pressingDuration).ToString(),false);
                }
                else if (triggerDatum is CommonFloatDatum)
                {
                    ((CommonFloatDatum)triggerDatum).SetValue(pressingDuration.ToString(),false);
                }
            }
        }

        protected override void OnEndDrag(Hand hand)
        {
            // With no datum, the step completes on release. A right value completes directly only
            // when autoFinishWhenDatumGetRight is set; every other case asks first, and cancel
            // does nothing, so the user can hold again.
            if (JudgeSpecialCondition(hand))
            {
                if (triggerDatum!=null)
                {
                    // For a wrong value, the confirm callback raises datumWrongAction before
                    // ExecuteTrigger, and the commit in OnExecuteTrigger then applies the penalty
                    // and the correction.
                    if (triggerDatum.IsRight())
                    {
                        if (autoFinishWhenDatumGetRight)
                        {
                                                ExecuteTrigger(hand);
                    }
                        else
                            MsgWinManager.Instance?.ShowMsg("本步骤需要验证操作的结果数据，确定的话将完成当前步骤并锁定此操作数据，取消的话还可以重新调节。", "确定", () => { ExecuteTrigger(hand); }, () => { });
                    }
                    else
                        MsgWinManager.Instance?.ShowMsg("本步骤需要验证操作的结果数据，确定的话将完成当前步骤并锁定此操作数据，取消的话还可以重新调节。", "确定", () => { datumWrongAction?.Invoke(); ExecuteTrigger(hand); }, () => { });
                }
                else
                    ExecuteTrigger(hand);

            }

            // Runs on every release, whether the special condition passed or not.
            base.OnEndDrag(hand);
        }
        protected override bool JudgeSpecialCondition(Hand hand)
        {
            if (!base.JudgeSpecialCondition(hand))
                return false;

            return true;
        }

        protected override void OnExecuteTrigger()
        {
            base.OnExecuteTrigger();
            // The datum part is skipped when triggered is already set; base handling always runs
            // first.
            if (triggerDatum != null&&!triggered)
            {
                // Taken from the hold measured while pressing, so time spent at the confirm
                // dialog after release is not counted; still at most targetHoldingDuration.
                pressingDuration = Mathf.Clamp(pressingDuration, 0, targetHoldingDuration);
                if (triggerDatum is CommonBoolDatum) 
                {
                    ((CommonBoolDatum)triggerDatum).SetValue(pressingDuration >= targetHoldingDuration ? "true" : "false");
                }
                else if (triggerDatum is CommonIntDatum)
                {
                    ((CommonIntDatum)triggerDatum).SetValue(((int)pressingDuration).ToString());
                }
                else if (triggerDatum is CommonFloatDatum)
                {
                    ((CommonFloatDatum)triggerDatum).SetValue(pressingDuration.ToString());
                }
                else
                {
                    // An unsupported type is only logged here, but it is still checked and
                    // corrected below.
                    Debug.LogWarning("暂未定义按压时间驱动该类型的数据——" + triggerDatum.GetType());
                }

                // A wrong final value plays the error sound and deducts the whole step score
                // (ratio 1), with a tip naming the right value when showTipsAfterSettingRightValue
                // is set; without a target step it shows only that tip. It then forces the right
                // value so later steps still work.
                if (!triggerDatum.IsRight())
                {
                    SoundManager.Instance?.PlaySimpleErrorAudioClip();
                    if (targetStep != null)
                        targetStep.MinusOperateScoreOfStepByRatio(1, triggerDatum.showTipsAfterSettingRightValue ? "正确取值应该为： " + triggerDatum.GetRightValueString() + "，已自动更正以确保后续步骤正常执行" : "");
                    else if (triggerDatum.showTipsAfterSettingRightValue)
                        TipsWinManager.Instance?.ShowTips("正确取值应该为： " + triggerDatum.GetRightValueString() + "，已自动更正以确保后续步骤正常执行");
                    triggerDatum.SetRightValue();

                }
            }

        }


        protected override void OnAutoExecute()
        {
            if (triggerDatum != null&&!triggered)
            {
                // Auto execution skips timing entirely and shows the value that was set for 3
                // seconds.
                triggerDatum.SetRightValue();
                TipsWinManager.Instance?.ShowTips("该步骤的值以自动设置为" + triggerDatum.GetValueString(), 3f);
            }
        }

    }

}
