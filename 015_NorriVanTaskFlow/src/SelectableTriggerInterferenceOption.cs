/*
 * Represents a wrong choice attached to a SelectableTrigger: releasing the function button on it
 * penalises the current step through that trigger and then fires selectedEvent.
 */
using GeneralCtrller;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.Events;


namespace NorriVan.TaskFlow
{
    /// <summary>
    ///  位于可选择操作，其本质是在目标选项基础上搭载去的干扰选项，选择会根本上造成失败
    /// </summary>
    public class SelectableTriggerInterferenceOption : Actor
    {
        [Header("ClickableTrigger专有属性区")]
        [Tooltip("触发改变的实验数据，一般为TaskBoolDatum")]
        public TaskDatum triggerDatum;

        [Header("干扰选项所对应的目标选项")]
        public SelectableTrigger mySelectableTrigger;

        [Header("选择该选项触发事件")]
        public UnityEvent selectedEvent;

        /// <summary>
        /// 重写物体抬起时调用函数，当手柄抬起扳机即选择该选项进行否认
        /// </summary>
        /// <param name="hand"></param>
        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);
            // Picks made outside the trigger's target step, or with no linked trigger, are
            // ignored, so no penalty is applied and selectedEvent does not fire.
            if(mySelectableTrigger != null && mySelectableTrigger.IsInTargetStep())
            {
                mySelectableTrigger.ChooseWrong();
                selectedEvent?.Invoke();
            }
        }
    }
}
