/*
 * Drags an object across a plane set by constraintQuadTransform and confines it to a rectangle in
 * the quad's local X and Y. It can snap the object to a grid and maps its offset on each axis to
 * an experiment value by a linear or exponential rule. Awake precomputes the per-axis slope. The
 * press records the object position, the hit point and a drag plane parallel to the quad. Each
 * held frame intersects the ray with that plane, moves, clamps and snaps the object, and writes
 * live values into the X and Y datums. Release checks the datums and commits; the commit rewrites
 * the values and penalises and corrects wrong ones.
 */
using DG.Tweening;
using GeneralCtrller;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 可拖动的按照约定路线进行操作的可拖动的触发器。
    /// </summary>
    public class CommonHoldableTriggerForPosition : CommonHoldableTrigger
    {
        [Header("约束工作平面")]
        public Transform constraintQuadTransform;

        /// <summary>
        /// World point where the hand ray meets the drag plane on the current frame.
        /// </summary>
        private Vector3 intersectPointBtwRayAndQuad;

        /// <summary>
        /// World point on the quad's local z axis at the grab's local depth; together with
        /// -constraintQuadTransform.forward it defines the drag plane.
        /// </summary>
        private Vector3 offsetPlanePivot;

        [Header("在工作平面上的X方向的约束范围，Min是起始值，Max终点值")]
        public Vector2 limitXMinMaxOnConstraintPlane;//移动的物体本身的起始终点位置。
        [Header("X方向拖动的起点值和终点值折算成专业数据的起点值和终点值")]
        public Vector2 xDatumMinMax;

        [Header("在工作平面上的Y方向的约束范围，Min是起始值，Max终点值")]
        public Vector2 limitYMinMaxOnConstraintPlane;//移动的物体本身的起始终点位置。
        [Header("Y方向拖动的起点值和终点值折算成专业数据的起点值和终点值")]
        public Vector2 yDatumMinMax;

        /// <summary>
        /// The object is moved by the hit point's displacement since the press, so the grab offset
        /// between ray and object is kept.
        /// </summary>
        private Vector3 posWnFuncBtnDown;
        private Vector3 hitPointWnFuncBtnDown;

        [Header("拖动过程中，是否规整成一格一格的，此值为一格的尺寸。")]
        public float snapingValue;
        [Header("拖动的XY方向的位置值分布，对应到专业数据的分布方式，Linear线性分布，Exponential指数分布")]
        public DistributionType distributionType;
        /////////////////////、计算用于对应专业数据取值用到的变量
        private float distributeKAtX;
        private float distributeKAtY;
        /// <summary>
        /// Clamped and snapped quad-local coordinates, used both to place the object and to compute
        /// the datum values.
        /// </summary>
        private float offsetXTempFromPivot;
        private float offsetYTempFromPivot;
        /// <summary>
        /// These start at the datum start values, so a commit before any drag writes those.
        /// </summary>
        private float totalXValue;
        private float totalYValue;
        /////////////////////////

        [Header("该触发器到达目标位置后触发所驱动的实验数据，没有可置空，一般为CommonIntDatum,CommonFloatDatum")]
        public CommonDatum triggerDatumX;
        /// <summary>
        /// Either datum may be null; only the assigned ones are written and checked.
        /// </summary>
        public CommonDatum triggerDatumY;
        [Header("默认为false，设为true时，松开鼠标或扳机时，若数据正确，则自动完成不再询问")]
        public bool autoFinishWhenDatumGetRight;
        [Header("数据不在正确区间内时触发的事件")]
        public UnityEvent datumWrongAction;

        protected override void Awake()
        {
            base.Awake();

            if (distributionType == DistributionType.Exponential10)
            {


                // Exponential: k = ln(end/start) / (limitEnd - limitStart). With a datum of 1..100
                // over a limit of 0..2, k = ln(100)/2 ≈ 2.303.
                distributeKAtX =Mathf.Log(xDatumMinMax.y / xDatumMinMax.x) / (limitXMinMaxOnConstraintPlane.y - limitXMinMaxOnConstraintPlane.x);
                totalXValue =xDatumMinMax.x;
                distributeKAtY = Mathf.Log(yDatumMinMax.y / yDatumMinMax.x) / (limitYMinMaxOnConstraintPlane.y - limitYMinMaxOnConstraintPlane.x);
                totalYValue = yDatumMinMax.x;
            }
            else
            {
                // Linear: k = (datumEnd - datumStart) / (limitEnd - limitStart). With a datum of
                // 10..50 over 0..2, k = 20. The two limit endpoints must differ, or the slope
                // divides by zero.
                distributeKAtX = (xDatumMinMax.y - xDatumMinMax.x) / (limitXMinMaxOnConstraintPlane.y - limitXMinMaxOnConstraintPlane.x);
                totalXValue = xDatumMinMax.x;
                distributeKAtY = (yDatumMinMax.y - yDatumMinMax.x) / (limitYMinMaxOnConstraintPlane.y - limitYMinMaxOnConstraintPlane.x);
                totalYValue = yDatumMinMax.x;
            }

            // After this, the divisions by localScale in the drag divide by 1, unless the scale is
            // changed later.
            constraintQuadTransform.localScale =Vector3.one;
        }

        protected override void OnStartDraggingTrigger(Hand hand)
        {
            IgnoreCols();
            base.OnStartDraggingTrigger(hand);
            if(constraintQuadTransform!=null)
            {
                posWnFuncBtnDown =transform.position;
                hitPointWnFuncBtnDown = hand.HitInfo.point;

                // Only the hit point's local z is kept, so the drag plane is parallel to the quad
                // and passes through the grab point.
                offsetPlanePivot = constraintQuadTransform.TransformPoint(new Vector3(0, 0, constraintQuadTransform.InverseTransformPoint(hand.HitInfo.point).z));
            }
        }


        protected override void OnHoldingTrigger(Hand hand)
        {
            if (constraintQuadTransform != null)
            {
                // The ray direction comes from handRay when it is present, otherwise from the ray
                // root's forward.
                intersectPointBtwRayAndQuad =GeneralUtility.GetIntersectWithLineAndPlane(hand.myRayRootTran.position,hand.handRay!=null?hand.handRay.MyRay.direction: hand.myRayRootTran.forward,-constraintQuadTransform.forward,offsetPlanePivot);
                transform.position = posWnFuncBtnDown + ( intersectPointBtwRayAndQuad - hitPointWnFuncBtnDown);

                Vector3 modifyTargetPoint = constraintQuadTransform.InverseTransformPoint(transform.position);
                modifyTargetPoint = new Vector3(modifyTargetPoint.x, modifyTargetPoint.y, 0);//修正成在平面内，否则拿着移动物体的时候y可以被拉上去伸到上面的xyz坐标轴，不要这种bug

                // Limits are divided by the quad's scale. Min and Max let either endpoint be the
                // larger, so limits (2, 0) clamp the same as (0, 2).
                var minX = Mathf.Min(limitXMinMaxOnConstraintPlane.x, limitXMinMaxOnConstraintPlane.y)/constraintQuadTransform.localScale.x;
                var maxX = Mathf.Max(limitXMinMaxOnConstraintPlane.x, limitXMinMaxOnConstraintPlane.y) / constraintQuadTransform.localScale.x;
                if (modifyTargetPoint.x < minX)
                    modifyTargetPoint = new Vector3(minX, modifyTargetPoint.y, 0);
                if (modifyTargetPoint.x > maxX)
                    modifyTargetPoint = new Vector3(maxX, modifyTargetPoint.y, 0);
                var minY = Mathf.Min(limitYMinMaxOnConstraintPlane.x, limitYMinMaxOnConstraintPlane.y)/constraintQuadTransform.localScale.y;
                var maxY = Mathf.Max(limitYMinMaxOnConstraintPlane.x, limitYMinMaxOnConstraintPlane.y)/constraintQuadTransform.localScale.y;
                if (modifyTargetPoint.y < minY)
                    modifyTargetPoint = new Vector3(modifyTargetPoint.x, minY, 0);
                if (modifyTargetPoint.y >maxY)
                    modifyTargetPoint = new Vector3(modifyTargetPoint.x, maxY, 0);

                // Snapping counts whole steps from the start limit. With start 0, step 0.25 and x
                // 0.6: 0.6/0.25 = 2.4, rounded to 2, giving 0.5. A step of zero or less turns
                // snapping off.
                if(snapingValue>0)
                {
                    offsetXTempFromPivot = limitXMinMaxOnConstraintPlane.x+ Mathf.RoundToInt((modifyTargetPoint.x - limitXMinMaxOnConstraintPlane.x) / snapingValue) * snapingValue;
                    offsetYTempFromPivot = limitYMinMaxOnConstraintPlane.x+Mathf.RoundToInt((modifyTargetPoint.y - limitYMinMaxOnConstraintPlane.x) / snapingValue) * snapingValue;
                }
                else
                {
                    offsetXTempFromPivot = modifyTargetPoint.x;
                    offsetYTempFromPivot = modifyTargetPoint.y;
                }
                
                modifyTargetPoint = new Vector3(offsetXTempFromPivot, offsetYTempFromPivot, 0);
                // The object is placed at the clamped, snapped point, flat on the quad.
                transform.position =constraintQuadTransform.TransformPoint(modifyTargetPoint);

                if (distributionType==DistributionType.Exponential10)
                {
                    // Inverse of the slope from Awake: value = start * e^(offset*k). Continuing
                    // the 1..100 over 0..2 example, offset 1 gives 1 * e^2.303 ≈ 10.
                    totalXValue = xDatumMinMax.x * (Mathf.Exp((offsetXTempFromPivot - limitXMinMaxOnConstraintPlane.x)*distributeKAtX)) ;
                    totalYValue = yDatumMinMax.x * (Mathf.Exp((offsetYTempFromPivot - limitYMinMaxOnConstraintPlane.x)*distributeKAtY));
                }
                else
                {
                    // Linear: with a datum of 10..50 over 0..2 (k = 20), offset 0.5 gives 0.5*20 +
                    // 10 = 20.
                    totalXValue = (offsetXTempFromPivot - limitXMinMaxOnConstraintPlane.x)*distributeKAtX + xDatumMinMax.x;
                    totalYValue = (offsetYTempFromPivot - limitYMinMaxOnConstraintPlane.x)*distributeKAtY + yDatumMinMax.x;
                }

                #region X实验数据的自动赋值
                // Live write during the drag with false as the second argument; the commit in
                // OnExecuteTrigger writes without it. An int datum gets the nearest integer, so
                // 19.6 becomes 20.
                if (triggerDatumX != null&&!triggered)
                {
                    if(triggerDatumX is CommonFloatDatum)
                    {
                        triggerDatumX.SetValue(totalXValue.ToString(),false);
                    }
                    else if (triggerDatumX is CommonIntDatum)
                    {
                        triggerDatumX.SetValue(Mathf.RoundToInt(totalXValue).ToString(), false);
                    }
                    else
                    {
                        Debug.LogWarning("拖拽到目标仅支持驱动CommonFloatDatum和CommonIntDatum类型的数据。");
                    }
                                    }
                #endregion
                #region Y实验数据的自动赋值
                // Same rules as the X datum, applied independently.
                if (triggerDatumY != null && !triggered)
                {
                    if (triggerDatumY is CommonFloatDatum)
                    {
                                            triggerDatumY.SetValue(totalYValue.ToString(), false);
                    }
                    else if (triggerDatumY is CommonIntDatum)
                    {
                                            triggerDatumY.SetValue(Mathf.RoundToInt(totalYValue).ToString(), false);
                    }
                    else
                    {
                        Debug.LogWarning("拖拽到目标仅支持驱动CommonFloatDatum和CommonIntDatum类型的数据。");
                    }
                }
                #endregion

            }
        }
        protected override void OnEndDrag(Hand hand)
        {
            // Colliders are restored and the base release handling runs on every release, before
            // the special condition is checked.
            ActiveCols();
            
			base.OnEndDrag(hand);

            if (JudgeSpecialCondition(hand))
            {
                // With neither datum assigned, a passing check completes at once. Otherwise the
                // dialog is skipped only when every assigned datum is right and
                // autoFinishWhenDatumGetRight is set. A wrong value's confirm raises
                // datumWrongAction first, and cancel does nothing, so the user can drag again.
                if(triggerDatumX!=null||triggerDatumY!=null)
                {
                    // Every assigned axis must be right to take the right-value branch.
                    if((triggerDatumX == null || triggerDatumX.IsRight())&& (triggerDatumY == null || triggerDatumY.IsRight()))
                    {
                        if (autoFinishWhenDatumGetRight)
                        {
                            ExecuteTrigger(hand);
                            // Every completion path follows ExecuteTrigger with
                            // SetTriggerActive(allwaysActive).
                            SetTriggerActive(allwaysActive);
                        }
                        else
                        {
                            MsgWinManager.Instance?.ShowMsg("本步骤需要验证操作的结果数据，确定的话将完成当前步骤并锁定此操作数据，取消的话还可以重新调节。", "确定", () => { ExecuteTrigger(hand); SetTriggerActive(allwaysActive); }, () => { });
                        }
                    }
                    else
                    MsgWinManager.Instance?.ShowMsg("本步骤需要验证操作的结果数据，确定的话将完成当前步骤并锁定此操作数据，取消的话还可以重新调节。", "确定", () => { datumWrongAction?.Invoke();  ExecuteTrigger(hand); SetTriggerActive(allwaysActive); }, () => { });
                }
                else
                {
                    ExecuteTrigger(hand);
                    SetTriggerActive(allwaysActive);
                }
            }
        }

        protected override void OnExecuteTrigger()
        {
			base.OnExecuteTrigger();

			#region X实验数据的自动赋值
			// Commit: rewrites the last computed value. A wrong value plays the error sound and
			// deducts the whole step score, with an optional tip naming the right value (or only
			// the tip when there is no target step), then forces the right value.
			if (triggerDatumX != null&&!triggered)
            {
                if (triggerDatumX is CommonFloatDatum)
                {
                    triggerDatumX.SetValue(totalXValue.ToString());
                }
                else if (triggerDatumX is CommonIntDatum)
                {
                    triggerDatumX.SetValue(Mathf.RoundToInt(totalXValue).ToString());
                }
                else
                {
                    Debug.LogWarning("拖拽到目标仅支持驱动CommonFloatDatum和CommonIntDatum类型的数据。");
                }
                // Checked even when the datum type wasn't written above, so an unsupported type is
                // still judged and corrected.
                if (!triggerDatumX.IsRight())
                {
                    SoundManager.Instance?.PlaySimpleErrorAudioClip();
                    if (targetStep != null)
                        targetStep.MinusOperateScoreOfStepByRatio(1,triggerDatumX.showTipsAfterSettingRightValue? "正确取值应该为： " + triggerDatumX.GetRightValueString() + "，已自动更正以确保后续步骤正常执行": "");
                    else if (triggerDatumX.showTipsAfterSettingRightValue)
                        TipsWinManager.Instance?.ShowTips("正确取值应该为： " + triggerDatumX.GetRightValueString() + "，已自动更正以确保后续步骤正常执行");
                    triggerDatumX.SetRightValue();
                }
            }
            #endregion
            #region Y实验数据的自动赋值
            // Handled independently of X, so when both axes are wrong the full-score deduction is
            // requested twice.
            if (triggerDatumY != null&&!triggered)
            {
                if (triggerDatumY is CommonFloatDatum)
                {
                    triggerDatumY.SetValue(totalYValue.ToString());
                }
                else if (triggerDatumY is CommonIntDatum)
                {
                    triggerDatumY.SetValue(Mathf.RoundToInt(totalYValue).ToString());
                }
                else
                {
                    Debug.LogWarning("拖拽到目标仅支持驱动CommonFloatDatum和CommonIntDatum类型的数据。");
                }
                if (!triggerDatumY.IsRight())
                {
                    SoundManager.Instance?.PlaySimpleErrorAudioClip();
                    if (targetStep != null)
                        targetStep.MinusOperateScoreOfStepByRatio(1, triggerDatumY.showTipsAfterSettingRightValue ? "正确取值应该为： " + triggerDatumY.GetRightValueString() + "，已自动更正以确保后续步骤正常执行" : "");
                    else if (triggerDatumY.showTipsAfterSettingRightValue)
                        TipsWinManager.Instance?.ShowTips("正确取值应该为： " + triggerDatumY.GetRightValueString() + "，已自动更正以确保后续步骤正常执行");
                    triggerDatumY.SetRightValue();
                }
            }
            #endregion
        }

        protected override void OnAutoExecute()
        {
           
            // Auto execution tweens the object over 1 s to the middle of both limit ranges; for
            // example, X 0..2 and Y 0..1 give local (1, 0.5).
            var modifyTargetPoint =new Vector3((limitXMinMaxOnConstraintPlane.x+ limitXMinMaxOnConstraintPlane.y)/2, (limitYMinMaxOnConstraintPlane.x + limitYMinMaxOnConstraintPlane.y) / 2, 0);
            // Divided by the quad's scale in the same way as the drag clamps.
            modifyTargetPoint = new Vector3(modifyTargetPoint.x/constraintQuadTransform.localScale.x, modifyTargetPoint.y/constraintQuadTransform.localScale.y, 0);
            modifyTargetPoint = constraintQuadTransform.TransformPoint(modifyTargetPoint);
            transform.DOMove(modifyTargetPoint, 1);

            // Each assigned datum that isn't triggered is set straight to its right value.
            if (triggerDatumX != null&&!triggered)
            {
                float XValue;
                if (!float.TryParse(triggerDatumX.GetRightValueString(), out XValue))
                    XValue = (limitXMinMaxOnConstraintPlane.x + limitXMinMaxOnConstraintPlane.y) / 2;
                triggerDatumX.SetRightValue();
            }
            if (triggerDatumY != null&&!triggered)
            {
                float YValue;
                if (!float.TryParse(triggerDatumY.GetRightValueString(), out YValue))
                    YValue = (limitYMinMaxOnConstraintPlane.x + limitYMinMaxOnConstraintPlane.y) / 2;
                triggerDatumY.SetRightValue();
            }

        }

    }
}
