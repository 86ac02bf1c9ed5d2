/*
 * Distractor object for a CommonSelectableStepTrigger. Hover enter and exit fire inspector events.
 * A release penalizes through the linked trigger's ChooseWrong and then runs an optional
 * wrong-answer response.
 */
using GeneralCtrller;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{
    public class CommonSelectableStepTriggerWrongOption : Actor
    {

        [Header("鼠标或射线进入该物体的时候执行的行为")]
        public UnityEvent enterEvent;

        [Header("鼠标或射线离开该物体的时候执行的行为")]
        public UnityEvent exitEvent;
        /// <summary>
        /// Assigned by the selectable trigger's Awake. While it is unset, a release causes no
        /// deduction.
        /// </summary>
        internal CommonSelectableStepTrigger mySelectableTrigger; //干扰项对应的正确选项

        public CommonResponseBehaviour wrongResponseBehaviour;  //选择的是错误选项时的响应行为

        [Header("干扰项操作时提示的消息文本，为空则采用默认")]
        public string wrongMsg;

        public override void DoWnHandEnter(Hand hand)
        {
            base.DoWnHandEnter(hand);
            enterEvent?.Invoke();
        }
        public override void DoWnHandExit(Hand hand)
        {
            base.DoWnHandExit(hand);
            exitEvent?.Invoke();
        }

        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);
            if (mySelectableTrigger != null)
            {
                // An empty wrongMsg makes ChooseWrong fall back to its default message.
                mySelectableTrigger.ChooseWrong(wrongMsg);
            }

            if (wrongResponseBehaviour != null)
            {
                wrongResponseBehaviour.Execute();
            }
        }
    }

}
