/*
 * Drives a step through a UITrigger assigned in the inspector. InitializeStep points the trigger
 * at this step and hides it, OnEnter shows it again, and auto-execution is handed to the trigger.
 */
using UnityEngine;
using NorriVan;
using GeneralBehaviour;

using GeneralCtrller;
using GeneralRichText;
using UnityEngine.UI;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 界面交互步骤
    /// </summary>
    public class TFUIStep :TFStep
    {
        [Header("该步骤需要交互的触发器——UI触发器（文本触发器UITextTrigger、滑块触发器UISliderTrigger、按钮触发器UIButtonTrigger")]
        public UITrigger myStepTrigger;

        protected override void InitializeStep()
        {
            // Unlike OnEnter, this assumes myStepTrigger is assigned.
            myStepTrigger.targetStep = this;
            // Kept inactive until the step is entered, so the UI cannot be used early.
            myStepTrigger.gameObject.SetActive(false);
        }

        protected override void OnEnter()
        {
            base.OnEnter();
            if (myStepTrigger != null)
            {
                myStepTrigger.gameObject.SetActive(true);
            }
            else
            {
                Debug.Log("本操作步骤并没有指定操作触发器");
            }
        }

        /// <summary>
        /// 自动执行Step
        /// </summary>
        protected override void OnAutoExecute()
        {
            // Assumes myStepTrigger is assigned, with no null check.
            myStepTrigger.AutoExecuteTrigger();
        }
    }
}
