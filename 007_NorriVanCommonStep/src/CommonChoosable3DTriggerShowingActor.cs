/*
 * Opens a 3D choosing step's trigger when the function button is released on this actor, after the
 * base handling runs. Nothing happens while targetStep is unset.
 */
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 用于选择展示每个物件检查结果的触发器物件
    /// </summary>
    public class CommonChoosable3DTriggerShowingActor : Actor
    {
        /// <summary> 目标步骤 </summary>
        internal Common3DChoosingStep targetStep;
        /// <summary>
        /// 按下自身活动按键
        /// </summary>
        /// <param name="hand"></param>
        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);
            if (targetStep != null)
            {
                targetStep.ShowTrigger();
            }
        }
    }
}
