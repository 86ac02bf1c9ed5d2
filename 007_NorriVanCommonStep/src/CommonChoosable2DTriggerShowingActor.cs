using GeneralCtrller;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 用于选择展示每个物件检查结果的触发器物件
    /// </summary>
    public class CommonChoosable2DTriggerShowingActor : Actor
    {
        /// <summary> 目标步骤 </summary>
        internal Common2DChoosingStep targetStep;
        /// <summary>
        /// 按下自身活动按键
        /// </summary>
        /// <param name="hand"></param>
        public override void DoWnFuncBtnUp(Hand hand)
        {
            // The base handler runs first, then the step is asked to show its trigger. The action
            // happens on button release.
            base.DoWnFuncBtnUp(hand);
            if (targetStep != null)
            {
                // Without a step assigned, the press does nothing beyond the base behaviour.
                targetStep.ShowTrigger();
            }
        }
    }
}
