/*
 * Rotates this object about one local axis so its angle follows a numeric or boolean datum. Awake
 * validates datumMinMax and then computes the slope distributeK once; DriveStatus maps the current
 * datum, linearly or by log10, into targetMinMax and writes one Euler component. Bool data map
 * false to the range minimum and true to the maximum, and any other datum type is read as the
 * minimum. Changing the ranges after Awake does not recompute the slope.
 */
using UnityEngine;
namespace NorriVan.CommonStep
{
    /// <summary>
    /// 数据旋转驱动器，类似石英钟表旋转时间指针。
    /// </summary>
    public class CommonDatumDriveAngle : MonoBehaviour
    {
        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime = false;
        [Header("数据源，CommonFloatDatum,CommonIntDatum类型数据脚本")]
        public CommonDatum myDatum;
        /// <summary>
        /// Last datum value read, cached by DriveStatus.
        /// </summary>
        float value;
        public AxisType refAxis;
        [Header("源数据的最小值和最大值")]
        public Vector2 datumMinMax;
        [Header("绕自身本地refAxis轴旋转角度范围，myDatum最小值和最大值对应的最小角度和最大角度")]
        public Vector2 targetMinMax;
        /// <summary>
        /// Example, linear: datum 0..100 mapped to angles 0..270 gives 2.7 degrees per unit.
        /// </summary>
        float distributeK; //数据映射关系系数，target=targetMinMax.x+(value-datumMinMax.x)*distributeK
        /// <summary>
        /// Stays false when validation fails, which makes DriveStatus do nothing.
        /// </summary>
        bool minMaxIsEffect = false;
        [Header("原始数据与目标坐标值变化的对应关系，支持线性和对数分布")]
        public DistributionType distributionType;
        Vector3 initialLocalEuler;          //初始本地欧拉角，X轴驱动时保持其余两轴不变
        void Awake()
        {
            // Captured before any driving, so the X-axis case can restore the other two angles.
            initialLocalEuler = transform.localEulerAngles;
            AreaIsEffective();
            if (minMaxIsEffect)//总区间有效
            {
                switch (distributionType)
                {
                    // Exponential10 is handled as linear, and an error is logged.
                    case DistributionType.Exponential10://10的次方分布
                        Debug.LogError("数据驱动不支持对数分布，自动按线性分布处理");
                        distributeK = (targetMinMax.y - targetMinMax.x) / (datumMinMax.y - datumMinMax.x);
                        break;
                    case DistributionType.Logarrithmic://对数据分布
                        // Example: datum 1..1000 mapped to 0..90 gives 90 / log10(1000) = 30
                        // degrees per decade.
                        distributeK = (targetMinMax.y - targetMinMax.x) / (Mathf.Log10(datumMinMax.y / datumMinMax.x));
                        break;
                    default://线性分布
                        distributeK = (targetMinMax.y - targetMinMax.x) / (datumMinMax.y - datumMinMax.x);
                        break;
                }
            }
        }
        void AreaIsEffective()//验证区间是否有效
        {
            if (distributionType == DistributionType.Logarrithmic)//对数分布
            {
                // A zero endpoint would make the log10 ratio infinite or undefined, so zero
                // endpoints are refused.
                if (datumMinMax.x == 0 || datumMinMax.y == 0)
                {
                    minMaxIsEffect = false;
                    Debug.LogError(transform.name + "数据无效，对数分布的情况下数据区间的最小值和最大值都不能为0");
                    return;
                }
            }
            // Equal endpoints would make the linear slope divide by zero.
            if (datumMinMax.x == datumMinMax.y)//区间为一点，数据无效
            {
                minMaxIsEffect = false;
                Debug.LogError(transform.name + "数据无效，需要区间值的数据显示组件不允许源数据的取值区间为一个点，即datumMinMax .x 和 datumMinMax.y不能相等");
                return;
            }
            minMaxIsEffect = true;
        }
        protected virtual void Update()
        {
            if (drivingAnyTime)
            {
                DriveStatus();
            }
        }/// <summary>
         /// 根据数据Value值驱动数据显示
         /// </summary>
        public void DriveStatus()
        {
            if (!minMaxIsEffect) return;//若源数据的最大和最小值区间无效，则不再更新位置
            if (myDatum == null)
            {
                Debug.LogError(transform.name + "上的CommonDatumDriveAngle组件的myDatum参数没指定数据组件。");
                return;
            }
            value = GetDatum();
            float angle;
            if (distributionType == DistributionType.Logarrithmic)//若为对数分布
            {
                // With the log example, value 10 gives 0 + log10(10 / 1) * 30 = 30 degrees.
                angle = targetMinMax.x + (Mathf.Log10(value / datumMinMax.x) * distributeK);
            }
            else//线性分布
            {
                // With the linear example, value 50 gives 0 + 50 * 2.7 = 135. Values outside
                // datumMinMax are not clamped, so the angle goes past targetMinMax.
                angle = targetMinMax.x + (value - datumMinMax.x) * distributeK;
            }
            switch (refAxis)
            {
                case AxisType.X:
                    // The other two axes keep the values captured in Awake, since reading back
                    // localEulerAngles can return different but equivalent angles.
                    transform.localEulerAngles = new Vector3(angle, initialLocalEuler.y, initialLocalEuler.z);
                    break;
                case AxisType.Y:
                    // The Y and Z cases keep the other two angles as read back from the transform
                    // on each call.
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, angle, transform.localEulerAngles.z);
                    break;
                default:
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, angle);
                    break;
            }
        }
        float GetDatum()
        {
            // A bool datum returns one endpoint of the range, so the object snaps between the two
            // extremes.
            if (myDatum is CommonBoolDatum)
            {
                if ((myDatum as CommonBoolDatum).value == false)
                {
                    return datumMinMax.x;
                }
                else
                {
                    return datumMinMax.y;
                }
            }
            if (myDatum is CommonIntDatum)
            {
                return (myDatum as CommonIntDatum).value;
            }
            if (myDatum is CommonFloatDatum)
            {
                return (myDatum as CommonFloatDatum).value;
            }
            // Any other datum type gives the minimum, which maps to targetMinMax.x.
            return datumMinMax.x;
        }
    }
}
