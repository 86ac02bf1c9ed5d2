/*
 * Closes a 3D choosing trigger when the function button is released on this actor. It calls
 * ClearTrigger on the step, then destroys the trigger object.
 * CommonChoosable3DTrigger.InitializeTrigger sets both references, and each step is skipped while
 * its reference is null.
 */
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 触发三维选择脚本的选择关闭脚本
    /// </summary>
    public class CommonChoosable3DTriggerClose : Actor
    {
        /// <summary> 目标三维选择触发器 </summary>
        internal GameObject targetChoosable3DTriggerGObj;
        /// <summary> 目标三维选择步骤 </summary>
        internal Common3DChoosingStep target3DChoosingStep;
        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);
            if (target3DChoosingStep != null)
            {
                target3DChoosingStep.ClearTrigger();
            }
            if (targetChoosable3DTriggerGObj != null)
            {
                GameObject.Destroy(targetChoosable3DTriggerGObj);
            }

        }
    }
}
