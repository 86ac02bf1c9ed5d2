/*
 * Turns the object about the normal of a constraint quad as the hand's ray moves across a plane
 * parallel to that quad. The rotation snaps in fixed steps inside an angle range, and the total
 * angle is mapped, linearly or exponentially, onto a datum value. Awake derives the slope
 * distributeK and the starting value. The start hook fixes the work plane and the first hold
 * vector. Each hold frame adds the signed angle between successive hold vectors and applies whole
 * steps. Release checks the datum and asks for confirmation; execution writes the final value and
 * corrects a wrong one, and auto-execute jumps to the middle of the range.
 */
using GeneralBehaviour;
using GeneralCtrller;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 抓取拆取角度的情况
    /// </summary>
    public class CommonHoldableTriggerForAngle : CommonHoldableTrigger
    {
        #region 生命周期
        protected override void Awake()
        {
            base.Awake();
            // totalOffsetAngle is still 0 here, so the starting value is the one the curve gives
            // for angle 0.
            switch (distributionType)
            {
                case DistributionType.Exponential10:
                    // The exponential curve passes through both datum limits, so both must be
                    // positive. For datum 1..100 over angles 0..90, k = ln(100)/90 ≈ 0.0512, and
                    // angle 45 gives 1·e^2.303 ≈ 10.
                    distributeK = Mathf.Log(limitDatumMinMax.y / limitDatumMinMax.x) / (limitAngleMinMaxAroundNormal.y - limitAngleMinMaxAroundNormal.x);
                    totalValue = limitDatumMinMax.x * Mathf.Exp((totalOffsetAngle - limitAngleMinMaxAroundNormal.x) * distributeK);
                    break;
                case DistributionType.Logarrithmic:
                    // The logarithmic choice uses the linear slope, so the later calculations,
                    // which only special-case Exponential10, stay linear for it too.
                    Debug.LogError("不支持对数型驱动，自动按线性分布走");
                    distributeK = (limitDatumMinMax.y - limitDatumMinMax.x) / (limitAngleMinMaxAroundNormal.y - limitAngleMinMaxAroundNormal.x);
                    totalValue = (totalOffsetAngle - limitAngleMinMaxAroundNormal.x) * distributeK + limitDatumMinMax.x;
                    break;
                default:
                    // Linear case example: datum 0..10 over angles -90..90 gives k = 10/180, so
                    // angle 0 maps to 5.
                    distributeK = (limitDatumMinMax.y - limitDatumMinMax.x) / (limitAngleMinMaxAroundNormal.y - limitAngleMinMaxAroundNormal.x);
                    totalValue = (totalOffsetAngle - limitAngleMinMaxAroundNormal.x) * distributeK + limitDatumMinMax.x;
                    break;
            }
            // With the quad at unit scale, the local z read in OnStartDraggingTrigger is a
            // distance in world units along its forward axis.
            constraintQuadTransform.localScale = Vector3.one;
        }
        #endregion


        #region core member
        [Header("约束工作平面")]
        /// <summary>
        /// 平面的角度补偿不需要专门做，直接在建模阶段设置好即可
        /// </summary>
        public Transform constraintQuadTransform;

        /// <summary>
        /// 射线与约束平面的交点
        /// </summary>
        private Vector3 intersectPointBtwRayAndQuad;
        /// <summary>
        /// 偏移的旋转基准面的法线中心
        /// </summary>
        private Vector3 offsetPlanePivot;
        [Header("绕工作平面的Normal旋转角度的约束范围")]
        public Vector2 limitAngleMinMaxAroundNormal;
        private Vector3 holdPoint;
        /// <summary>
        /// 每帧旋转的角度
        /// </summary>
        private float offsetAngleTemp = 0;
        private float totalOffsetAngle;

        [Header("转动的角度对应到专业数据的分布方式，Linear线性分布，Exponential指数分布， Logarrithmic对数分布")]
        public DistributionType distributionType;
        [Header("旋转角度最小最大值折算成专业数据的最小值和最大值")]
        public Vector2 limitDatumMinMax;
        /// <summary>
        /// 每次旋转，数据变化
        /// </summary>
        private float totalValue = 0;
        private float distributeK;

        [Header("该触发器绑定的数据(CommonFloatDatum或CommonIntDatum)")]
        public CommonDatum triggerDatum;

        [Header("默认为false，设为true时，松开鼠标或扳机时，若数据正确，则自动完成不再询问")]
        public bool autoFinishWhenDatumGetRight = false;

        [Header("转动过程中，每一格的转动角度值")]
        public float snapingAngleValue = 1;
        [Header("数据不在正确区间内时触发的事件")]
        public UnityEvent datumWrongAction;

        override protected void OnStartDraggingTrigger(Hand hand)
        {
            base.IgnoreCols();
            base.OnStartDraggingTrigger(hand);
            if (constraintQuadTransform != null)
            {
                // The pivot keeps the hit point's depth along the quad's local z but zeroes x and
                // y, so the work plane crosses the quad's axis at the depth the hand hit, with
                // normal -forward.
                offsetPlanePivot = constraintQuadTransform.TransformPoint(new Vector3(0, 0, constraintQuadTransform.InverseTransformPoint(hand.HitInfo.point).z));
                // holdPoint is where the hand ray meets that plane, relative to this object's
                // position. The ray uses handRay's direction when there is one and the ray root's
                // forward otherwise.
                holdPoint = GeneralUtility.GetIntersectWithLineAndPlane(hand.myRayRootTran.position, hand.handRay != null ? hand.handRay.MyRay.direction : hand.myRayRootTran.forward, -constraintQuadTransform.forward, offsetPlanePivot) - this.transform.position;
                // Clearing the accumulator makes each new press start from no pending rotation.
                offsetAngleTemp = 0;
            }
        }
        override protected void OnHoldingTrigger(Hand hand)
        {
            if (constraintQuadTransform != null)
            {
                intersectPointBtwRayAndQuad = GeneralUtility.GetIntersectWithLineAndPlane(hand.myRayRootTran.position, hand.handRay != null ? hand.handRay.MyRay.direction : hand.myRayRootTran.forward, -constraintQuadTransform.forward, offsetPlanePivot) - this.transform.position;
                // Vector3.Angle is unsigned (0..180), so the sign comes from whether the cross
                // product of the old vector and the move points along -forward. The result is
                // added to the pending angle.
                offsetAngleTemp += (Vector3.Dot(Vector3.Cross(holdPoint, intersectPointBtwRayAndQuad - holdPoint), -constraintQuadTransform.forward) > 0 ? 1 : -1) * Vector3.Angle(holdPoint, intersectPointBtwRayAndQuad);



                // Moves smaller than one step keep accumulating across frames. A step of zero or
                // less never turns the object.
                if (Mathf.Abs(offsetAngleTemp) > snapingAngleValue)
                {
                    if (snapingAngleValue > 0)
                    {
                        // The angle is rounded to whole steps. For example, with step 5 and 12
                        // degrees built up, the dial turns 10 and keeps 2. A step that would leave
                        // the angle limits is cut off at the limit, and the cut part is dropped
                        // from the leftover.
                        var snapingAngle = Mathf.RoundToInt(offsetAngleTemp / snapingAngleValue) * snapingAngleValue;
                        // Rounding is to the nearest step, so it can overshoot: with step 5 and 13
                        // degrees pending, 15 are applied and -2 stay pending. Clamp example:
                        // limits -90..90, total 88, step 5 gives sum 93, so only 2 degrees are
                        // turned, while the full 5 leave the pending angle.
                        var usefullAngleSum = totalOffsetAngle + snapingAngle;
                        if (usefullAngleSum < limitAngleMinMaxAroundNormal.x)
                        {
                            snapingAngle = limitAngleMinMaxAroundNormal.x - totalOffsetAngle;
                        }
                        else if (usefullAngleSum > limitAngleMinMaxAroundNormal.y)
                        {
                            snapingAngle = limitAngleMinMaxAroundNormal.y - totalOffsetAngle;
                        }

                        offsetAngleTemp -= usefullAngleSum - totalOffsetAngle;
                        // Rotate works in local space by default, so the world axis -forward of
                        // the quad is converted into this object's local space first.
                        this.transform.Rotate(this.transform.InverseTransformDirection(-constraintQuadTransform.forward), snapingAngle);

                        totalOffsetAngle += snapingAngle;

                        // The value is always recomputed from the total angle rather than from the
                        // step, so rounding does not build up in it.
                        switch (distributionType)
                        {
                            case DistributionType.Exponential10:
                                totalValue = limitDatumMinMax.x * Mathf.Exp((totalOffsetAngle - limitAngleMinMaxAroundNormal.x) * distributeK);
                                break;
                            default:
                                totalValue = limitDatumMinMax.x + (totalOffsetAngle - limitAngleMinMaxAroundNormal.x) * distributeK;
                                break;
                        }

                        // While dragging, the datum follows the dial only before the trigger has
                        // fired. An int datum gets the rounded value, so 4.6 becomes "5".
                        if (triggerDatum != null && triggered == false)
                        {
                            if (triggerDatum is CommonFloatDatum)
                            {
                                triggerDatum.SetValue(totalValue.ToString(), false);
                            }
                            else if (triggerDatum is CommonIntDatum)
                            {
                                triggerDatum.SetValue(Mathf.RoundToInt(totalValue).ToString(), false);
                            }
                            else
                            {
                                Debug.LogWarning("拖拽到目标仅支持驱动CommonFloatDatum和CommonIntDatum类型的数据。");
                            }
                        }
                    }
                }

                // The reference moves every frame, even without a snap, so each frame measures
                // only the new motion.
                holdPoint = intersectPointBtwRayAndQuad;
            }
        }

        override protected void OnEndDrag(Hand hand)
        {
            // Colliders ignored at press start are restored before any completion logic runs.
            base.ActiveCols();
            base.OnEndDrag(hand);

            if (JudgeSpecialCondition(hand))
            {


                // With no datum the trigger completes right away. A right datum completes at once
                // only with autoFinishWhenDatumGetRight; otherwise a confirm dialog decides.
                // Cancel does nothing, so the user can keep turning.
                if (triggerDatum != null)
                {
                    if (triggerDatum.IsRight())
                    {
                        if (autoFinishWhenDatumGetRight == true)
                        {
                            ExecuteTrigger(hand);
                            SetTriggerActive(allwaysActive);
                        }
                        else
                        {
                            MsgWinManager.Instance?.ShowMsg("本步骤需要验证操作的结果数据，确定的话将完成当前步骤并锁定此操作数据，取消的话还可以重新调节。", "确定",
                            () =>
                            {
                                ExecuteTrigger(hand);
                                SetTriggerActive(allwaysActive);
                            },
                            () => { });
                        }
                    }
                    else
                    {
                        // A wrong datum always asks first, and confirming fires datumWrongAction
                        // before execution; without a MsgWinManager instance nothing completes.
                        MsgWinManager.Instance?.ShowMsg("本步骤需要验证操作的结果数据，确定的话将完成当前步骤并锁定此操作数据，取消的话还可以重新调节。", "确定",
                        () =>
                        {
                            datumWrongAction?.Invoke();
                            ExecuteTrigger(hand);
                            SetTriggerActive(allwaysActive);
                        },
                        () => { });
                    }
                }
                else
                {
                    ExecuteTrigger(hand);
                    SetTriggerActive(allwaysActive);
                }
            }
        }

        override protected void OnExecuteTrigger()
        {
            base.OnExecuteTrigger();

            // The final value is written here through the one-argument SetValue, unlike the
            // two-argument call used while dragging.
            if (triggerDatum != null && triggered == false)
            {

                if (triggerDatum is CommonFloatDatum)
                {
                    triggerDatum.SetValue(totalValue.ToString());
                }
                else if (triggerDatum is CommonIntDatum)
                {
                    triggerDatum.SetValue(Mathf.RoundToInt(totalValue).ToString());
                }
                else
                {
                    Debug.LogWarning("拖拽到目标仅支持驱动CommonFloatDatum和CommonIntDatum类型的数据。");
                }

                // A wrong value costs the whole step score (ratio 1), and the right value is shown
                // only when showTipsAfterSettingRightValue is set. The datum is then forced to its
                // right value.
                if (!triggerDatum.IsRight())
                {
                    SoundManager.Instance?.PlaySimpleErrorAudioClip();
                    if (targetStep != null)
                    {
                        targetStep.MinusOperateScoreOfStepByRatio(1, triggerDatum.showTipsAfterSettingRightValue ? "正确取值应该为： " + triggerDatum.GetRightValueString() + "，已自动更正以确保后续步骤正常执行" : "");
                    }
                    else
                    {
                        if (triggerDatum.showTipsAfterSettingRightValue)
                        {
                            TipsWinManager.Instance?.ShowTips("正确取值应该为： " + triggerDatum.GetRightValueString() + "，已自动更正以确保后续步骤正常执行");
                        }
                    }
                    triggerDatum.SetRightValue();
                }
            }
        }

        protected override void OnAutoExecute()
        {
            // Auto-execute turns from the current angle to the middle of the angle range, about the
            // same local axis as the hold code. The datum is set directly to the right value, not
            // from the angle.
            var totalOffsetAngle_new = (limitAngleMinMaxAroundNormal.x + limitAngleMinMaxAroundNormal.y) / 2;
            // Example: range -30..90 has middle 30; from a current total of 10 the object turns 20
            // degrees.
            var offsetAngle = totalOffsetAngle_new - totalOffsetAngle;
            this.transform.Rotate(this.transform.InverseTransformDirection(-constraintQuadTransform.forward), offsetAngle);
            totalOffsetAngle += offsetAngle;

            switch (distributionType)
            {
                case DistributionType.Exponential10:
                    totalValue = limitDatumMinMax.x * Mathf.Exp((totalOffsetAngle - limitAngleMinMaxAroundNormal.x) * distributeK);
                    break;
                default:
                    totalValue = (totalOffsetAngle - limitAngleMinMaxAroundNormal.x) * distributeK + limitDatumMinMax.x;
                    break;
            }

            if (triggerDatum != null && triggered == false)
            {
                triggerDatum.SetRightValue();
            }
        }
        #endregion

    }

}
