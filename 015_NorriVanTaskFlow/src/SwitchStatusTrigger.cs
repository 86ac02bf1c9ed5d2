/*
 * Turns a release of the hand's function button into a state change on a GeneralStatusSwitcher. A
 * step sets which switcher state must be current and which state to switch to. The trigger
 * executes only when the switcher's current state matches that condition. Execution switches the
 * state and writes the linked datum, deducting a point and correcting the datum when it is wrong;
 * automatic execution switches and sets the right value with no penalty.
 */
using GeneralCtrller;
using GeneralBehaviour;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 可切换状态触发器，一般是在原本状态下通过触发改变元件的外观状态
    /// </summary>
    public class SwitchStatusTrigger : OperableTrigger
    {
        [Header("SwitchStatusTrigger专有属性区")]
        [Tooltip("状态切换器")]
        public GeneralStatusSwitcher statusSwitcher;
        [Tooltip("允许操作的条件状态编号,一般在进入步骤的时候进行设置")]
        public int conditionStatusNumCanOperate = -1;
        [Tooltip("当前状态下的触发器应该要达到的目标状态的编号")]
        public int curTargetStatusNum;

        [Tooltip("触发改变的实验数据，一般为TaskBoolDatum")]
        public TaskDatum triggerDatum;

        /// <summary>
        /// 设置条件状态编号可以让任务步骤能够进行操作
        /// </summary>
        /// <param name="statusNum"></param>
        public void SetConditionStatusNumCanOperate(int statusNum)
        {
            conditionStatusNumCanOperate = statusNum;
        }

        /// <summary>
        /// 设置当前状态下对应的该触发器应该触发的目标状态的状态编号
        /// </summary>
        /// <param name="targetStatusNum"></param>
        public void SetCurTargetStatusNum(int targetStatusNum)
        {
            curTargetStatusNum = targetStatusNum;
        }

        /// <summary>
        /// 重写物体抬起时调用函数，当抬起手柄的时候，才会执行Triggered函数因为如果立即执行一般操作手柄在移动的时候，Trigged会重新执行
        /// </summary>
        /// <param name="hand"></param>
        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);
            if (statusSwitcher == null)
            {
                Debug.LogError("没有指定StatusSwitcher");
                return;
            }
            // A mismatch is silently ignored: nothing executes and no penalty is applied.
            if (conditionStatusNumCanOperate == statusSwitcher.curStatusNum)
            {
                ExecuteTrigger(hand);
            }
        }

        /// <summary>
        /// 子类OperableTrigger必须实现的函数，该函数会在ExecuteTrigger调用
        /// </summary>
        protected override void OnExecuteTrigger()
        {
            base.OnExecuteTrigger();
            statusSwitcher.SwitchStatus(curTargetStatusNum);
            if (triggerDatum != null)
            {
                triggerDatum.SetValue("true");
                if (!triggerDatum.IsRight())
                {
                    SoundManager.Instance?.PlaySimpleErrorAudioClip();
                    // The penalty note is empty here; the expected value is shown in a tip
                    // instead, after the datum has been corrected.
                    myTaskFlowSrc.CurTask.CurStep.MinusOperateScoreOfTask(1f, "");
                    triggerDatum.SetRightValue();
                    TipsWinManager.Instance?.ShowTips("正确取值应该为： " + triggerDatum.GetRightValueString() + "，已自动帮你重新设置为：" + triggerDatum.GetValueString(), 3f);
                }
            }

        }

        protected override void OnAutoExecute()
        {
            // Automatic execution skips the condition check and the penalty.
            statusSwitcher.SwitchStatus(curTargetStatusNum);
            if (triggerDatum != null)
            {
                triggerDatum.SetRightValue();
                TipsWinManager.Instance?.ShowTips("该步骤的值以自动设置为" + triggerDatum.GetValueString(), 3f);
            }
        }
    }
}
