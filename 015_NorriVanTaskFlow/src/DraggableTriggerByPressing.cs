/*
 * Turns how long the function button is held into a datum value. Each hold frame rounds the
 * elapsed time to 0.1 s and writes it into the datum. On release the trigger executes at once when
 * the datum is right and autoFinishWhenDatumGetRight is set; otherwise a message window asks
 * first, and confirming a wrong value also runs datumWrongAction. Executing writes the value once
 * more, and a wrong value costs the whole step's score before it is replaced by the right one.
 */
using GeneralBehaviour;
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.TaskFlow {
public class DraggableTriggerByPressing : DraggableTrigger {
    [Header("达到按压要求的目标时间长度")]
    public float targetPressingDuration = 1.0f;

    [Tooltip("触发改变的实验数据，一般为TaskBoolDatum,TaskFloatDatum")]
    public TaskDatum triggerDatum;

    float startPressTime;
    float pressingDuration;
    
    [Header("默认为false，设为true时，松开鼠标或扳机时，若数据正确，则自动完成不再询问")]
    public bool autoFinishWhenDatumGetRight;
    
    protected override void OnStartDraggingTrigger(Hand hand) {
        startPressTime = Time.time;
        pressingDuration = 0;
        base.OnStartDraggingTrigger(hand);
    }

    protected override void OnHoldingTrigger(Hand hand) {
        // Rounds to tenths: 1.26 s gives RoundToInt(12.6) = 13, which becomes 1.3.
        pressingDuration = Mathf.RoundToInt((Time.time - startPressTime) * 10) / 10f;
        // Once triggered, further holds no longer change the datum.
        if (triggerDatum != null&&!triggered) {
            // Writes a bool for reaching the target, whole seconds truncated for an int (1.9 s
            // gives 1), or the float itself.
            if (triggerDatum is TaskBoolDatum) {
                (triggerDatum as TaskBoolDatum).SetValue(
                    pressingDuration >= targetPressingDuration ? "true" : "false");
            } else if (triggerDatum is TaskIntDatum) {
                (triggerDatum as TaskIntDatum).SetValue(((int) pressingDuration).ToString(), false);
            } else if (triggerDatum is TaskFloatDatum) {
                (triggerDatum as TaskFloatDatum).SetValue(pressingDuration.ToString(), false);
            }
        }
    }

    [Header("驱动的目标数据不在正确区间的情况下触发的事件")]
    public UnityEngine.Events.UnityEvent datumWrongAction;
    
    protected override void OnEndDrag(Hand hand) {
        // Here the condition is only the base step check.
        if (JudgeSpecialCondition(hand)) {
            if ((triggerDatum!=null)) {
                if (triggerDatum.IsRight()) {
                    if (autoFinishWhenDatumGetRight) {
                        ExecuteTrigger(hand);
                    } else {
                        MsgWinManager.Instance?.ShowMsg(
                                $"本步骤需要验证操作的结果数据，确定的话将完成当前步骤并锁定此操作数据，取消的话还可以重新调节。", "确定", () => { ExecuteTrigger(hand); },()=>{});
                    }
                }
                else {
                    // Cancelling does nothing, so the user can press again and readjust.
                    MsgWinManager.Instance?.ShowMsg(
                            $"本步骤需要验证操作的结果数据，确定的话将完成当前步骤并锁定此操作数据，取消的话还可以重新调节。", "确定", () => { datumWrongAction?.Invoke(); ExecuteTrigger(hand); },()=>{});
                }
            }
            else {
                ExecuteTrigger(hand);
            }
        }
        // The base end handling runs as soon as the window opens, not after it is answered.
        base.OnEndDrag(hand);
    }

    protected override bool JudgeSpecialCondition(Hand hand) {
        if (!base.JudgeSpecialCondition(hand)) { return false; }
        return true;
    }

    protected override void OnExecuteTrigger() {
        base.OnExecuteTrigger();
        if ((triggerDatum != null)&&!triggered) {
            // Uses the duration from the last hold frame, so the value matches what was judged on
            // release.
            if ((triggerDatum) is TaskBoolDatum) {
                ((TaskBoolDatum) triggerDatum).SetValue(pressingDuration >= targetPressingDuration ? "true" : "false");
            } else if ((triggerDatum) is TaskIntDatum) {
                ((TaskIntDatum) triggerDatum).SetValue(((int)pressingDuration).ToString(),false);
            } else if ((triggerDatum) is TaskFloatDatum) {
                ((TaskFloatDatum) triggerDatum).SetValue(pressingDuration.ToString(),false);
            } else {
                Debug.Log($"暂未定义按压时间驱动该类型的数据——{(triggerDatum).GetType()}");
            }

            if (!triggerDatum.IsRight()) {
                SoundManager.Instance?.PlaySimpleErrorAudioClip();
                // A ratio of 1 removes the step's full score; the tip text is passed only when the
                // datum asks for it.
                if (targetStep != null) {
                    targetStep.MinusOperateScoreOfStepByRatio(1,
            triggerDatum.showTipsAfterSettingRightValue
                ? "正确取值应该为： " + triggerDatum.GetRightValueString() + "，已自动更正以确保后续步骤正常执行"
                : "");
                } else if (triggerDatum.showTipsAfterSettingRightValue) {
                    TipsWinManager.Instance?.ShowTips(
                            "正确取值应该为： " + triggerDatum.GetRightValueString() + "，已自动更正以确保后续步骤正常执行");
                }

                triggerDatum.SetRightValue();
            }
        }
    }

    override protected void OnAutoExecute() {
        // Auto-execution sets the right value without any deduction.
        if (triggerDatum != null&&!triggered) {
            triggerDatum.SetRightValue();
            TipsWinManager.Instance?.ShowTips("该步骤的值已自动设置为" + triggerDatum.GetValueString(), 3);
        }
    }
}
}
