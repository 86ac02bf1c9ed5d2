/*
 * Holds one confirm callback that the owning trigger swaps between phases, and runs the current
 * one when the function button is released over this actor.
 */
using System;
using DG.Tweening;
using UnityEngine;
using GeneralBehaviour;
using GeneralCtrller;

namespace NorriVan.TaskFlow {
public class Choosable3DTriggerConfirm : Actor {
    private Action comfirmChoosedOption;
    
    internal void DelegateConfirmAction(Action _comfirmChoosedOption) {
            if (comfirmChoosedOption != null)
            {
                comfirmChoosedOption = null;
            }
            // Replaces the old callback, so only the latest one runs.
            comfirmChoosedOption = _comfirmChoosedOption;
        }

        public override void DoWnFuncBtnUp(Hand hand) {
            base.DoWnFuncBtnUp(hand);
            Debug.Log("点击确定提交。");
            comfirmChoosedOption?.Invoke();
        }
    }
}
