/*
 * Sets the attached Light's intensity from a float datum by mapping the datumMinMax range onto
 * targetMinMax, linearly or by log10. Awake validates the range, caches the Light and precomputes
 * the slope distributeK. DriveStatus applies the mapping, and Update calls it every frame while
 * drivingAnyTime is set. Unlike the animator driver the result is not clamped, so datum values
 * outside datumMinMax extrapolate past targetMinMax.
 */
using UnityEngine;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 浮点数数据驱动灯光强度
    /// </summary>
    [RequireComponent(typeof(Light))]
    public class CommonFloatDriveLightIntensity : MonoBehaviour
    {

        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime=false;
        [Header("数据源，CommonFloatDatum类型数据脚本")]
        public CommonFloatDatum myDatum;

        public Vector2 datumMinMax;
        public Vector2 targetMinMax;
        /// <summary>
        /// Target span per datum unit, or per decade of datum ratio for logarithmic mapping. Linear
        /// datum 0..10 onto target 0..2 gives 0.2, so a value of 5 sets intensity 1.
        /// </summary>
        private float distributeK;

        private bool minMaxIsEffect = false;

        [Header("原始数据与目标坐标值变化的对应关系，支持线性和对数分布")]
        public DistributionType distributionType;

        /// <summary>
        /// Assigned only when validation passes; DriveStatus returns before reading it otherwise.
        /// </summary>
        private Light targetLight;

        private void Awake()
        {
            AreaIsEffective();//先确认区域是否有效
            if (!minMaxIsEffect) return;

            // RequireComponent puts a Light on this object, so the lookup has a component to find.
            targetLight = GetComponent<Light>();

            switch (distributionType)
            {
                case (DistributionType.Exponential10):
                    Debug.LogError("数据驱动不支持对数分布，自动按线性分布处理");
                    distributeK = (targetMinMax.y - targetMinMax.x)  / (datumMinMax.y-datumMinMax.x);
                    break;
                case (DistributionType.Logarrithmic):
                    // Datum 1..1000 onto target 0..3 gives 3/log10(1000) = 1, so a value of 100
                    // sets intensity 0 + log10(100)*1 = 2.
                    distributeK = (targetMinMax.y - targetMinMax.x) / Mathf.Log10(datumMinMax.y / datumMinMax.x);
                    break;
                default:
                    distributeK = (targetMinMax.y - targetMinMax.x) / (datumMinMax.y - datumMinMax.x);
                    break;
            }

           
        }

        private void AreaIsEffective()
        {

            if (distributionType==DistributionType.Logarrithmic)
            {
                if (datumMinMax.x == 0 || datumMinMax.y==0)
                {
                    minMaxIsEffect = false;
                    Debug.LogError(transform.name + "数据无效，对数分布的情况下数据区间的最小值和最大值都不能为0");
                    return;
                }
            }

            // Equal bounds would make the linear denominator 0 in Awake; under logarithmic
            // mapping, log10(1) = 0 would be the denominator as well.
            if (datumMinMax.x == datumMinMax.y)
            {
                minMaxIsEffect = false;
                Debug.LogError(transform.name+ "数据无效，需要区间值的数据显示组件不允许源数据的取值区间为一个点，即datumMinMax .x 和 datumMinMax.y不能相等");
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
            if (!minMaxIsEffect)
            {
                return;
            }

            if (myDatum ==null)
            {
                Debug.LogError((transform.name + "上的CommonFloatDriveLightIntensity组件的myDatum参数没指定数据组件。"));
                return;
            }

            if (distributionType == DistributionType.Logarrithmic)
            {
                targetLight.intensity = targetMinMax.x + (Mathf.Log10(myDatum.value / datumMinMax.x) * distributeK);
            }
            else
            {
                targetLight.intensity = (myDatum.value - datumMinMax.x) * distributeK + targetMinMax.x;
            }
        }
    }

}
