/*
 * One selectable parameter option. Its release reports to the owning CommonSetParaStepTrigger.
 * While isSelected, it keeps its highlighter on in the selected colors, until ClearHighLighter
 * restores the normal colors and turns it off.
 */
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.CommonStep
{
    public class CommonSetParaStepTriggerOption : Actor
    {

        [Header("干扰选项所对应的目标选项")]
        internal CommonSetParaStepTrigger mySetParaTrigger; //干扰项对应的正确选项

        internal bool isSelected = false;

        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);
            if (mySetParaTrigger != null)
            {
                mySetParaTrigger.Choose(hand, this);
            }
        }


        protected override void Update()
        {
            base.Update();
            // Runs after base.Update each frame, so the selected colors and the enabled state
            // override whatever the base highlighting set this frame.
            if (this.isSelected && this.highlighter != null)
            {
                this.highlighter.BackParameters.Color = selectedBackColor;
                this.highlighter.FrontParameters.Color = selectedColor;

                this.highlighter.enabled = true;
            }
        }

        internal void ClearHighLighter()
        {
            this.highlighter.BackParameters.Color = highlightBackColor;
            this.highlighter.FrontParameters.Color = highlightColor;

            this.highlighter.enabled = false;
            this.isSelected = false;
        }
    }

}
