/*
 * Maps a TaskFloatDatum value onto the intensity of the Light on the same object. Awake validates
 * the datum range and precomputes the slope distributeK. DriveStatus then applies that slope, each
 * frame while drivingAnyTime is set or only when called otherwise. Both mappings send
 * datumMinMax.x to targetMinMax.x and datumMinMax.y to targetMinMax.y; the logarithmic one scales
 * log10(value / datumMinMax.x) instead of the difference.
 */
using UnityEngine;

namespace NorriVan.TaskFlow
{
    [RequireComponent(typeof(Light))]
    public class TaskFloatDriveLightIntensity : MonoBehaviour
    {
        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime;
        [Header("数据源，CommonFloatDatum类型数据脚本")]
        public TaskFloatDatum myDatum;

        public Vector2 datumMinMax;
        public Vector2 targetMinMax;

        /// <summary>
        /// Target units per datum unit, or per decade in log mode; for example, datum 0..10 onto
        /// intensity 0..2 gives 0.2.
        /// </summary>
        private float distributeK;

        /// <summary>
        /// When false, the component does nothing: Awake stops before caching the light, and
        /// DriveStatus returns at once.
        /// </summary>
        private bool minMaxIsEffect;

        [Header("原始数据与目标坐标值变化的对应关系，支持线性和对数分布")]
        public DistributionType distributionType;

        private Light targetLight;

        void Awake()
        {
            AreaIsEffective();
            if(!minMaxIsEffect)
                return;

            targetLight = this.GetComponent<Light>();

            switch (distributionType)
            {
                // Exponential10 falls back to the linear slope.
                case DistributionType.Exponential10:
                    Debug.LogError("数据驱动不支持对数分布，自动按线性分布处理");
                    distributeK = (targetMinMax.y - targetMinMax.x) / (datumMinMax.y - datumMinMax.x);
                    break;
                case DistributionType.Logarrithmic:
                    // For example, datum 1..100 onto 0..4 gives 4 / log10(100) = 2 per decade.
                    distributeK = (targetMinMax.y - targetMinMax.x) / (Mathf.Log10(datumMinMax.y / datumMinMax.x));
                    break;
                default:
                    distributeK = (targetMinMax.y - targetMinMax.x) / (datumMinMax.y - datumMinMax.x);
                    break;
            }
        }

        private void AreaIsEffective()
        {
            // A zero bound would make the ratio or logarithm undefined, and equal bounds would
            // divide by zero, so either leaves the range ineffective.
            if (distributionType == DistributionType.Logarrithmic)
            {
                if (datumMinMax.x == 0 || datumMinMax.y == 0)
                {
                    minMaxIsEffect = false;
                    Debug.LogError(this.transform.name + "数据无效，对数分布的情况下数据区间的最小值和最大值都不能为0");
                    return;
                }
            }

            if (datumMinMax.x == datumMinMax.y)
            {
                minMaxIsEffect = false;
                Debug.LogError(this.transform.name + "数据无效，需要区间值的数据显示组件不允许源数据的取值区间为一个点，即datumMinMax .x 和 datumMinMax.y不能相等");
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
                return;

            if (myDatum == null)
            {
                Debug.LogError(this.transform.name + "上的CommonFloatDriveLightIntensity组件的myDatum参数没指定数据组件。");
                return;
            }

            if (distributionType == DistributionType.Logarrithmic)
            {
                // With the log example above, a datum of 10 gives 0 + log10(10) × 2 = 2.
                targetLight.intensity = targetMinMax.x + (Mathf.Log10(myDatum.value / datumMinMax.x) * distributeK);
            }
            else
            {
                // Values are not clamped, so out-of-range data extrapolates; datum 15 with 0..10
                // onto 0..2 gives 3.
                targetLight.intensity = ((myDatum.value - datumMinMax.x) * distributeK) + targetMinMax.x;
            }
        }

    }
}
