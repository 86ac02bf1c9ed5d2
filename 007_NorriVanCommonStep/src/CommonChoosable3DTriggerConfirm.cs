/*
 * Confirm actor of the 3D choosing trigger. Releasing the function button on it runs whichever
 * action the trigger last handed over: first grading, then ExecuteTrigger.
 */
using GeneralCtrller;
using System;
using UnityEngine;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 触发三维选择脚本的选择确定脚本
    /// </summary>
    public class CommonChoosable3DTriggerConfirm : Actor
    {
        /// <summary> 确认选择后执行的步骤 </summary>
        private System.Action comfirmChoosedOption;
        /// <summary>
        /// 代理确认选择后执行的方法
        /// </summary>
        /// <param name="_comfirmChoosedOption"></param>
        internal void DelegateConfirmAction(System.Action _comfirmChoosedOption)
        {
            if (comfirmChoosedOption != null)
            {
                comfirmChoosedOption = null;
            }
            // Each call replaces the stored action, so one action runs per release; with none set,
            // a release does nothing.
            comfirmChoosedOption = _comfirmChoosedOption;
        }
        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);
            comfirmChoosedOption?.Invoke();
        }
    }
}
