/*
 * Lets the player drag a held object along the hand's ray and keeps it in place on release only
 * when the ray is over a listed collider of a free target place. While held, if snapping is on and
 * the ray hits a target or distractor collider, the object jumps to that place's position.
 * Otherwise it eases toward one of two points. With a constraint quad, that point is where the ray
 * meets the quad, clamped to the configured X/Y ranges. Without one, it is a point at the ray
 * distance recorded at grab time. On release, JudgeSpecialCondition either places the object
 * through WorkAtTarget or lets go of it, and OnAutoExecute tweens it onto the first unoccupied
 * target instead.
 */
using DG.Tweening;
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 拖动某物体到某物体上的操作类型触发器中的拖动实例
    /// </summary>
    public class CommonHoldableTriggerForTarget : CommonHoldableTrigger
    {

        /// <summary>
        /// When true, OnHoldingTrigger puts the object directly on a target or distractor whose
        /// collider the ray hits, and skips the plane or distance following for that frame.
        /// </summary>
        [Tooltip("拖动过程中是否在遇到目标位置的时候临时吸附到目标位置")]
        public bool snappingTarget = true;

        /// <summary>
        /// Only these places can accept the object on release; with an empty array
        /// JudgeSpecialCondition lets go of the object every time.
        /// </summary>
        [Header("合理的目标位置")]
        public CommonHoldableTriggerForTargetTargetPlace[] targetPlaces;
        /// <summary>
        /// Distractors can attract the object while it is held, but release over one is refused,
        /// because JudgeSpecialCondition only matches targetPlaces.
        /// </summary>
        [Header("干扰项位置")]
        public CommonHoldableTriggerForTargetWrongPlace[] wrongPlaces;

        /// <summary>
        /// Movement plane whose normal is taken as -forward; when null the object follows the ray
        /// at a fixed distance instead.
        /// </summary>
        [Header("约束工作平面")]
        public Transform constraintQuadTransform;
        private Vector3 intersectPointBtwRayAndQuad;     //伸出射线与工作平面的交点
        /// <summary>
        /// Min in x and max in y along the quad's local X, measured in the quad's scaled size;
        /// OnHoldingTrigger divides both by localScale.x to get unscaled local coordinates.
        /// </summary>
        [Header("在工作平面上的X方向的约束范围")]
        public Vector2 limitXMinMaxOnConstraintPlane;    //X方向的约束范围
        [Header("在工作平面上的Y方向的约束范围")]
        public Vector2 limitYMinMaxOnConstraintPlane;    //Y方向的约束范围
        /// <summary>
        /// Set in Awake only when a bound is non-zero, so a (0,0) range means no limit on that
        /// axis.
        /// </summary>
        private bool limitX;        //X范围是不是在工作片上约束了
        private bool limitY;        //Y范围是不是在工作片上约束了

        /// <summary>
        /// Its rotation is copied once, when the drag starts, not on every frame.
        /// </summary>
        [Header("拖动时旋转姿态的参考物体，")]
        public Transform holdingPoseRefTran;            //拖动时旋转姿态的参考物体，如果为空则认为不要继承某物体的旋转变化
        /// <summary>
        /// Depth of the object along the ray root's local Z, taken at grab time; it is only set
        /// when there is no constraint quad.
        /// </summary>
        private float distanceWnFuncBtnDown;        //相切时终端射线发射端的距离

        [Header("该触发器到达目标位置后触发所驱动的实验数据，没有可置空")]
        public CommonBoolDatum triggerDatum;

        protected override void Awake()
        {
            base.Awake();
            if(constraintQuadTransform!=null)
            {
                // Hidden so it neither shows nor takes ray hits; its Transform still works for the
                // point conversions in OnHoldingTrigger.
                constraintQuadTransform.gameObject.SetActive(false);
            }
            if(Mathf.Abs(limitXMinMaxOnConstraintPlane.x)>0 || Mathf.Abs(limitXMinMaxOnConstraintPlane.y)>0)
            {
                limitX = true;
            }
            if (Mathf.Abs(limitYMinMaxOnConstraintPlane.x)>0 || Mathf.Abs(limitYMinMaxOnConstraintPlane.y)>0)
            {
                limitY = true;
            }
        }

        protected override void OnStartDraggingTrigger(Hand hand)
        {
            // IgnoreCols runs before the base start-drag handling; ActiveCols in OnEndDrag is its
            // counterpart.
            IgnoreCols();
            base.OnStartDraggingTrigger(hand);
            if(holdingPoseRefTran!=null)
            {
                transform.eulerAngles = holdingPoseRefTran.eulerAngles;
            }
            if(constraintQuadTransform == null)
            {
                // Example: an object 2 units in front of the ray root gives 2, so each frame it is
                // pulled toward hand.GetPoint(2).
                distanceWnFuncBtnDown = hand.myRayRootTran.InverseTransformPoint(transform.position).z;
            }

        }
        protected override void OnHoldingTrigger(Hand hand)
        {
            // Targets are checked before distractors, so a collider listed in both resolves to the
            // target.
            if (snappingTarget && hand.hittingObj)
            {
                CommonHoldableTriggerForTargetTargetPlace targetPlace = JudgeTargetCanAttach(hand.HitInfo.collider);
                if (targetPlace != null)
                {
                    transform.position = targetPlace.targetPosTran.position;
                    // Returning here skips the easing below, so the object sits exactly on the
                    // place while the ray stays on it.
                    return;
                }
                CommonHoldableTriggerForTargetWrongPlace wrongPlace = JudgeWrongPlaceCanAttach(hand.HitInfo.collider);
                if(wrongPlace!=null)
                {
                    transform.position = wrongPlace.targetPosTran.position;
                    return;
                }
            }
            if (constraintQuadTransform != null)
            {
                // The plane passes through the quad's position with normal -forward; the ray
                // direction comes from handRay when present, else from the root's forward axis.
                intersectPointBtwRayAndQuad = GeneralUtility.GetIntersectWithLineAndPlane(hand.myRayRootTran.position, hand.handRay != null ? hand.handRay.MyRay.direction : hand.myRayRootTran.forward, -constraintQuadTransform.forward, constraintQuadTransform.position);

                //以该工作面为参考坐标系
                Vector3 posLocalInPlane = constraintQuadTransform.InverseTransformPoint(intersectPointBtwRayAndQuad);
                // Dropping local Z puts the point exactly on the quad plane.
                posLocalInPlane = new Vector3(posLocalInPlane.x, posLocalInPlane.y, 0);
                bool isOutLimitRange = false;
                if (limitX)
                {
                    // Example: a range of (-0.5, 0.5) with localScale.x 2 gives -0.25 to 0.25
                    // local, which TransformPoint maps back to about ±0.5 along the quad.
                    float minX = limitXMinMaxOnConstraintPlane.x / constraintQuadTransform.localScale.x;
                    float maxX = limitXMinMaxOnConstraintPlane.y / constraintQuadTransform.localScale.x;
                    if (posLocalInPlane.x < minX)      //X边界
                    {
                        posLocalInPlane = new Vector3(minX, posLocalInPlane.y, posLocalInPlane.z);
                        isOutLimitRange = true;
                    }
                    else if (posLocalInPlane.x > maxX)
                    {
                        posLocalInPlane = new Vector3(maxX, posLocalInPlane.y, posLocalInPlane.z);
                        isOutLimitRange = true;
                    }
                }
                if(limitY)
                {
                    float minY = limitYMinMaxOnConstraintPlane.x / constraintQuadTransform.localScale.y;
                    float maxY = limitYMinMaxOnConstraintPlane.y / constraintQuadTransform.localScale.y;
                    if (posLocalInPlane.y < minY)      //Y边界
                    {
                        posLocalInPlane = new Vector3(posLocalInPlane.x, minY, posLocalInPlane.z);
                        isOutLimitRange = true;
                    }
                    else if (posLocalInPlane.y > maxY)
                    {
                        posLocalInPlane = new Vector3(posLocalInPlane.x, maxY, posLocalInPlane.z);
                        isOutLimitRange = true;
                    }
                }
                // With t = deltaTime*10, at 60 fps the object covers about a sixth of the
                // remaining gap per frame; below 10 fps t passes 1 and Lerp clamps it, so the
                // object jumps.
                transform.position = Vector3.Lerp(transform.position, constraintQuadTransform.TransformPoint(posLocalInPlane), Time.deltaTime * 10);
                // The tip repeats on every frame the clamp is active while the ray is not over a
                // listed place.
                if (isOutLimitRange && !HandIsOverTargetPlace(hand)&& !HandIsOverWrongPlace(hand))
                {
                    TipsWinManager.Instance?.ShowTips("请不要随意乱拖，尽量朝目标拖动并放置。");
                }
            }
            else
            {
                Vector3 curV = hand.GetPoint(distanceWnFuncBtnDown);
                transform.position = Vector3.Lerp(transform.position, curV, Time.deltaTime * 10);
            }
        }
        protected override void OnEndDrag(Hand hand)
        {
            // Colliders are re-enabled before the base end-drag handling and ExecuteTrigger run.
            ActiveCols();
            base.OnEndDrag(hand);
            ExecuteTrigger(hand);
        }

        /// <summary>
        /// 手是不是放在了目标位置上
        /// </summary>
        /// <param name="_hand"></param>
        /// <returns></returns>
        private bool HandIsOverTargetPlace(Hand _hand)
        {
            // Unlike JudgeTargetCanAttach, this finds the place component in the hit collider's
            // parents, so any collider under a listed place counts, not just its colliders array.
            if (_hand.hittingObj)
            {
                CommonHoldableTriggerForTargetTargetPlace targetPlace = _hand.HitInfo.collider.GetComponentInParent<CommonHoldableTriggerForTargetTargetPlace>();
                if (targetPlace != null)
                {
                    for (int i = 0, length = targetPlaces.Length; i < length; i++)
                    {
                        if (targetPlaces[i] == targetPlace)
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
        /// 手是不是放在了干扰项上
        /// </summary>
        /// <param name="_hand"></param>
        /// <returns></returns>
        private bool HandIsOverWrongPlace(Hand _hand)
        {
            if (_hand.hittingObj)
            {
                // Same parent-lookup rule as HandIsOverTargetPlace, but against wrongPlaces.
                CommonHoldableTriggerForTargetWrongPlace wrongPlace = _hand.HitInfo.collider.GetComponentInParent<CommonHoldableTriggerForTargetWrongPlace>();
                if (wrongPlace != null)
                {
                    for (int i = 0, length = wrongPlaces.Length; i < length; i++)
                    {
                        if (wrongPlaces[i] == wrongPlace)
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
        /// Returns true only when the ray is over a listed collider of an unoccupied target; each
        /// false path calls UnholdMe first.
        /// </summary>
        protected override bool JudgeSpecialCondition(Hand hand)
        {
            if (!base.JudgeSpecialCondition(hand))
            {
                return false;
            }
            //当没有设定目标位置时，退出触发
            if (targetPlaces.Length == 0)
            {
                UnholdMe();
                return false;
            }
            // The null-conditional also sends a missing curHand down the release path.
            if (curHand?.HitInfo == null)
            {
                UnholdMe();
                return false;
            }
            CommonHoldableTriggerForTargetTargetPlace targetPlace = JudgeTargetCanAttach(curHand.HitInfo.collider);
            if (targetPlace != null)
            {
                // An occupied place shows a tip and lets go, so each place accepts at most one
                // object through this check.
                if (targetPlace.hasBeenTriggered)
                {
                    TipsWinManager.Instance?.ShowTips("此位置已经被占用");
                    UnholdMe();
                    return false;
                }
                else
                {
                    // The object is placed here, inside the check, before true is returned.
                    WorkAtTarget(targetPlace);
                    return true;
                }
            }
            else
            {
                UnholdMe();
                return false;
            }
        }

        /// <summary>
        /// 到达目标的操作
        /// </summary>
        /// <param name="_targetPlace"></param>
        protected virtual void WorkAtTarget(CommonHoldableTriggerForTargetTargetPlace _targetPlace)
        {
            // Overrides can replace this placing. Parent is the target or the original parent;
            // scale is then restored to oriScale, and rotation and position are copied from
            // targetPosTran.
            if (_targetPlace.setParentAfterPlacing)
            {
                transform.SetParent(_targetPlace.targetPosTran);
            }
            else
            {
                transform.SetParent(oriParent);
            }
            transform.localScale = oriScale;
            transform.eulerAngles = _targetPlace.targetPosTran.eulerAngles;
            transform.position = _targetPlace.targetPosTran.position;
            // Marking the place occupied makes later drops on it fail in JudgeSpecialCondition and
            // OnAutoExecute skip it.
            _targetPlace.hasBeenTriggered = true;
            dragStage = DraggableStage.Done;
            SetCurPoseToOriPose();
        }
        protected override void OnExecuteTrigger()
        {
            base.OnExecuteTrigger();
            // The datum is set only while triggered is still false after the base call.
            if (triggerDatum != null && !triggered)
            {
                triggerDatum.SetRightValue();
            }
        }

        /// <summary>
        /// Picks the first unoccupied target in array order; if every target is occupied, nothing
        /// happens.
        /// </summary>
        protected override void OnAutoExecute()
        {
            for (int i = 0, length = targetPlaces.Length; i < length; i++)
            {
                if (!targetPlaces[i].hasBeenTriggered)
                {
                    if (targetPlaces[i].setParentAfterPlacing)
                    {
                        transform.SetParent(targetPlaces[i].targetPosTran);
                    }
                    else
                    {
                        transform.SetParent(oriParent);
                    }
                    // Parent is set at once, but occupancy, the Done stage, colliders and the
                    // datum are only updated when the 0.5 s move finishes.
                    transform.DOMove(targetPlaces[i].targetPosTran.position, 0.5f).onComplete = delegate
                    {
                        // The loop breaks right after scheduling, so the captured i still indexes
                        // the chosen place when the callback runs.
                        targetPlaces[i].hasBeenTriggered = true;
                        dragStage = DraggableStage.Done;
                        Debug.Log("拖拽物体已备放置");
                        SetCurPoseToOriPose();
                        ActiveCols();
                        if (triggerDatum != null && !triggered)
                        {
                            triggerDatum.SetRightValue();
                        }
                    };
                    transform.DORotate(this.targetPlaces[i].targetPosTran.eulerAngles, 0.5f);
                    // Scale is restored at once rather than tweened.
                    transform.localScale = oriScale;
                    break;
                }
            }
        }

        /// <summary>
        /// 判断目标放置位置是不是可用,如果不可用返回空
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        private CommonHoldableTriggerForTargetTargetPlace JudgeTargetCanAttach(Collider col)
        {
            // Matches the exact collider reference; the first listed place holding it wins, and
            // null means no match.
            for (int j = 0, length1 = targetPlaces.Length; j < length1; j++)
            {
                for (int index = 0, length = targetPlaces[j].colliders.Length; index < length; index++)
                {
                    if (col == targetPlaces[j].colliders[index])
                    {
                        return targetPlaces[j];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 判断干扰项是不是可以放置吸附过去
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        private CommonHoldableTriggerForTargetWrongPlace JudgeWrongPlaceCanAttach(Collider col)
        {
            for (int j = 0, length1 = wrongPlaces.Length; j < length1; j++)
            {
                for (int index = 0, length = wrongPlaces[j].colliders.Length; index < length; index++)
                {
                    if (col == wrongPlaces[j].colliders[index])
                    {
                        return wrongPlaces[j];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 改变对应的位置(被挂起的时候用)
        /// </summary>
        /// <param name="_targetPlaceTransform"></param>
        public void ChangeTargetPlaces(Transform _targetPlaceTransform)
        {
            // Replaces the whole array with every active place under the given transform,
            // including the transform itself; their occupancy flags are kept.
            targetPlaces = _targetPlaceTransform.GetComponentsInChildren<CommonHoldableTriggerForTargetTargetPlace>();
        }
    }
}
