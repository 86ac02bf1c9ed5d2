/*
 * Abstract base for triggers that a hand presses and holds. On button down it may fire the start
 * event, then checks the press condition. If the check fails it clears the hand's hold. If it
 * passes it runs the start hook and records the hand with dragStage set to IsDragging. Each hold
 * frame goes to the abstract OnHoldingTrigger, and button up runs OnEndDrag, clears the hand and
 * sets dragStage to Done. startPressEventLoaded pairs the events, so endPressEvent fires only
 * after startPressEvent did, whether release or UnholdMe ends the press.
 */
using GeneralBehaviour;
using GeneralCtrller;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 可按压的功能
    /// </summary>
    public abstract class CommonHoldableTrigger : CommonStepTrigger
    {
        /// <summary>
        /// 为true时开始按压事件需在按压条件通过后才执行，为false时按下即执行
        /// </summary>
        public bool pressEventsNeedCondition = true;


        [Header("开始按压的时候执行的事件")]
        public UnityEvent startPressEvent;
        [Header("结束按压时候执行的事件")]
        public UnityEvent endPressEvent;
        private bool startPressEventLoaded;
        internal DraggableStage dragStage;
        protected Hand curHand;
        override protected void Awake()
        {
            base.Awake();
            pausingMouseRotViewWhenHolding = true;
        }
        public override void DoWnFuncBtnDn(Hand hand)
        {
            base.DoWnFuncBtnDn(hand);

            // With pressEventsNeedCondition false the start event fires here, before the condition
            // check, so it still fires for a press that is then rejected; the end event stays
            // armed until OnEndDrag or UnholdMe runs.
            if (startPressEvent != null && pressEventsNeedCondition == false)
            {
                startPressEvent.Invoke();
                startPressEventLoaded = true;
            }

            // A failed check returns before curHand and dragStage are set, so
            // OnStartDraggingTrigger never runs for this press.
            if (JudgeHolddableSpecialCondition(hand) == false)
            {
                hand.ClearCurHoldActor();
                return;
            }

            OnStartDraggingTrigger(hand);

            curHand = hand;
            dragStage = DraggableStage.IsDragging;
        }

        public override void DoWnFuncBtnHold(Hand hand)
        {
            base.DoWnFuncBtnHold(hand);

            OnHoldingTrigger(hand);
        }

        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);

            // OnEndDrag runs before curHand is cleared, so overrides can still read the hand that
            // is releasing.
            this.OnEndDrag(hand);

            curHand = null;

            dragStage = DraggableStage.Done;
        }
        /// <summary>
        /// 按下物体的时候的显示和行为
        /// </summary>
        /// <param name="hand"></param>
        protected virtual void OnStartDraggingTrigger(Hand hand)
        {
            if (startPressEvent != null && pressEventsNeedCondition == true)
            {
                startPressEvent.Invoke();
                startPressEventLoaded = true;
            }
        }

        protected abstract void OnHoldingTrigger(Hand hand);
        /// <summary>
        /// 松开物体的时候的显示和行为
        /// </summary>
        /// <param name="hand"></param>
        protected virtual void OnEndDrag(Hand hand)
        {
            if (endPressEvent != null && startPressEventLoaded == true)
            {
                endPressEvent.Invoke();
                startPressEventLoaded = false;
            }
        }
        /// <summary>
        /// Ends a hold without a button release: the object returns to its origin and dragStage
        /// goes back to Initial, not Done, and a pending end event still fires once.
        /// </summary>
        protected virtual void UnholdMe()
        {
            this.BackToOri(false);
            curHand = null;
            dragStage = DraggableStage.Initial;

            if (endPressEvent != null && startPressEventLoaded == true)
            {
                endPressEvent.Invoke();
                startPressEventLoaded = false;
            }
        }

        /// <summary>
        /// 按压操作的特殊的检查条件，如果不通过，则本次按压不进行
        /// </summary>
        /// <returns></returns>
        protected virtual bool JudgeHolddableSpecialCondition(Hand _hand)
        {
            // A press on a step that is not active costs a quarter of the step's score; with
            // fullScoreOfStep 10 the message shows 2.5.
            if (targetStep != null && targetStep.IsActiveStep == false)
            {
                SoundManager.Instance?.PlaySimpleErrorAudioClip();
                targetStep.MinusOperateScoreOfStepByRatio(.25f, "当前步骤不应该做此操作，扣除该步骤内" + (targetStep.fullScoreOfStep / 4).ToString("F1") + "分，该步骤共" + targetStep.GetFullScoreOfStep.ToString() + "分");
                return false;
            }

            // Only checked when at least one tool is listed; the names are joined with ";", so
            // tools A and B read "A;B".
            if (conditionTools != null && conditionTools.Length > 0)
            {
                if (!ConditionToolIsInHand(_hand))
                {
                    string toolsTxt = "";
                    for (int i = 0; i < conditionTools.Length; i++)
                    {
                        toolsTxt += (i > 0 ? ";" : "") + conditionTools[i].actorName;
                    }
                    SoundManager.Instance?.PlaySimpleErrorAudioClip();

                    // With a target step the missing tool costs a quarter of its score; without
                    // one the user only gets a tip.
                    if (targetStep != null)
                    {
                        targetStep.MinusOperateScoreOfStepByRatio(.25f, "操作该触发器，需要先拾取工具(" + toolsTxt + ")，扣除该步骤内" + (targetStep.fullScoreOfStep / 4).ToString("F1") + "分，该步骤共" + targetStep.GetFullScoreOfStep.ToString() + "分");
                    }
                    else
                    {
                        TipsWinManager.Instance.ShowTips("操作该触发器，需要先拾取工具【" + toolsTxt + "】");
                    }

                    return false;
                }
            }
            return true;
        }
    }
}
