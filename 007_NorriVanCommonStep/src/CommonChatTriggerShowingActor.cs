/*
 * On function-button release, this actor asks its assigned CommonChatStep to show its dialogue
 * trigger, and does nothing while no step is assigned.
 */
using GeneralBehaviour;
using UnityEngine;

namespace NorriVan.CommonStep
{
    public class CommonChatTriggerShowingActor : GeneralCtrller.Actor
    {
        internal CommonChatStep targetStep; // 对应的对话过程步骤；由该类的外部脚本给此变量赋值

        public override void DoWnFuncBtnUp(GeneralCtrller.Hand hand)
        {
            base.DoWnFuncBtnUp(hand);

            if (targetStep != null)
            {
                targetStep.ShowTrigger();
            }
        }
    }

}
