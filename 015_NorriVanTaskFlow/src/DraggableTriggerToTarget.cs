/*
 * Moves a draggable object along a hand's ray while it is held and, on release, places it at one
 * of several target places if the ray is on a collider of a place that is not yet taken. Each held
 * frame does one of three things: it snaps onto a target place the ray hits, or it projects the
 * ray onto an optional constraint quad and clamps the point to X/Y limits, or it keeps the object
 * at the ray depth recorded when the drag started. On release, ExecuteTrigger runs
 * JudgeSpecialCondition, and that override either places the object through WorkAtTarget or sends
 * it back with UnholdMe. The targetPlaces array and each place's hasBeenTriggered flag are shared
 * by the drag path, by placement and by OnAutoExecute, which tweens the object to the first free
 * place.
 */
using DG.Tweening;
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 拖动触发器
    /// 将物体移动到某目标点的时候执行操作
    /// 功能（1）物体可以被拖拽
    ///        （2）物体只能在指定的约束面内移动
    ///        （3）吸附到指定的目标点上
    /// </summary>
    public class DraggableTriggerToTarget : DraggableTrigger
    {
        /// <summary>
        /// When true, a ray hit on any listed place's collider puts the object exactly on that
        /// place's targetPosTran for the frame. This happens even for a taken place, because
        /// occupancy is only checked on release.
        /// </summary>
        [Tooltip("拖动过程中是否在遇到目标位置的时候临时吸附到目标位置")]
        public bool snappingTarget = true;
        /// <summary>
        /// Places are matched by collider identity in JudgeTargetCanAttach. An empty array makes
        /// every release fail, and the object is sent back.
        /// </summary>
        [Header("合理的目标位置")]
        public DraggableTriggerTargetPlace[] targetPlaces;
        /// <summary>
        /// Its -forward is used as the plane normal and its position as a point on the plane. Awake
        /// hides it, so only its transform is used. When it is null, the held object keeps a fixed
        /// depth along the ray instead.
        /// </summary>
        [Header("约束工作平面")]
        public Transform constraintQuadTransform;
        Vector3 intersectPointBtwRayAndQuad;
        /// <summary>
        /// Holds (min, max) along the quad's local X before dividing by the quad's localScale.x.
        /// Both components at zero means no X limit.
        /// </summary>
        [Header("在工作平面上的X方向的约束范围")]
        public Vector2 limitXMinMaxOnConstraintPlane;   // x负向约束和x正向约束
        [Header("在工作平面上的Y方向的约束范围")]
        public Vector2 limitYMinMaxOnConstraintPlane;   // y负向约束和y正向约束
        /// <summary>
        /// Both flags are computed once in Awake, so changing the limit vectors at runtime does not
        /// switch limiting on or off.
        /// </summary>
        bool limitX;                                    //表明是否有X方向的约束
        bool limitY;                                    //表明是否有Y方向的约束
        /// <summary>
        /// When set, the object copies this transform's world rotation once, at drag start.
        /// </summary>
        [Header("拖动时旋转姿态的参考物体，")]
        public Transform holdingPoseRefTran;
        /// <summary>
        /// Used only when there is no constraint quad; every held frame moves the object toward
        /// hand.GetPoint of this depth.
        /// </summary>
        float distanceWnFuncBtnDown;
        /// <summary>
        /// Gets its right value only on the first successful execution; see OnExecuteTrigger.
        /// </summary>
        [Header("该触发器到达目标位置后触发所驱动的实验数据，没有可置空，一般为TaskBoolDatum")]
        public TaskDatum myTaskDatum;

        /// <summary>
        /// A limit is enabled when either bound is non-zero. For example, (0, 0.5) enables X
        /// limiting with a minimum of 0 and a maximum of 0.5, while (0, 0) leaves X free.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (constraintQuadTransform != null)
            {
                constraintQuadTransform.gameObject.SetActive(false);
            }

            if (Mathf.Abs(limitXMinMaxOnConstraintPlane.x) > 0 || Mathf.Abs(limitXMinMaxOnConstraintPlane.y) > 0)
            {
                limitX = true;
            }

            if (Mathf.Abs(limitYMinMaxOnConstraintPlane.x) > 0 || Mathf.Abs(limitYMinMaxOnConstraintPlane.y) > 0)
            {
                limitY = true;
            }
        }

        /// <summary>
        /// IgnoreCols here is paired with ActiveCols in OnEndDrag, so the whole drag runs between
        /// the two calls.
        /// </summary>
        protected override void OnStartDraggingTrigger(Hand hand)
        {
            IgnoreCols();
            base.OnStartDraggingTrigger(hand);

            if (holdingPoseRefTran != null)
            { 
                transform.eulerAngles = holdingPoseRefTran.eulerAngles;
            }

            if (constraintQuadTransform == null)
            {
                // Measures the object's forward distance in the ray root's local space. If the
                // object is 0.8 ahead, every held frame pulls it toward hand.GetPoint(0.8).
                distanceWnFuncBtnDown = hand.myRayRootTran.InverseTransformPoint(transform.position).z;
            }
        }

        protected override void OnHoldingTrigger(Hand hand)
        {
            // The three movement modes are tried in order: snapping to a target, then the
            // constraint plane, then fixed ray depth.
            if (snappingTarget)
            {
                if (hand.hittingObj)
                {
                    DraggableTriggerTargetPlace reasonableTarget = JudgeTargetCanAttach(hand.HitInfo.collider);
                    if (reasonableTarget != null)
                    {
                        transform.position = reasonableTarget.targetPosTran.position;
                        // Returning skips the lerp, so the snap is instant and lasts as long as
                        // the ray stays on that collider.
                        return;
                    }
                }
            }

            if (constraintQuadTransform != null)
            {
                // The ray starts at myRayRootTran and points along handRay's direction when there
                // is one, otherwise along the root's forward axis.
                intersectPointBtwRayAndQuad = GeneralUtility.GetIntersectWithLineAndPlane(
                             hand.myRayRootTran.position,
                             hand.handRay != null ? hand.handRay.MyRay.direction : hand.myRayRootTran.forward,
                             -constraintQuadTransform.forward,
                             constraintQuadTransform.position);
                Vector3 locationAgainstConstraintQuad = constraintQuadTransform.InverseTransformPoint(intersectPointBtwRayAndQuad);  // 每帧的交线点
                // Setting local z to 0 keeps the point on the quad's plane before it is clamped.
                locationAgainstConstraintQuad = new Vector3(locationAgainstConstraintQuad.x, locationAgainstConstraintQuad.y, 0);
                bool overLimit = false;                                                                                               // 判定是否超界
                if (limitX)
                {
                    // The limits are divided by the quad's scale so that TransformPoint scales
                    // them back. For example, (-0.5, 0.5) with localScale.x 2 gives local bounds
                    // of -0.25..0.25, which map to ±0.5 when the quad has no scaled parent.
                    float xMin = limitXMinMaxOnConstraintPlane.x / constraintQuadTransform.localScale.x;    // 将限定值转换为约束面的局部限定值
                    float xMax = limitXMinMaxOnConstraintPlane.y / constraintQuadTransform.localScale.x;    // 将限定值转换为约束面的局部限定值
                    if (locationAgainstConstraintQuad.x < xMin)
                    {
                        locationAgainstConstraintQuad = new Vector3(xMin,
                                                                    locationAgainstConstraintQuad.y,
                                                                    locationAgainstConstraintQuad.z);   // 判定是否超界
                        overLimit = true;
                    }
                    else if (locationAgainstConstraintQuad.x > xMax)
                    {
                        locationAgainstConstraintQuad = new Vector3(xMax,
                                                                    locationAgainstConstraintQuad.y,
                                                                    locationAgainstConstraintQuad.z);   // 判定是否超界
                        overLimit = true;
                    }
                }

                if (limitY)
                {
                    float yMin = limitYMinMaxOnConstraintPlane.x / constraintQuadTransform.localScale.y;    // 将限定值转换为约束面的局部限定值
                    float yMax = limitYMinMaxOnConstraintPlane.y / constraintQuadTransform.localScale.y;    // 将限定值转换为约束面的局部限定值
                    if (locationAgainstConstraintQuad.y < yMin)
                    {
                        locationAgainstConstraintQuad = new Vector3(locationAgainstConstraintQuad.x,
                                                                    yMin,
                                                                    locationAgainstConstraintQuad.z);   // 判定是否超界
                        overLimit = true;
                    }
                    else if (locationAgainstConstraintQuad.y > yMax)
                    {
                        locationAgainstConstraintQuad = new Vector3(locationAgainstConstraintQuad.x,
                                                                    yMax,
                                                                    locationAgainstConstraintQuad.z);   // 判定是否超界
                        overLimit = true;
                    }
                }
                // Vector3.Lerp clamps t to 1. At 60 fps the object covers about 1/6 of the
                // remaining gap each frame, and if a frame takes 0.1 s or longer it jumps straight
                // to the point.
                transform.position = Vector3.Lerp(transform.position, constraintQuadTransform.TransformPoint(locationAgainstConstraintQuad), Time.deltaTime * 10);

                // The warning appears only when a bound clipped the point and the ray is not over
                // one of this trigger's own places.
                if (overLimit)
                {
                    if (!HandIsOverTargetPlace(hand))
                    {
                        TipsWinManager.Instance?.ShowTips("请不要随意乱拖，尽量朝目标拖动并放置。", 0f);
                    }                    
                }
            }
            else 
            {
                Vector3 pointToMove = hand.GetPoint(distanceWnFuncBtnDown);
                transform.position = Vector3.Lerp(transform.position, pointToMove, Time.deltaTime * 10);
            }
        }

        /// <summary>
        /// Colliders come back before execution. Placement and the decision to return the object
        /// both happen inside ExecuteTrigger through JudgeSpecialCondition.
        /// </summary>
        protected override void OnEndDrag(Hand hand)
        {
            ActiveCols();
            base.OnEndDrag(hand);
            ExecuteTrigger(hand);
        }

        /// <summary>
        /// Unlike JudgeTargetCanAttach, this looks for a DraggableTriggerTargetPlace among the hit
        /// collider's parents instead of matching colliders. It only decides whether the warning is
        /// shown.
        /// </summary>
        bool HandIsOverTargetPlace(Hand _hand)
        {
            if (_hand.hittingObj)
            {
                DraggableTriggerTargetPlace reasonableTarget = _hand.HitInfo.collider.GetComponentInParent<DraggableTriggerTargetPlace>();
                if (reasonableTarget != null)
                {
                    for (int i = 0, length = targetPlaces.Length; i < length; i++)
                    {
                        if (targetPlaces[i] == reasonableTarget)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                else 
                {
                    return false;
                }
            }
            else 
            {
                return false;
            }
        }
        /// <summary>
        /// Every false branch calls UnholdMe, so the object is never left where it was dropped.
        /// Only the success branch places it and lets ExecuteTrigger continue.
        /// </summary>
        protected override bool JudgeSpecialCondition(Hand hand)
        {
            if (!base.JudgeSpecialCondition(hand))                              //如果基类判定为false，那么本类的一切都要判定为false
            {
                return false;
            }

            if (targetPlaces.Length == 0)                                       //目标数组长度0的时候，此动画物体没有资格再执行任何动作，应该返回初始状态
            {
                UnholdMe();
                return false;
            }

            // With no current hand this also counts as no hit.
            if (curHand?.HitInfo == null)
            {
                UnholdMe();
                return false;
            }

            // The hit is read from curHand, not from the hand parameter.
            DraggableTriggerTargetPlace reasonableTarget = JudgeTargetCanAttach(curHand.HitInfo.collider);  //检查是否命中合理目标
            if (reasonableTarget != null)                                       //包含碰撞体
            {
                // A place is taken after one placement, so a second object dropped there is
                // refused with a tip.
                if (reasonableTarget.hasBeenTriggered == true)                  //表明本位置已经被处理过
                {
                    TipsWinManager.Instance?.ShowTips("此位置已经被占用",0f);
                    UnholdMe();
                    return false;
                }
                else 
                {
                    WorkAtTarget(reasonableTarget);
                    return true;
                }
            }
            else 
            {
                UnholdMe();
                return false;
            }
        }

        protected virtual void WorkAtTarget(DraggableTriggerTargetPlace _targetPlace)
        {
            // The parent is chosen first, and world rotation and position are set afterwards, so
            // the final pose is the same whichever parent is used.
            if (_targetPlace.setParentAfterPlacing)
            {
                transform.SetParent(_targetPlace.targetPosTran);                                //设为目标点的物体
            }
            else
            {
                transform.SetParent(oriParent);
            }
            // The stored oriScale is reapplied whatever the new parent is.
            transform.localScale = oriScale;
            transform.eulerAngles = _targetPlace.targetPosTran.eulerAngles;         //姿态调整到目标姿态
            transform.position = _targetPlace.targetPosTran.position;               //位置调整到目标位置
            _targetPlace.hasBeenTriggered = true;                                   //标定目标点已经被处理过
            dragStage = DraggableStage.Done;
            // Runs last, after the pose is final.
            SetCurPoseToOriPose();                                                  //初始点设为当前点
        }

        /// <summary>
        /// ExecuteTrigger sets triggered only after this hook returns, and only when allwaysActive
        /// is off. So !triggered holds on the first execution, and later ones leave the datum
        /// alone. With allwaysActive on, every execution sets it.
        /// </summary>
        protected override void OnExecuteTrigger()
        {
            base.OnExecuteTrigger();
            if (myTaskDatum != null && !triggered)
            {
                myTaskDatum.SetRightValue();                             //实验数据设值为true
            }
        }

        /// <summary>
        /// Takes the first free place in array order. Reparenting and scale apply immediately,
        /// while position and rotation tween over 0.5 s. If every place is taken, nothing moves.
        /// </summary>
        protected override void OnAutoExecute()
        {
            for (int i = 0, length = targetPlaces.Length; i < length; i++)
            {
                if (targetPlaces[i].hasBeenTriggered == false)                       //表明本位置还没有被处理过
                {
                    if (targetPlaces[i].setParentAfterPlacing)
                    {
                        transform.SetParent(targetPlaces[i].targetPosTran);                       //设为目标点的物体
                    }
                    else
                    {
                        transform.SetParent(oriParent);
                    }
                    // The place is marked taken only when the 0.5 s move completes, so a second
                    // call within that time picks the same place again. AutoExecute sets triggered
                    // as soon as this returns, so whether it was unset is read now, not on completion.
                    bool firstTrigger = !triggered;
                    // The callback captures the loop variable i. The return below ends the loop
                    // right away, so i still names this place when the tween completes.
                    transform.DOMove(targetPlaces[i].targetPosTran.position, 0.5f)
                             .OnComplete(() =>
                             {
                                 targetPlaces[i].hasBeenTriggered = true;                   //标定目标点已经被处理过
                                 dragStage = DraggableStage.Done;
                                 Debug.Log("拖拽物体已备放置");
                                 SetCurPoseToOriPose();                                     //初始位姿指向当前位姿
                                 ActiveCols();
                                 if (myTaskDatum != null && firstTrigger)
                                 {
                                     myTaskDatum.SetRightValue();          //实验数据设为合理值
                                 }
                             });
                    transform.DORotate(targetPlaces[i].targetPosTran.eulerAngles, 0.5f);
                    transform.localScale = oriScale;
                    return;
                }
            }
        }

        /// <summary>
        /// Scans places in array order, so a collider listed under two places resolves to the
        /// earlier one.
        /// </summary>
        DraggableTriggerTargetPlace JudgeTargetCanAttach(Collider col) 
        {
            for (int i = 0, length = targetPlaces.Length; i < length; i++)
            {
                for (int j = 0, length2 = targetPlaces[i].colliders.Length; j < length2; j++)
                {
                    if (col == targetPlaces[i].colliders[j])
                    {
                        Debug.Log(col.name + "——此处属于本物体的目标工作位置");
                        return targetPlaces[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the index of the first place whose flag is still clear, or -1 when all are taken
        /// or the array is empty.
        /// </summary>
        int JudgeTargetHaveNotBeenTriggered()
        {
            for (int i = 0, length = targetPlaces.Length; i < length; i++)
            {
                if (!targetPlaces[i].hasBeenTriggered)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Replaces the array with every place component on the transform and its active
        /// descendants, in hierarchy order. Each place keeps its current hasBeenTriggered flag.
        /// </summary>
        public void ChangeTargetPlaces(Transform _targetPlaceTransform)
        {
            targetPlaces = _targetPlaceTransform.GetComponentsInChildren<DraggableTriggerTargetPlace>();
        }
    }
}
