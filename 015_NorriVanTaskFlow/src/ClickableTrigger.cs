/*
 * Completes an operable trigger when the function button is released, optionally writing "true"
 * into triggerDatum. If the datum then judges itself wrong, an error sound plays, one point of
 * task score is deducted, the datum is reset to its right value and a tip shows it.
 */
using GeneralBehaviour;
using GeneralCtrller;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.TaskFlow {
public class ClickableTrigger : OperableTrigger {

    [Header("ClickableTrigger专有属性区")]
    [Tooltip("触发改变的实验数据，一般为TaskBoolDatum")]
    public TaskDatum triggerDatum;

    public override void DoWnFuncBtnUp(Hand hand) {
        base.DoWnFuncBtnUp(hand);
        ExecuteTrigger(hand);
    }

    override protected void OnExecuteTrigger() {
        base.OnExecuteTrigger();
        if (triggerDatum!=null) {
            triggerDatum.SetValue("true");
            if (!triggerDatum.IsRight()) {
                SoundManager.Instance?.PlaySimpleErrorAudioClip();
                myTaskFlowSrc.CurTask.CurStep.MinusOperateScoreOfTask(1,"");
                triggerDatum.SetRightValue();
                TipsWinManager.Instance?.ShowTips("正确取值应该为： "+triggerDatum.GetRightValueString()+ "，已自动帮你重新设置为：" +triggerDatum.GetValueString(),3);
            }
        }
    }

    override protected void OnAutoExecute() {
        // Auto-execution highlights for 3 s and sets the right value without any deduction.
        ShowHighlight(3);
        if (triggerDatum != null) {
            triggerDatum.SetRightValue();
            TipsWinManager.Instance?.ShowTips("该步骤的值以自动设置为" + triggerDatum.GetValueString(), 3);
        }
    }
}
}
