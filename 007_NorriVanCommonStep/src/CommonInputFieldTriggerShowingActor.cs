/*
 * Lets a physical object open its step's input panel: after the base handling, releasing the
 * function button on it calls ShowTrigger when targetStep is set.
 */
using GeneralCtrller;
namespace NorriVan.CommonStep
{
    /// <summary>
    /// 输入框呈现的物理交互行为
    /// </summary>
    public class CommonInputFieldTriggerShowingActor : Actor
    {
        internal CommonInputFieldStep targetStep;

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
