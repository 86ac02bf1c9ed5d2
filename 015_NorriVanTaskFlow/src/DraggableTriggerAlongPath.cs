/*
 * Moves an object by dragging it across a set of path colliders. While held, it follows the ray
 * hit whenever the ray is on a path collider and marks that collider visited. Off the path it
 * either keeps following at the press depth or, with overSeriously, is cancelled through UnholdMe.
 * On release the drop succeeds only when every collider was visited and the ray rests on the last
 * one; the object then snaps to targetPoseRefTran or hides, and executing writes the bool datum.
 * Auto-execution tweens through the colliders instead.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using GeneralBehaviour;
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.TaskFlow {
/// <summary>
///     可移动物块诱发的可移动物块组件
/// </summary>
public class DraggableTriggerAlongPath : DraggableTrigger {
    [Header("目标碰撞体序列，按顺序碰撞完所有指定的碰撞体即判定为成功")]
    public Collider[] pathColliders;
    /// <summary>
    /// Visited flags parallel to pathColliders; nothing in this class clears them, so visits from a
    /// cancelled drag still count.
    /// </summary>
    bool[] overTargetColliders;

    [Header("路径全部掠过后，是否停留在某个参考物体的位置上，为空则本物体消失")]
    public Transform targetPoseRefTran;

    [Header("是否要求拖拽过程中始终严格限制在目标碰撞体范围内，true则任意时刻脱离targetColliders就中止拖动，false的话只要碰过即可，不管中间过程")]
    public bool overSeriously;

    /// <summary>
    /// Depth of the object along the ray root's forward axis, kept current while over the path and
    /// used to place the object when it is off the path.
    /// </summary>
    private float distanceWnFuncBtnDown;

    /// <summary>
    /// True only for the first hold frame after a press, so that frame never cancels or moves the
    /// object.
    /// </summary>
    private bool overSelf;
    [Header("路径拖尾材质")]
    public Material pathTrailMaterial;
    public float trailWidth = 0.2f;
    private TrailRenderer trailRender;

    [Header("该触发器到达目标位置后触发所驱动的实验数据，没有可置空")]
    public TaskBoolDatum triggerDatum;

    //用目标位置的物体的父物体摆放自己是否
    public bool setParentAfterPlacing = true;
    
    public Transform targetPosTran;
    
    internal bool hasBeenTriggered;

    protected override void Awake() {
        base.Awake();
        overTargetColliders = new bool[pathColliders.Length];
        if (targetPosTran == null) { targetPosTran = transform; }
    }

    protected override void OnStartDraggingTrigger(Hand hand) {
        base.IgnoreCols();
        base.OnStartDraggingTrigger(hand);
        distanceWnFuncBtnDown = hand.myRayRootTran.InverseTransformPoint(transform.position).z;

        if (pathTrailMaterial != null) {
            // The trail is created once and reused; it tapers to half width and fades to
            // transparent over 2 s.
            if (trailRender == null) {
                trailRender = gameObject.AddComponent<TrailRenderer>();
                trailRender.startWidth = trailWidth;
                trailRender.endWidth = trailWidth / 2;
                trailRender.endColor = new Color(0, 0, 0, 0);
                trailRender.time = 2f;
            }

            trailRender.enabled = true;
            trailRender.material = pathTrailMaterial;
        }

        overSelf = true;
    }

    protected override void OnHoldingTrigger(Hand hand) {
        if (IsOverDefinedPath(hand)) {
            // Eases toward the hit point; at 60 frames per second the factor closes about 0.17 of
            // the remaining gap each frame.
            transform.position = Vector3.Lerp(transform.position, hand.HitInfo.point, Time.deltaTime * 10);
            distanceWnFuncBtnDown = hand.myRayRootTran.InverseTransformPoint(transform.position).z;
        } else {
            if (!overSelf) {
                if (overSeriously) {
                    // The quarter-step deduction applies only while a hand holds the object.
                    if (curHand != null) {
                        if (targetStep!=null) { targetStep.MinusOperateScoreOfStepByRatio(0.25f,"超出要求的路径范围，扣除本步骤四分之一的分数"); }
                        else { TipsWinManager.Instance?.ShowTips("超出要求的路径范围,触发器回到了原位。");}
                    }
                    UnholdMe();
                } else {
                    // Off the path, the object follows the ray at the remembered depth.
                    Vector3 pos = hand.GetPoint(distanceWnFuncBtnDown);
                    transform.position = Vector3.Lerp(transform.position, pos, Time.deltaTime * 10);
                }
            }
        }

        overSelf = false;
    }

    private bool IsOverDefinedPath(Hand _hand) {
        if (_hand.hittingObj) {
            for (int i = 0, Length = pathColliders.Length; i < Length; i++) {
                // The first match marks its collider; colliders may be crossed in any order.
                if (_hand.HitInfo.collider == pathColliders[i]) {
                    overTargetColliders[i] = true;
                    return true;
                }
            }

            return false;
        }

        return false;
    }

    protected override void OnEndDrag(Hand hand) {
        base.ActiveCols();
        base.OnEndDrag(hand);
        ExecuteTrigger(hand);
    }

    /// <summary>
    /// This runs on release. It succeeds only when every path collider has been visited and the ray
    /// is on the last one.
    /// </summary>
    protected override bool JudgeSpecialCondition(Hand hand) {
        // A failed base check returns false before any deduction or reset.
        if (!base.JudgeSpecialCondition(hand)) { return false; }
        if (IsFinishingDefinedPath(hand)) {
            if (targetPoseRefTran != null) {
                transform.SetParent(targetPoseRefTran);
                transform.localPosition = Vector3.zero;
                transform.localEulerAngles = Vector3.zero;
            } else {
                HideBody();
            }

            return true;
        }

        // A wrong drop costs half of the step's score, or only shows a tip when there is no step,
        // and then cancels the drag.
        if (targetStep!=null) { targetStep.MinusOperateScoreOfStepByRatio(0.5f,"该位置不是该物体的目标终点位置，扣除本步骤一半分数。"); }
        else { TipsWinManager.Instance?.ShowTips("该位置不是该物体的目标终点位置，物体回到原位了。");}
        UnholdMe();
        return false;
    }

    protected override void OnExecuteTrigger() {
        base.OnExecuteTrigger();
        // Stops a later auto-execution from rewriting the datum.
        hasBeenTriggered = true;

        if (setParentAfterPlacing) {
            transform.SetParent(targetPosTran);
        }
        
        if (triggerDatum != null) {
            triggerDatum.SetValue("true");
            // A wrong datum costs one point of task score and is corrected so later steps still
            // run.
            if (!triggerDatum.IsRight()) {
                SoundManager.Instance?.PlaySimpleErrorAudioClip();
                if (targetStep != null) {
                    targetStep.MinusOperateScoreOfTask(1,"");
                }

                triggerDatum.SetRightValue();
                TipsWinManager.Instance?.ShowTips("正确取值应该为： " + triggerDatum.GetRightValueString() + "，已自动更正以确保后续步骤正常执行", 3);
            }
        }
    }

    /// <summary>
    /// With colliders A, B and C all visited, a release with the ray on C succeeds and one on B
    /// fails; an empty path never succeeds.
    /// </summary>
    private bool IsFinishingDefinedPath(Hand _hand) {
        if (_hand.hittingObj) {
            if (pathColliders.Length != 0) {
                for (int i = 0, Length = overTargetColliders.Length; i < Length; i++) {
                    if (!overTargetColliders[i]) {
                        return false;
                    }
                }


                if (_hand.HitInfo.collider == pathColliders[pathColliders.Length - 1]) {
                    return true;
                }

                return false;
            }

            return false;
        }

        return false;
    }

    protected override void OnAutoExecute() {
        StartCoroutine(AutoMoveAlongColPath());
        // Sets the datum only if a manual drag has not already done so.
        if (triggerDatum!=null&&!hasBeenTriggered) {
            triggerDatum.SetRightValue();
            hasBeenTriggered = true;
        }
    }

    IEnumerator AutoMoveAlongColPath() {
        // Walks through the path colliders at 0.5 s per point.
        for (int i = 0, length = pathColliders.Length; i < length; i++) {
            // For three colliders the walk takes 1.5 s, then settling onto the reference takes
            // another 1 s.
            transform.DOMove(pathColliders[i].transform.position, 0.5f);
            yield return new WaitForSeconds(0.5f);
        }

        if (targetPoseRefTran != null) {
            transform.SetParent(targetPoseRefTran);
            transform.DOLocalMove(Vector3.zero, 1f);
            transform.DOLocalRotate(Vector3.zero, 1f);
        } else {
            HideBody();
        }
    }
}
}
