/*
 * Step trigger for a plain press-and-release action. Pressing can fire startPressEvent, and
 * releasing runs the base ExecuteTrigger sequence, whose OnExecuteTrigger hook here sets
 * triggerDatum to its right value. Automatic execution highlights the object and sets the same
 * datum with a tip.
 */
using GeneralCtrller;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{
    //吸气、呼气、读取数据等执行操作
    public class CommonClickableStepTrigger : CommonStepTrigger
    {
        [Header("触发改变的实验数据，CommonDatum，触发就设数据为true")]
        public CommonBoolDatum triggerDatum = null;

        [Header("事件的执行是否要在满足条件触发条件的情况下才执行，为false的话,条件不到（如步骤未到）也会响应")]
        public bool pressEventsNeedCondition = true;

        [Header("开始按压的时候执行的事件")]
        public UnityEvent startPressEvent = null;

        public override void DoWnFuncBtnDn(Hand hand)
        {
            base.DoWnFuncBtnDn(hand);

            if (startPressEvent != null)
            {
                // With pressEventsNeedCondition on, the event fires only if JudgeSpecialCondition
                // passes. A failed check already plays the error sound and deducts score here, and
                // the release then calls ExecuteTrigger, which checks again.
                if (pressEventsNeedCondition)
                {
                    if (JudgeSpecialCondition(hand))
                    {
                        startPressEvent.Invoke();
                    }
                }
                else
                {
                    startPressEvent.Invoke();
                }
            }
        }


        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);

            this.ExecuteTrigger(hand);
        }


        protected override void OnExecuteTrigger()
        {
            base.OnExecuteTrigger();
            if (triggerDatum != null)
            {
                triggerDatum.SetRightValue();
            }
        }

        //如果步骤自动化执行时执行
        protected override void OnAutoExecute()
        {
            base.ShowHighlight(3, 1);
            if (triggerDatum != null)
            {
                triggerDatum.SetRightValue();
                TipsWinManager.Instance?.ShowTips("该步骤的值已自动设置值", 3);
            }
        }
    }

}
