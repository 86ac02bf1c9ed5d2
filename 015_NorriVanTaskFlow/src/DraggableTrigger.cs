/*
 * Base for triggers driven by pressing, holding and releasing the function button. A press passes
 * the base step check before starting the drag, each hold frame goes to the subclass's
 * OnHoldingTrigger, and release calls OnEndDrag and marks the stage Done. pressEventsNeedCondition
 * decides whether startPressEvent fires on every press or only once the check passes.
 * endPressEvent fires once per fired start event, either on release or when UnholdMe cancels the
 * drag.
 */
using GeneralCtrller;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.TaskFlow {
//可拖拽的标记器组件
public abstract class DraggableTrigger : OperableTrigger {

    [Header("DraggableTrigger专有属性区")]
    [Space(10)]
    internal DraggableStage dragStage;
    protected Hand curHand;

    [Header("开始按压的时候执行的事件")]
    public UnityEvent startPressEvent;
    [Header("结束按压时候执行的事件")]
    public UnityEvent endPressEvent;
    /// <summary>
    /// Set when the start event fires, so the end event fires at most once after each start.
    /// </summary>
    private bool startPressEventLoaded;

    public bool pressEventsNeedCondition=true;
    
    protected override void Awake() {
        base.Awake();

        // Mouse view rotation is paused while this is held.
        pausingMouseRotViewWhenHolding = true;
    }

    protected abstract void OnHoldingTrigger(Hand hand);

    public override void DoWnFuncBtnDn(Hand hand) {
        base.DoWnFuncBtnDn(hand);
        
        if (startPressEvent!=null&&!pressEventsNeedCondition) {
            startPressEvent.Invoke();
            startPressEventLoaded = true;
        }

        // A failed condition releases the hand, so no drag starts and no start or end drag
        // callbacks run for it. Only the step check runs on press: the derived checks judge the
        // drop and run on release.
        if (!base.JudgeSpecialCondition(hand)) { hand.ClearCurHoldActor();return; }
        
        OnStartDraggingTrigger(hand);
        curHand = hand;
        dragStage = DraggableStage.IsDragging;
    }

    public override void DoWnFuncBtnHold(Hand hand) {
        base.DoWnFuncBtnHold(hand);
        OnHoldingTrigger(hand);
    }

    public override void DoWnFuncBtnUp(Hand hand) {
        base.DoWnFuncBtnUp(hand);
        
        OnEndDrag(hand);

        curHand = null;
        dragStage = DraggableStage.Done;
    }

    protected virtual void OnStartDraggingTrigger(Hand hand) {
        if (startPressEvent!=null&&pressEventsNeedCondition) {
            startPressEvent.Invoke();
            startPressEventLoaded = true;
        }
    }

    protected virtual void OnEndDrag(Hand hand) {
        if (endPressEvent!=null&&startPressEventLoaded) {
            endPressEvent.Invoke();
            startPressEventLoaded = false;
        }
    }

    protected virtual void UnholdMe() {
        // Cancels a drag: returns to the original pose, resets the stage to Initial rather than
        // Done, and fires any pending end event.
        BackToOri(false);
        curHand = null;
        dragStage = DraggableStage.Initial;
        if (endPressEvent!=null&&startPressEventLoaded) {
            endPressEvent.Invoke();
            startPressEventLoaded = false;
        }
    }
}

/// <summary>
/// Initial before a drag or after a cancel, IsDragging after a press that passed the check, Done
/// after release.
/// </summary>
public enum DraggableStage {
    Initial,
    IsDragging,
    Done
}
}
