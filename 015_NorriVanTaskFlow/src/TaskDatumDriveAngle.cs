/*
 * Turns a numeric datum into a local Euler angle around one axis. Awake captures the starting
 * rotation, validates the source range and precomputes the slope distributeK. DriveStatus, run
 * every frame while drivingAnyTime is set or on demand, reads the datum and maps it linearly or
 * logarithmically starting from targetMinMax.x. It then writes the result to the chosen axis.
 * Bool, int and float data are accepted, and a bool picks one end of the source range. The range
 * is checked only in Awake, so a failed check disables DriveStatus for the component's lifetime.
 */
using UnityEngine;

namespace NorriVan.TaskFlow
{
    public class TaskDatumDriveAngle : MonoBehaviour
    {
        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime;

        [Header("数据源，CommonFloatDatum,CommonIntDatum类型数据脚本")]
        public TaskDatum myDatum;
        /// <summary>
        /// Last datum read by DriveStatus, kept as a float whatever the datum's type.
        /// </summary>
        private float value;          //数据的值

        public AxisType refAxis;//数据会改变自身本地坐标的哪个轴（x轴还是y轴或者z轴）
        [Header("源数据的最小值和最大值")]
        public Vector2 datumMinMax;

        [Header("绕自身本地refAxis轴旋转角度范围，myDatum最小值和最大值对应的最小角度和最大角度")]
        public Vector2 targetMinMax;
        /// <summary>
        /// Target degrees per datum unit in linear mode, or per factor of ten in log mode. Example,
        /// linear: datum 0..100 to angle 0..270 gives 2.7.
        /// </summary>
        float distributeK;                  //需要计算的比例
        /// <summary>
        /// Written only by AreaIsEffective during Awake. While false, DriveStatus returns
        /// immediately.
        /// </summary>
        bool minMaxIsEffect;//标记datumMinMax,targetMinMax的最大最小值是否有效，当最大最小值无效的情况不执行本脚本功能,当datumMinMax .x 和 datumMinMax.y两者相等时，则无效

        [Header("原始数据与目标坐标值变化的对应关系，支持线性和对数分布")]
        public DistributionType distributionType;
        /// <summary>
        /// Captured first in Awake, before validation, so the X case below always has the starting
        /// Y and Z.
        /// </summary>
        Vector3 initialLocalEuler;          //初始本地欧拉角，X轴驱动时保持其余两轴不变
        void Awake()
        {
            initialLocalEuler = transform.localEulerAngles;
            AreaIsEffective();
            if (!minMaxIsEffect)
            {
                return;
            }
            //处理对数支持的情况，这里先不支持分布方式的变化 
            switch (distributionType)
            {
                // Exponential10 is reported as an error and then handled with the same linear
                // slope as the default case.
                case DistributionType.Exponential10:
                    //为了简化系统，无需订做CommonDatumDriveAngle和订做Exponential10的分解对应关系，作成线性Exponential10                        
                    Debug.LogError("数据驱动不支持对数分布，自动按线性分布处理");
                    distributeK = (targetMinMax.y - targetMinMax.x) / (datumMinMax.y - datumMinMax.x);
                    break;
                case DistributionType.Logarrithmic:
                    // Log example: datum 1..1000 to angle 0..270. log10(1000) is 3, so the slope
                    // is 90 degrees per factor of ten.
                    distributeK = (targetMinMax.y - targetMinMax.x) / Mathf.Log10(datumMinMax.y / datumMinMax.x);//对数的情况
                    break;
                default:
                    distributeK = (targetMinMax.y - targetMinMax.x) / (datumMinMax.y - datumMinMax.x);//线性分布的情况
                    break;
            }
        }

        void AreaIsEffective()
        {
            //量的绝对值检测.适用于量的物理意义不成立，不存在的情况。对象如，您的海拔高度不可能有100千米这样的异常数据出现。你的年龄不可能有200岁这样的异常数据出现。
            //量的范围检测
            if (distributionType == DistributionType.Logarrithmic)
            {
                // A zero end would make the log ratio zero or divide by zero. Only the log mode
                // needs this check.
                if (datumMinMax.x == 0 || datumMinMax.y == 0)
                {
                    //结束
                    minMaxIsEffect = false;
                    Debug.LogError(transform.name + "数据无效，对数分布的情况下数据区间的最小值和最大值都不能为0");
                    return;
                }
            }
            // Equal ends would divide by zero in linear mode. In log mode they give a ratio of 1,
            // whose log is 0, so the slope would also be undefined.
            if (datumMinMax.x == datumMinMax.y)
            {
                //结束
                minMaxIsEffect = false;
                Debug.LogError(transform.name + "数据无效，需要区间值的数据显示组件不允许源数据的取值区间为一个点，即datumMinMax .x 和 datumMinMax.y不能相等");
                return;
            }
            // Reached only when every check has passed.
            minMaxIsEffect = true;
        }

        protected virtual void Update()
        {
            if (drivingAnyTime)
            {
                DriveStatus();
            }
        }

        public void DriveStatus()
        {
            if (!minMaxIsEffect)//最大最小值无效的情况不执行本函数功能
            {
                return;
            }

            if (myDatum == null)
            {
                Debug.LogError(transform.name + "上的CommonDatumDriveAngle组件的myDatum参数没指定数据组件。");
                return;
            }

            //数值变化
            value = GetDatum();
            float degree;//度数
            if (distributionType == DistributionType.Logarrithmic)
            {
                //对数分布
                degree = targetMinMax.x + Mathf.Log10(value / datumMinMax.x) * distributeK;
            }
            else
            {
                //线性分布
                degree = targetMinMax.x + (value - datumMinMax.x) * distributeK;
            }

            //旋转
            switch (refAxis)
            {
                case AxisType.X:
                    // Only the chosen axis changes; the other two keep the values captured in
                    // Awake, since localEulerAngles may be reported in a normalized form.
                    transform.localEulerAngles = new Vector3(degree, initialLocalEuler.y, initialLocalEuler.z);
                    break;

                case AxisType.Y:
                    // The Y and Z cases keep the other two axes at their current values rather
                    // than the ones captured in Awake.
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, degree, transform.localEulerAngles.z);
                    break;

                default:
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, degree);
                    break;
            }
        }

        /// <summary>
        /// Returns a float for any supported datum type. A bool gives false as datumMinMax.x and
        /// true as datumMinMax.y, so it swings between the two end positions. Any other datum type
        /// yields the minimum.
        /// </summary>
        float GetDatum()
        {
            //注意：因为有的数据物体可能关联的是TaskBoolDatum,所以这里考虑bool型数据的取值
            if (myDatum is TaskBoolDatum)
            {
                if (!(myDatum as TaskBoolDatum).value)
                {
                    return datumMinMax.x;
                }
                else
                {
                    return datumMinMax.y;
                }
            }
            else if (myDatum is TaskIntDatum)
            {
                return (myDatum as TaskIntDatum).value;
            }
            else if (myDatum is TaskFloatDatum)
            {
                return (myDatum as TaskFloatDatum).value;
            }
            else
            {
                return datumMinMax.x;
            }
        }
    }
}
