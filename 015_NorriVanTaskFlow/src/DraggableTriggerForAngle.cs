/*
 * Turns a drag of the hand's ray into a snapped rotation of this object about the normal of a
 * constraint plane, and maps the accumulated angle to a datum value. OnStartDraggingTrigger fixes
 * a working plane and the first hit vector. OnHoldingTrigger then adds each frame's signed angle,
 * rotates in whole snap steps within the angle limits and writes a provisional value. OnEndDrag
 * decides, directly or through a confirmation dialog, whether to call ExecuteTrigger, and
 * OnExecuteTrigger commits the value, penalises a wrong one and replaces it with the right value.
 * totalOffsetAngle and totalValue persist across drags, so each drag continues from the last
 * angle.
 */
using DG.Tweening;
using GeneralBehaviour;
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 通过角度饼拖动进行产生任务反馈的触发器
    /// </summary>
    public class DraggableTriggerForAngle : DraggableTrigger
    {

        [Header("约束工作平面")]
        public Transform constraintQuadTransform;

        /// <summary>
        /// Where the hand ray meets the working plane in the current frame, in world space.
        /// </summary>
        private Vector3 intersectPointBtwRayAndQuad;
        /// <summary>
        /// World point on the quad's local z axis at the depth of the first hit, so the working
        /// plane is parallel to the quad and passes through where the drag began.
        /// </summary>
        private Vector3 offsetPlanePivot;

        [Header("绕工作平面的Normal旋转角度的约束范围")]
        public Vector2 limitAngleMinMaxAroundNormal; //旋转角度的取值范围

        private Vector3 holdPoint; // 一开始按下的时候的射线和目标平面交叉的位置
        private float offsetAngleTemp;   // 一开始按下扳机并不松开期间的临时转动量
        private float totalOffsetAngle; // 旋转总角度

        //角度转换为实验指标
        [Header("转动的角度对应到专业数据的分布方式，Linear线性分布，Exponential指数分布， Logarrithmic对数分布")]
        public DistributionType distributionType;
        /// <summary>
        /// 拖动最小最大值，各个实验所需要折算角度值
        /// </summary>
        [Header("旋转角度最小最大值折算成专业数据的最小值和最大值")]
        public Vector2 limitDatumMinMax;

        /// <summary>
        /// 当前总数据值
        /// </summary>
        private float totalValue;

        /// <summary>
        /// 拖动角度和数据的系数
        /// </summary>
        private float distributeK;

        [Header("转动过程中，每一格的转动角度值")]
        public float snapingAngleValue = 1f;

        [Header("该触发器到达目标位置后触发所驱动的实验数据，没有可置空，一般为TaskBoolDatum")]
        public TaskDatum triggerDatum;

        [Header("默认为false，设为true时，松开鼠标或扳机时，若数据正确，则自动完成不再询问")]
        public bool autoFinishWhenDatumGetRight;

        [Header("数据不在正确区间内时触发的事件"),]
        public UnityEngine.Events.UnityEvent datumWrongAction;



        /// <summary>
        /// Precomputes the slope distributeK and the datum at the current totalOffsetAngle, which
        /// is 0 on first load; the result equals limitDatumMinMax.x only when the lower angle limit
        /// is 0.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            //初始化初始值 
            switch (distributionType)
            {
                case DistributionType.Exponential10:

                    // Exponential mapping: value = min * e^((angle - angleMin) * k) with k =
                    // ln(max/min) / (angleMax - angleMin), so the datum reaches max at angleMax.
                    // Example: data 1..100 over 0..90 degrees give k ≈ 0.0512 and 10 at 45
                    // degrees. Needs both data limits nonzero with the same sign, and distinct
                    // angle limits.
                    distributeK = Mathf.Log(limitDatumMinMax.y / limitDatumMinMax.x) / (limitAngleMinMaxAroundNormal.y - limitAngleMinMaxAroundNormal.x);
                    totalValue = limitDatumMinMax.x * Mathf.Exp((totalOffsetAngle - limitAngleMinMaxAroundNormal.x) * distributeK);
                    break;
                case DistributionType.Logarrithmic:
                    // The logarithmic option is reported as an error and then handled exactly like
                    // linear.
                    Debug.LogError("不支持对数型驱动，自动按线性分布走");
                    distributeK = (limitDatumMinMax.y - limitDatumMinMax.x) / (limitAngleMinMaxAroundNormal.y - limitAngleMinMaxAroundNormal.x);
                    totalValue = (totalOffsetAngle - limitAngleMinMaxAroundNormal.x) * distributeK + limitDatumMinMax.x;
                    break;

                default:
                    // Linear mapping: data 0..10 over -90..90 degrees give k = 10/180, so angle 0
                    // maps to 5.
                    distributeK = (limitDatumMinMax.y - limitDatumMinMax.x) / (limitAngleMinMaxAroundNormal.y - limitAngleMinMaxAroundNormal.x);
                    totalValue = (totalOffsetAngle - limitAngleMinMaxAroundNormal.x) * distributeK + limitDatumMinMax.x;
                    break;
            }
        }

        // 开始触发
        protected override void OnStartDraggingTrigger(Hand hand)
        {
            // IgnoreCols here is paired with ActiveCols in OnEndDrag.
            IgnoreCols();
            base.OnStartDraggingTrigger(hand);
            if (constraintQuadTransform != null)
            {
                offsetPlanePivot = constraintQuadTransform.TransformPoint(new Vector3(0, 0, constraintQuadTransform.InverseTransformPoint(hand.HitInfo.point).z));
                // Reference vector from the object's position to where the ray first meets the
                // working plane; it falls back to the ray root's forward when the hand has no
                // handRay, matching OnHoldingTrigger.
                holdPoint = GeneralUtility.GetIntersectWithLineAndPlane(hand.myRayRootTran.position, hand.handRay != null ? hand.handRay.MyRay.direction : hand.myRayRootTran.forward, -constraintQuadTransform.forward, offsetPlanePivot);
                holdPoint -= transform.position;
                // Sub-step rotation left over from an earlier drag is discarded.
                offsetAngleTemp = 0;
            }
        }

        /// <summary>
        /// 触发过程中
        /// </summary>
        /// <param name="hand"></param>
        protected override void OnHoldingTrigger(Hand hand)
        {
            if (constraintQuadTransform != null)
            {
                intersectPointBtwRayAndQuad = GeneralUtility.GetIntersectWithLineAndPlane(hand.myRayRootTran.position, hand.handRay != null ? hand.handRay.MyRay.direction : hand.myRayRootTran.forward, -constraintQuadTransform.forward, offsetPlanePivot);
                Vector3 newHoldPoint = intersectPointBtwRayAndQuad - transform.position;
                // Adds the angle between last frame's vector and this frame's, signed by whether
                // the motion turns around -forward (cross product dotted with the normal).
                // Vector3.Angle never exceeds 180 degrees, so measuring frame to frame lets one
                // drag accumulate more than a half turn.
                offsetAngleTemp += (Vector3.Dot(Vector3.Cross(holdPoint, newHoldPoint - holdPoint), -constraintQuadTransform.forward) > 0 ? 1 : -1) * Vector3.Angle(holdPoint, newHoldPoint);
                // Rotation is applied only once the accumulated amount passes one snap step; a
                // step of 0 or less means no rotation happens.
                if (Mathf.Abs(offsetAngleTemp) > snapingAngleValue && snapingAngleValue > 0)
                {
                    // Rounds to whole steps: with step 5, an accumulated 7.3 gives 5.
                    float totalRotatedAngle = Mathf.RoundToInt(offsetAngleTemp / snapingAngleValue) * snapingAngleValue;

                    var tempTotalOffsetAngle = totalOffsetAngle + totalRotatedAngle;
                    // Clamps the step so totalOffsetAngle stays inside the limits: with limits
                    // 0..90, total 88 and step 5, only 2 degrees are turned.
                    if (tempTotalOffsetAngle < limitAngleMinMaxAroundNormal.x)
                    {
                        totalRotatedAngle = limitAngleMinMaxAroundNormal.x - totalOffsetAngle;
                    }
                    else if (tempTotalOffsetAngle > limitAngleMinMaxAroundNormal.y)
                    {
                        totalRotatedAngle = limitAngleMinMaxAroundNormal.y - totalOffsetAngle;
                    }


                    // Removes the snapped amount, taken before clamping, from the pending
                    // remainder; in the example 7.3 leaves 2.3.
                    offsetAngleTemp -= tempTotalOffsetAngle - totalOffsetAngle;
                    // Rotates about the plane normal in world space, around the object's own
                    // pivot.
                    transform.Rotate(-constraintQuadTransform.forward, totalRotatedAngle, Space.World);

                    totalOffsetAngle += totalRotatedAngle;


                    // Same mapping as in Awake, evaluated at the new total angle.
                    if (distributionType == DistributionType.Exponential10)
                    {
                        totalValue = limitDatumMinMax.x * Mathf.Exp((totalOffsetAngle - limitAngleMinMaxAroundNormal.x) * distributeK);
                    }
                    else
                    {
                        totalValue = limitDatumMinMax.x + (totalOffsetAngle - limitAngleMinMaxAroundNormal.x) * distributeK;
                    }

                    // While not yet triggered, the datum is updated live with false as SetValue's
                    // second argument; int data receive the rounded value.
                    if (triggerDatum != null && (!triggered))
                    {
                        if (triggerDatum is TaskFloatDatum)
                        {
                            triggerDatum.SetValue(totalValue.ToString(), false);
                        }
                        else if (triggerDatum is TaskIntDatum)
                        {
                            triggerDatum.SetValue(Mathf.RoundToInt(totalValue).ToString(), false);
                        }
                        else
                        {
                            Debug.LogWarning("拖拽到目标仅支持驱动TaskFloatDatum和TaskIntDatum类型的数据。");
                        }
                    }

                }

                // The next frame measures from here, keeping each increment small.
                holdPoint = newHoldPoint;
            }
        }

        // 完成拖拽
        protected override void OnEndDrag(Hand hand)
        {
            ActiveCols();
            base.OnEndDrag(hand);

            // Release leads to execution only when JudgeSpecialCondition passes; otherwise the
            // drag ends and the angle stays where it is.
            if (JudgeSpecialCondition(hand))
            {
                if (triggerDatum != null)
                {
                    //如果自动结束开关打开并且数据正确，则直接执行下一步
                    if (triggerDatum.IsRight())
                    {
                        // A right value either executes at once or asks for confirmation first.
                        if (autoFinishWhenDatumGetRight)
                        {
                            ExecuteTrigger(hand);
                            SetTriggerActive(allwaysActive);
                        }
                        else
                        {
                            // The cancel callback is empty, so nothing is executed.
                            MsgWinManager.Instance?.ShowMsg("本步骤需要验证操作的结果数据，确定的话将完成当前步骤并锁定此操作数据，取消的话还可以重新调节。", "确定", () =>
                            {
                                ExecuteTrigger(hand);
                                SetTriggerActive(allwaysActive);
                            }, () => { });
                        }
                    }
                    else
                    {
                        // A wrong value is also committed on confirmation, after datumWrongAction
                        // runs; OnExecuteTrigger then penalises and corrects it.
                        MsgWinManager.Instance?.ShowMsg("本步骤需要验证操作的结果数据，确定的话将完成当前步骤并锁定此操作数据，取消的话还可以重新调节。", "确定", () =>
                        {
                            datumWrongAction?.Invoke();
                            ExecuteTrigger(hand);
                            SetTriggerActive(allwaysActive);
                        }, () => { });
                    }
                }
                else
                {
                    // With no datum, release alone completes the step.
                    ExecuteTrigger(hand);
                    SetTriggerActive(allwaysActive);
                }//对于数据为空的拖拽触发器转到下一步就确定
            }                
        }


        /// <summary>
        /// 触发后执行
        /// </summary>
        protected override void OnExecuteTrigger()
        {
            base.OnExecuteTrigger();
            if (triggerDatum != null)
            {
                if (triggerDatum is TaskFloatDatum)
                {
                    // The final write uses the one-argument SetValue, unlike the live updates
                    // while dragging.
                    triggerDatum.SetValue(totalValue.ToString());
                }
                else if (triggerDatum is TaskIntDatum)
                {
                    triggerDatum.SetValue(Mathf.RoundToInt(totalValue).ToString());
                }
                else
                {
                    Debug.LogWarning("拖拽到目标仅支持驱动CommonFloatDatum和CommonIntDatum类型的数据。");
                }

                // A wrong committed value plays the error sound. It then deducts the step score by
                // ratio 1 through targetStep with an optional hint, or shows the hint as a tip
                // when there is no step. Finally it is replaced by the right value so later steps
                // work with correct data.
                if(!triggerDatum.IsRight())
                {
                    SoundManager.Instance?.PlaySimpleErrorAudioClip();
                    if (targetStep != null)
                    {
                        targetStep.MinusOperateScoreOfStepByRatio(1f, triggerDatum.showTipsAfterSettingRightValue ? "正确取值应该为： " + triggerDatum.GetRightValueString() + "，已自动更正以确保后续步骤正常执行" : "");
                    }
                    else
                    {
                        if (triggerDatum.showTipsAfterSettingRightValue)
                            TipsWinManager.Instance?.ShowTips("正确取值应该为： " + triggerDatum.GetRightValueString() + "，已自动更正以确保后续步骤正常执行", 0f);
                    }

                    triggerDatum.SetRightValue();
                }
            }
        }

        /// <summary>
        /// 自动执行，由TaskStep中的“自动执行”按钮出发，模拟按下此按钮的全部流程，相当于静默实现。
        /// </summary>
        protected override void OnAutoExecute()
        {
            //按比例直接旋转到旋转中间位置
            var totalRotatedAngle = (limitAngleMinMaxAroundNormal.x+ limitAngleMinMaxAroundNormal.y) / 2 - limitAngleMinMaxAroundNormal.x;
            // Turns by half the angle range from the current pose: limits 0..90 give 45 degrees,
            // which lands in the middle only when starting at the lower limit. Requires
            // constraintQuadTransform to be assigned.
            transform.Rotate(-constraintQuadTransform.forward, totalRotatedAngle, Space.World);

            totalOffsetAngle += totalRotatedAngle;


            if (distributionType == DistributionType.Exponential10)
            {
                totalValue = limitDatumMinMax.x * Mathf.Exp((totalOffsetAngle - limitAngleMinMaxAroundNormal.x) * distributeK);
            }
            else
            {
                totalValue = (totalOffsetAngle - limitAngleMinMaxAroundNormal.x) * distributeK + limitDatumMinMax.x;
            }

            if (triggerDatum != null && (!triggered))
            {
                // The datum is set to its right value directly, not to totalValue.
                triggerDatum.SetRightValue();
            }
        }
    }
}
