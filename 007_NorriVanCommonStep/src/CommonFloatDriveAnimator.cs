/*
 * Maps a float datum's value onto a playback position of the animator's current layer-0 state, so
 * the pose follows the data instead of time. Awake checks the configuration through
 * AreaIsEffective and precomputes distributeK from datumStartEnd. DriveStatus turns the datum
 * value into a normalized time clamped to 0..1, seeks the state to it and freezes the animator at
 * speed 0. Update calls DriveStatus every frame while drivingAnyTime is set.
 */
using UnityEngine;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 浮点数数据驱动动画机，注意会将动画机的播放速度设为0
    /// </summary>
    public class CommonFloatDriveAnimator : MonoBehaviour
    {
        [Header("要驱动的Animation动画组件")]
        public Animator target;

        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime = false;
        [Header("数据源，CommonFloatDatum类型数据脚本")]
        public CommonFloatDatum myDatum;

        /// <summary>
        /// x is the datum value mapped to normalized time 0 and y the value mapped to time 1; y may
        /// be below x, which makes distributeK negative and runs the mapping in reverse.
        /// </summary>
        public Vector2 datumStartEnd;
        /// <summary>
        /// Reciprocal of the range width, or of log10(y/x) for logarithmic mapping. Linear 10..20
        /// gives 0.1, so value 15 maps to 0.5; logarithmic 1..100 gives 0.5, so value 10 maps to
        /// log10(10)*0.5 = 0.5.
        /// </summary>
        private float distributeK;

        /// <summary>
        /// Stays false until AreaIsEffective passes, and DriveStatus returns at once while it is
        /// false, so a bad setup disables the driver instead of dividing by zero.
        /// </summary>
        private bool minMaxIsEffect = false;

        [Header("原始数据与目标坐标值变化的对应关系，支持线性和对数分布")]
        public DistributionType distributionType;

        private void Awake()
        {
            AreaIsEffective();//先确认区域是否有效
            if (!minMaxIsEffect) return;

            switch (distributionType)
            {
                case (DistributionType.Exponential10):
                    Debug.LogError("数据驱动不支持对数分布，自动按线性分布处理");
                    distributeK = 1.0f / (datumStartEnd.y - datumStartEnd.x);
                    break;
                case (DistributionType.Logarrithmic):
                    distributeK = 1.0f / Mathf.Log10(datumStartEnd.y / datumStartEnd.x);
                    break;
                default:
                    distributeK = 1.0f / (datumStartEnd.y - datumStartEnd.x);
                    break;
            }

           
        }

        /// <summary>
        /// Checks stop at the first failure: a missing target, a zero bound under logarithmic
        /// mapping (log10 of a ratio with zero is undefined or infinite), or equal bounds (a
        /// zero-width range).
        /// </summary>
        private void AreaIsEffective()
        {
            if (target == null)
            {
                minMaxIsEffect = false;
                Debug.LogError("必须为CommonFloatDriveAnimation脚本指定target（aniamtion）");
                return;
            }


            if (distributionType == DistributionType.Logarrithmic)
            {
                if (datumStartEnd.x == 0 || datumStartEnd.y == 0)
                {
                    minMaxIsEffect = false;
                    Debug.LogError(transform.name + "数据无效，对数分布的情况下数据区间的最小值和最大值都不能为0");
                    return;
                }

            }

            if (datumStartEnd.x == datumStartEnd.y)
            {
                minMaxIsEffect = false;
                Debug.LogError(transform.name + "数据无效，需要区间值的数据显示组件不允许源数据的取值区间为一个点，即datumMinMax .x 和 datumMinMax.y不能相等");
                return;
            }

            minMaxIsEffect = true;
        }

        protected virtual void Update()
        {
            // DriveStatus leaves the animator at speed 0; while layer 0 is in a transition the
            // speed is put back to 1 so the transition is not held frozen.
            if(target != null && target.IsInTransition(0))
            {
                target.speed = 1.0f;   
                target.Update(0.0f);     
            }


            if (drivingAnyTime)
            {
                DriveStatus();
            }
        }

        public void DriveStatus()
        {
            if (!minMaxIsEffect)
            {
                return;
            }

            if (myDatum == null)
            {
                Debug.LogError((transform.name + "上的CommonFloatDriveAnimator组件的myDatum参数没指定数据组件。"));
                return;
            }


            // The full path hash of whatever state layer 0 is in now is replayed, so the driver
            // scrubs the active state rather than a fixed clip.
            AnimatorStateInfo clipInfo = target.GetCurrentAnimatorStateInfo(0);
            int passHash = clipInfo.fullPathHash;



            if (distributionType == DistributionType.Logarrithmic)
            {

                // Same log form as Awake: with start 1 and end 100, a value of 1000 gives 3*0.5 =
                // 1.5, which the clamp caps at 1.
                float targetTime = Mathf.Clamp((Mathf.Log10(myDatum.value / datumStartEnd.x) * distributeK), 0, 1);
                target.Play(passHash, 0, targetTime);
                // Speed 0 keeps the seek position from advancing with time, and Update(0) applies
                // the new pose in this frame instead of the next one.
                target.speed = 0.0f;
                target.Update(0.0f);
            }
            else
            {
                float targetTime = Mathf.Clamp((myDatum.value - datumStartEnd.x) * distributeK, 0, 1);
                target.Play(passHash, 0, targetTime);
                target.speed = 0.0f;
                target.Update(0.0f);
            }
        }
    }
}
