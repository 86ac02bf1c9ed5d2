/*
 * Step trigger bound to a GeneralStatusSwitcher. A release acts only when the switcher's current
 * status equals conditionStatusNumCanOperate; ExecuteTrigger then switches it to
 * curTargetStatusNum and sets triggerDatum once. Automatic execution switches the status directly,
 * with no status check.
 */
using UnityEngine;
using UnityEngine.Events;
using GeneralCtrller;

namespace NorriVan.CommonStep
{
    public class CommonSwitchStatusStepTrigger : CommonStepTrigger
    {
        [Header("SwitchStatusTrigger专有属性区")]
        [Tooltip("状态切换器")]
        public GeneralStatusSwitcher statusSwitcher;

        [Tooltip("允许操作的条件状态编号,一般在进入步骤的时候进行设置")]
        public int conditionStatusNumCanOperate = -1; //限定对应操作状态的状态编号

        [Tooltip("当前状态下的触发器应该要达到的目标状态的编号")]
        public int curTargetStatusNum;

        [Tooltip("触发改变的实验数据，记录是否触发，没有就置空")]
        public CommonBoolDatum triggerDatum;

        #region BelowIsSwitchStatusTriggerOption
        public void SetConditionStatusNumCanOperate(int statusNum)
        {
            this.conditionStatusNumCanOperate = statusNum;
        }

        public void SetCurTargetStatusNum(int targetStatusNum)
        {
            this.curTargetStatusNum = targetStatusNum;
        }

        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);

            //状态判断的前提是需要有状态切换器
            if (statusSwitcher == null)
            {
                Debug.LogError("没有指定StatusSwitcher");
                return;
            }

            // A status mismatch returns before ExecuteTrigger, so it neither deducts score nor
            // plays the error sound.
            if (this.conditionStatusNumCanOperate != this.statusSwitcher.curStatusNum)
            {
                return;
            }
            ExecuteTrigger(hand);
        }

        protected override void OnExecuteTrigger()
        {
            base.OnExecuteTrigger();
            // The switch happens on every execution, even when triggered already blocks the datum
            // update.
            this.statusSwitcher.SwitchStatus(curTargetStatusNum);

            if (triggerDatum != null && !this.triggered)
            {
                triggerDatum.SetRightValue();
            }
        }

        //如果步骤自动化执行时执行
        protected override void OnAutoExecute()
        {
            this.statusSwitcher.SwitchStatus(curTargetStatusNum);

            if (triggerDatum != null && !this.triggered)
            {
                triggerDatum.SetRightValue();
                TipsWinManager.Instance?.ShowTips("该步骤的值以自动设置为", 3);
            }
        }
        #endregion
    }

}
