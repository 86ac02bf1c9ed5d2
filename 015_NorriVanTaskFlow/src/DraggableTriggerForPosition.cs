/*
 * Moves this object across a constraint plane by following where the hand ray meets a working
 * plane, clamps and snaps its position in the plane's X and Y, and maps each axis to its own
 * datum. OnStartDraggingTrigger records the object's position, the hit point and the working
 * plane. OnHoldingTrigger applies the ray's displacement since then, clamps, snaps, puts the
 * object back on the quad and writes provisional X and Y values. OnEndDrag checks both data and
 * executes directly or after a confirmation dialog, and OnExecuteTrigger commits each datum on its
 * own, penalising and correcting a wrong one. Limits are in the quad's local coordinates times its
 * localScale, and the .x of each limit pair is the start that maps to the datum's .x.
 */
using DG.Tweening;
using GeneralBehaviour;
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 通过位置拖动（3D提拉）产生任务反馈的触发器
    /// </summary>
    public class DraggableTriggerForPosition : DraggableTrigger
    {

        [Header("约束工作平面")]
        public Transform constraintQuadTransform;

        /// <summary>
        /// Current frame's point where the hand ray meets the working plane.
        /// </summary>
        private Vector3 intersectPointBtwRayAndQuad;

        /// <summary>
        /// Point on the quad's local z axis at the first hit's depth; the working plane through it
        /// is parallel to the quad.
        /// </summary>
        private Vector3 offsetPlanePivot;

        [Header("在工作平面上的X方向的约束范围，Min是起始值，Max终点值")]
        public Vector2 limitXMinMaxOnConstraintPlane;

        [Header("X方向拖动的起点值和终点值折算成专业数据的起点值和终点值")]
        public Vector2 xDatumMinMax;

        [Header("在工作平面上的Y方向的约束范围，Min是起始值，Max终点值")]
        public Vector2 limitYMinMaxOnConstraintPlane;

        [Header("Y方向拖动的起点值和终点值折算成专业数据的起点值和终点值")]
        public Vector2 yDatumMinMax;

        /// <summary>
        /// Object position and ray hit point when the drag started. Each frame's position is the
        /// start position plus the ray's displacement since then, so the object does not jump to
        /// the ray.
        /// </summary>
        private Vector3 posWnFuncBtnDown;
        private Vector3 hitPointWnFuncBtnDown;

        [Header("拖动的XY方向的位置值分布，对应到专业数据的分布方式，Linear线性分布，Exponential指数分布")]
        public DistributionType distributionType;

        [Header("拖动过程中，是否规整成一格一格的，此值为一格的尺寸。")]
        public float snapingValue = 0.1f;

        /// <summary>
        /// Slope per axis from limit units to datum units, fixed in Awake.
        /// </summary>
        private float distributeKAtX;
        private float distributeKAtY;
        /// <summary>
        /// Clamped, snapped position along each axis in limit units; the data are computed from
        /// these.
        /// </summary>
        private float offsetXTempFromPivot; // 临时偏移量
        private float offsetYTempFromPivot; // 临时偏移量
        /// <summary>
        /// Current datum value per axis; it starts at the datum's start value.
        /// </summary>
        private float totalXValue;
        private float totalYValue;

        [Header("该触发器到达目标位置后触发所驱动的实验数据，没有可置空，一般为CommonIntDatum,CommonFloatDatum")]
        public TaskDatum triggerDatumX;
        /// <summary>
        /// Receives the Y-axis value; either datum may be left null.
        /// </summary>
        public TaskDatum triggerDatumY;

        [Header("默认为false，设为true时，松开鼠标或扳机时，若数据正确，则自动完成不再询问")]
        public bool autoFinishWhenDatumGetRight;

        [Header("数据不在正确区间内时触发的事件"), ]
        public UnityEngine.Events.UnityEvent datumWrongAction;


        /// <summary>
        /// Precomputes both slopes and starts both values at their datum start values, regardless
        /// of where the object sits.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            //初始化初始值
            if (distributionType == DistributionType.Exponential10)
            {
                // Exponential: value = start * e^((pos - limitStart) * k); data 1..100 over limits
                // 0..2 give k = ln(100)/2 and 10 at 1. Both datum ends must be nonzero and share a
                // sign.
                distributeKAtX = Mathf.Log(xDatumMinMax.y / xDatumMinMax.x) / (limitXMinMaxOnConstraintPlane.y - limitXMinMaxOnConstraintPlane.x);
                totalXValue = xDatumMinMax.x;
                distributeKAtY = Mathf.Log(yDatumMinMax.y / yDatumMinMax.x) / (limitYMinMaxOnConstraintPlane.y - limitYMinMaxOnConstraintPlane.x);
                totalYValue = yDatumMinMax.x;
            }
            else
            {
                // Linear: data 0..50 over 0..0.5 give k = 100, so 0.2 maps to 20. Reversed limits
                // flip the slope: limits 2..0 with data 0..10 give k = -5 and 7.5 at 0.5.
                distributeKAtX = (xDatumMinMax.y - xDatumMinMax.x) / (limitXMinMaxOnConstraintPlane.y - limitXMinMaxOnConstraintPlane.x);
                totalXValue = xDatumMinMax.x;
                distributeKAtY = (yDatumMinMax.y - yDatumMinMax.x) / (limitYMinMaxOnConstraintPlane.y - limitYMinMaxOnConstraintPlane.x);
                totalYValue = yDatumMinMax.x;
            }
        }

        // 开始触发
        protected override void OnStartDraggingTrigger(Hand hand)
        {
            // IgnoreCols is paired with ActiveCols in OnEndDrag.
            IgnoreCols();
            base.OnStartDraggingTrigger(hand);
            if (constraintQuadTransform != null)
            {
                posWnFuncBtnDown = transform.position;
                hitPointWnFuncBtnDown = hand.HitInfo.point;
                offsetPlanePivot = constraintQuadTransform.TransformPoint(new Vector3(0, 0, constraintQuadTransform.InverseTransformPoint(hand.HitInfo.point).z));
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
                // Applies the ray's movement on the working plane since the drag started.
                transform.position = posWnFuncBtnDown + (intersectPointBtwRayAndQuad - hitPointWnFuncBtnDown);
                // Converts to the quad's local frame and drops depth, so clamping works in the
                // plane's own X and Y.
                Vector3 worldOffsetPos = constraintQuadTransform.InverseTransformPoint(transform.position);
                worldOffsetPos = new Vector3(worldOffsetPos.x, worldOffsetPos.y, 0);
                // Min and Max accept limits given in either order, and dividing by localScale
                // turns them into local units. Example: limits 0..2 with scale x 4 give 0..0.5
                // locally, so a local 0.6 is clamped to 0.5.
                float minX = Mathf.Min(limitXMinMaxOnConstraintPlane.x, limitXMinMaxOnConstraintPlane.y) / constraintQuadTransform.localScale.x;
                float maxX = Mathf.Max(limitXMinMaxOnConstraintPlane.x, limitXMinMaxOnConstraintPlane.y) / constraintQuadTransform.localScale.x;
                if (worldOffsetPos.x < minX) worldOffsetPos = new Vector3(minX, worldOffsetPos.y, 0);
                if (worldOffsetPos.x > maxX) worldOffsetPos = new Vector3(maxX, worldOffsetPos.y, 0);

                float minY = Mathf.Min(limitYMinMaxOnConstraintPlane.x, limitYMinMaxOnConstraintPlane.y) / constraintQuadTransform.localScale.y;
                float maxY = Mathf.Max(limitYMinMaxOnConstraintPlane.x, limitYMinMaxOnConstraintPlane.y) / constraintQuadTransform.localScale.y;
                if (worldOffsetPos.y < minY) worldOffsetPos = new Vector3(worldOffsetPos.x, minY, 0);
                if (worldOffsetPos.y > maxY) worldOffsetPos = new Vector3(worldOffsetPos.x, maxY, 0);
                // Back to limit units: the clamped 0.5 times 4 is 2.
                worldOffsetPos = new Vector3(worldOffsetPos.x * constraintQuadTransform.localScale.x, worldOffsetPos.y * constraintQuadTransform.localScale.y, 0);

                // A snap size of 0 or less leaves the position unsnapped.
                if (snapingValue > 0)
                {
                    // Snapping is anchored at the start value, not at zero. Example: start 0.05
                    // and step 0.1 turn 0.23 into 0.25. The snapped value is in the same units as
                    // the limits and is divided by scale again when written back.
                    offsetXTempFromPivot = limitXMinMaxOnConstraintPlane.x + Mathf.RoundToInt((worldOffsetPos.x - limitXMinMaxOnConstraintPlane.x) / snapingValue) * snapingValue;
                    // Y snapping uses the same step size, anchored at the Y start limit.
                    offsetYTempFromPivot = limitYMinMaxOnConstraintPlane.x + Mathf.RoundToInt((worldOffsetPos.y - limitYMinMaxOnConstraintPlane.x) / snapingValue) * snapingValue; ;
                }
                else
                {
                    offsetXTempFromPivot = worldOffsetPos.x;
                    offsetYTempFromPivot = worldOffsetPos.y;
                }

                // Returns to local units and places the object at local z 0, that is, onto the
                // quad's own plane rather than the working plane.
                worldOffsetPos = new Vector3(offsetXTempFromPivot / constraintQuadTransform.localScale.x, offsetYTempFromPivot / constraintQuadTransform.localScale.y, 0);
                transform.position = constraintQuadTransform.TransformPoint(worldOffsetPos);
                // Maps the snapped positions with the slopes from Awake.
                if (distributionType == DistributionType.Exponential10)
                {
                    totalXValue = xDatumMinMax.x * Mathf.Exp((offsetXTempFromPivot - limitXMinMaxOnConstraintPlane.x) * distributeKAtX);
                    totalYValue = yDatumMinMax.x * Mathf.Exp((offsetYTempFromPivot - limitYMinMaxOnConstraintPlane.x) * distributeKAtY);
                }
                else
                {
                    totalXValue = (offsetXTempFromPivot - limitXMinMaxOnConstraintPlane.x) * distributeKAtX + xDatumMinMax.x;
                    totalYValue = (offsetYTempFromPivot - limitYMinMaxOnConstraintPlane.x) * distributeKAtY + yDatumMinMax.x;
                }

                // Live update while not triggered, with false as SetValue's second argument; int
                // data receive the rounded value, and other types only log a warning.
                if (triggerDatumX != null && (!triggered))
                {
                    if (triggerDatumX is TaskFloatDatum)
                    {
                        triggerDatumX.SetValue(totalXValue.ToString(), false);
                    }
                    else if (triggerDatumX is TaskIntDatum)
                    {
                        triggerDatumX.SetValue(Mathf.RoundToInt(totalXValue).ToString(), false);
                    }
                    else
                    {
                        Debug.LogWarning("拖拽到目标仅支持驱动CommonFloatDatum和CommonIntDatum类型的数据。");
                    }
                }

                // The Y datum is updated the same way, independently of X.
                if (triggerDatumY != null && (!triggered))
                {
                    if (triggerDatumY is TaskFloatDatum)
                    {
                        triggerDatumY.SetValue(totalYValue.ToString(), false);
                    }
                    else if (triggerDatumY is TaskIntDatum)
                    {
                        triggerDatumY.SetValue(Mathf.RoundToInt(totalYValue).ToString(), false);
                    }
                    else
                    {
                        Debug.LogWarning("拖拽到目标仅支持驱动CommonFloatDatum和CommonIntDatum类型的数据。");
                    }
                }
            }
        }

        // 完成拖拽
        protected override void OnEndDrag(Hand hand)
        {
            ActiveCols();
            base.OnEndDrag(hand);

            // Only a release that passes JudgeSpecialCondition can complete the step.
            if (JudgeSpecialCondition(hand))
            {
                // A null datum counts as right, so with one datum assigned only that one is
                // checked.
                if (triggerDatumX != null || triggerDatumY != null)
                {
                    // 如果自动结束开关打开并且数据正确，则直接执行下一步
                    if ((triggerDatumX == null || triggerDatumX.IsRight()) && (triggerDatumY == null || triggerDatumY.IsRight()))
                    {
                        if (autoFinishWhenDatumGetRight)
                        {
                            ExecuteTrigger(hand);
                            SetTriggerActive(allwaysActive);
                        }
                        else
                        {
                            // Cancel runs an empty callback, so nothing is committed.
                            MsgWinManager.Instance?.ShowMsg("本步骤需要验证操作的结果数据，确定的话将完成当前步骤并锁定此操作数据，取消的话还可以重新调节。", "确定", () =>
                            {
                                ExecuteTrigger(hand);
                                SetTriggerActive(allwaysActive);
                            }, () => { });
                        }
                    }
                    else
                    {
                        // Confirming with a wrong value runs datumWrongAction and still executes;
                        // OnExecuteTrigger then penalises and corrects.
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
                    // With neither datum set, release alone completes the step.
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
            // Each datum is committed and judged on its own, only while not yet triggered; a wrong
            // X and a wrong Y each deduct score separately.
            if (triggerDatumX != null && (!triggered))
            {
                if (triggerDatumX is TaskFloatDatum)
                {
                    triggerDatumX.SetValue(totalXValue.ToString());
                }
                else if (triggerDatumX is TaskIntDatum)
                {
                    triggerDatumX.SetValue(Mathf.RoundToInt(totalXValue).ToString());
                }
                else
                {
                    Debug.LogWarning("拖拽到目标仅支持驱动CommonFloatDatum和CommonIntDatum类型的数据。");
                }
                // A wrong value plays the error sound. It then deducts the score through
                // targetStep with an optional hint, or shows the hint as a tip otherwise, and is
                // overwritten with the right value so later steps see correct data.
                if (!triggerDatumX.IsRight())
                {
                    SoundManager.Instance?.PlaySimpleErrorAudioClip();
                    if (targetStep != null)
                    {
                        targetStep.MinusOperateScoreOfStepByRatio(1f, triggerDatumX.showTipsAfterSettingRightValue ? "正确取值应该为： " + triggerDatumX.GetRightValueString() + "，已自动更正以确保后续步骤正常执行" : "");
                    }
                    else
                    {
                        if (triggerDatumX.showTipsAfterSettingRightValue)
                            TipsWinManager.Instance?.ShowTips("正确取值应该为： " + triggerDatumX.GetRightValueString() + "，已自动更正以确保后续步骤正常执行", 0f);
                    }

                    triggerDatumX.SetRightValue();
                }
                    

            }

            if (triggerDatumY != null && (!triggered))
            {
                if (triggerDatumY is TaskFloatDatum)
                {
                    triggerDatumY.SetValue(totalYValue.ToString());
                }
                else if (triggerDatumY is TaskIntDatum)
                {
                    triggerDatumY.SetValue(Mathf.RoundToInt(totalYValue).ToString());
                }
                else
                {
                    Debug.LogWarning("拖拽到目标仅支持驱动CommonFloatDatum和CommonIntDatum类型的数据。");
                }
                // Same handling for Y.
                if (!triggerDatumY.IsRight())
                {
                    SoundManager.Instance?.PlaySimpleErrorAudioClip();
                    if (targetStep != null)
                    {
                        targetStep.MinusOperateScoreOfStepByRatio(1f, triggerDatumY.showTipsAfterSettingRightValue ? "正确取值应该为： " + triggerDatumY.GetRightValueString() + "，已自动更正以确保后续步骤正常执行" : "");
                    }
                    else
                    {
                        if (triggerDatumY.showTipsAfterSettingRightValue)
                            TipsWinManager.Instance?.ShowTips("正确取值应该为： " + triggerDatumY.GetRightValueString() + "，已自动更正以确保后续步骤正常执行", 0f);
                    }

                    triggerDatumY.SetRightValue();
                }
            }

        }

        /// <summary>
        /// 自动执行，由TaskStep中的“自动执行”按钮出发，模拟按下此按钮的全部流程，相当于静默实现。
        /// </summary>
        protected override void OnAutoExecute()
        {
            // 移动到限制范围的中点
            Vector3 worldOffsetPos = new Vector3((limitXMinMaxOnConstraintPlane.x + limitXMinMaxOnConstraintPlane.y) / 2,
                (limitYMinMaxOnConstraintPlane.x + limitYMinMaxOnConstraintPlane.y) / 2, 0);
            // Midpoint of the limits, converted to local units and then to world space.
            worldOffsetPos = new Vector3(worldOffsetPos.x / constraintQuadTransform.localScale.x, worldOffsetPos.y / constraintQuadTransform.localScale.y, 0);
            worldOffsetPos = constraintQuadTransform.TransformPoint(worldOffsetPos);
            // Tweens to the midpoint over one second with DOTween, while the data are set at once.
            transform.DOMove(worldOffsetPos, 1);
            if (triggerDatumX != null && (!triggered))
            {
                float totalXValue = 0;
                if (!float.TryParse(triggerDatumX.GetRightValueString(), out totalXValue))
                {
                    totalXValue = (limitXMinMaxOnConstraintPlane.x + limitXMinMaxOnConstraintPlane.y) / 2;
                }

                // The datum takes its right value directly.
                triggerDatumX.SetRightValue();
            }

            if (triggerDatumY != null && (!triggered))
            {
                float totalYValue = 0;
                if (!float.TryParse(triggerDatumY.GetRightValueString(), out totalYValue))
                {
                    totalYValue = (limitYMinMaxOnConstraintPlane.x + limitYMinMaxOnConstraintPlane.y) / 2;
                }

                triggerDatumY.SetRightValue();
            }
        }
    }
}
