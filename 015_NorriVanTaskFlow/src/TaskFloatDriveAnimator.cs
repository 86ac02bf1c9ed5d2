/*
 * Scrubs the Animator's current state on layer 0 to a normalized time taken from a TaskFloatDatum,
 * then holds it there. Awake checks that a target is assigned and that the start/end range is
 * usable. It stores distributeK as a reciprocal span, so datumStartEnd.x maps to time 0 and
 * datumStartEnd.y to time 1. DriveStatus, run every frame while drivingAnyTime is set or on
 * demand, computes the clamped time, replays the state at that time with speed 0 and applies it
 * immediately.
 */
using UnityEngine;

namespace NorriVan.TaskFlow
{
    public class TaskFloatDriveAnimator : MonoBehaviour
    {
        [Header("要驱动的Animation动画组件")]
        public Animator target;

        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime;

        [Header("数据源，CommonFloatDatum类型数据脚本")]
        public TaskFloatDatum myDatum;
        /// <summary>
        /// Datum values that map to the start and the end of the animation.
        /// </summary>
        public Vector2 datumStartEnd;

        /// <summary>
        /// Reciprocal of the datum span, or of its log ratio in log mode. Multiplying by it gives a
        /// normalized time directly.
        /// </summary>
        float distributeK;
        /// <summary>
        /// Starts false and becomes true only when every check in AreaIsEffective passes.
        /// </summary>
        bool minMaxIsEffect = false;

        [Header("原始数据与目标坐标值变化的对应关系，支持线性和对数分布")]
        public DistributionType distributionType;
        void Awake()
        {
            AreaIsEffective();
            if (!minMaxIsEffect)
            {
                return;
            }
            switch (distributionType)
            {
                case DistributionType.Exponential10:
                    Debug.LogError("数据驱动不支持对数分布，自动按线性分布处理");
                    //为了简化系统，无需订做CommonDatumDriveAngle和订做Exponential10的分解对应关系，作成线性Exponential10
                    distributeK = 1 / (datumStartEnd.y - datumStartEnd.x);
                    break;
                case DistributionType.Logarrithmic:
                    // Log example: start 1 and end 100 give 1 / log10(100) = 0.5.
                    distributeK = 1 / Mathf.Log10(datumStartEnd.y / datumStartEnd.x);//对数的情况
                    break;
                default:
                    distributeK = 1 / (datumStartEnd.y - datumStartEnd.x);//线性分布的情况
                    break;
            }
        }

        void AreaIsEffective()
        {
            //量的绝对值检测.适用于量的物理意义不成立，不存在的情况。对象如，您的海拔高度不可能有100千米这样的异常数据出现。你的年龄不可能有200岁这样的异常数据出现。
            //量的范围检测
            if (target == null)
            {
                // A missing target disables driving before the range is checked, so DriveStatus
                // can call the Animator without a null check.
                minMaxIsEffect = false;
                Debug.LogError("必须为CommonFloatDriveAnimation脚本指定target（aniamtion）");
                return;
            }

            if (distributionType == DistributionType.Logarrithmic)
            {
                // Log mode needs non-zero ends for the ratio and its log to be finite.
                if (datumStartEnd.x == 0 || datumStartEnd.y == 0)
                {
                    //结束
                    minMaxIsEffect = false;
                    Debug.LogError(transform.name + "数据无效，对数分布的情况下数据区间的最小值和最大值都不能为0");
                    return;
                }
            }
            // A single-point range would leave no span to divide by.
            if (datumStartEnd.x == datumStartEnd.y)
            {
                //结束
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
        }

        public void DriveStatus()
        {
            if (!minMaxIsEffect)//最大最小值无效的情况不执行本函数功能
            {
                return;
            }

            if (myDatum == null)
            {
                Debug.LogError(transform.name + "上的CommonFloatDriveAnimator组件的myDatum参数没指定数据组件。");
                return;
            }

            // The state currently playing on layer 0 is replayed, so the Animator stays in the
            // same state and only the time moves.
            AnimatorStateInfo anm = target.GetCurrentAnimatorStateInfo(0);//这里可以保障不停播放
            int state = anm.fullPathHash;
            if (distributionType == DistributionType.Logarrithmic)
            {
                // Example: range 1..100 and a value of 10 give log10(10) × 0.5 = 0.5, the middle
                // of the clip. The clamp keeps values outside the range at 0 or 1.
                target.Play(state, 0, Mathf.Clamp(Mathf.Log10(myDatum.value / datumStartEnd.x) * distributeK, 0, 1));
                // Speed 0 stops the Animator from advancing on its own. Update(0) applies the pose
                // at the new time now rather than on the next frame.
                target.speed = 0;
                target.Update(0);
            }
            else
            {
                // Example: range 20..80 and a value of 50 give 30 / 60 = 0.5. A value of 90 gives
                // about 1.17, which is clamped to 1.
                target.Play(state, 0, Mathf.Clamp((myDatum.value - datumStartEnd.x) * distributeK, 0, 1));
                target.speed = 0;
                target.Update(0);
            }
            //设置动画暂停自动播放
        }
    }
}
