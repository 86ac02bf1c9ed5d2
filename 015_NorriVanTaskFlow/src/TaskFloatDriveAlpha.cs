/*
 * Sets a renderer's material alpha from a TaskFloatDatum and keeps the material's original RGB.
 * Awake validates the source range, computes the slope distributeK, takes the Renderer from the
 * same object (RequireComponent ensures one exists) and stores its starting color. DriveStatus,
 * run every frame while drivingAnyTime is set or on demand, maps the datum linearly or
 * logarithmically into an alpha value and writes it. If the range check fails, Awake stops before
 * the renderer lookup, and DriveStatus also returns early.
 */
using UnityEngine;

namespace NorriVan.TaskFlow
{
    [RequireComponent(typeof(Renderer))]
    public class TaskFloatDriveAlpha : MonoBehaviour
    {
        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime;

        [Header("数据源，CommonFloatDatum类型数据脚本")]
        public TaskFloatDatum myDatum;
        public Vector2 datumMinMax;

        [Header("材质Alpha的变化范围，myDatum最小值和最大值对应的最小值和最大值")]
        public Vector2 targetMinMax;
        /// <summary>
        /// Alpha per datum unit (linear) or per factor of ten (log). Example: datum 0..10 to alpha
        /// 1..0 gives -0.1.
        /// </summary>
        float distributeK;                  //需要计算的比例
        /// <summary>
        /// Set only in Awake. While false, DriveStatus does nothing.
        /// </summary>
        bool minMaxIsEffect;//标记datumMinMax,targetMinMax的最大最小值是否有效，当最大最小值无效的情况不执行本脚本功能

        [Header("原始数据与目标坐标值变化的对应关系，支持线性和对数分布")]
        public DistributionType distributionType;

        [Header("要改变透明度的目标渲染组件")]
        Renderer targetRenderer;
        Color oriColor;

        void Awake()
        {
            AreaIsEffective();
            if (!minMaxIsEffect)
            {
                return;
            }
            //处理对数支持的情况，这里先不支持分布方式的变化 
            switch (distributionType)
            {
                // Exponential10 is logged as an error and uses the linear slope.
                case DistributionType.Exponential10:
                    //为了简化系统，无需订做CommonDatumDriveAngle和订做Exponential10的分解对应关系，作成线性Exponential10                        
                    Debug.LogError("数据驱动不支持对数分布，自动按线性分布处理");
                    distributeK = (targetMinMax.y - targetMinMax.x) / (datumMinMax.y - datumMinMax.x);
                    break;
                case DistributionType.Logarrithmic:
                    // Log example: datum 1..100 to alpha 0..1. log10(100) is 2, so the slope is
                    // 0.5 per factor of ten.
                    distributeK = (targetMinMax.y - targetMinMax.x) / Mathf.Log10(datumMinMax.y / datumMinMax.x);//对数的情况
                    break;
                default:
                    distributeK = (targetMinMax.y - targetMinMax.x) / (datumMinMax.y - datumMinMax.x);//线性分布的情况
                    break;
            }

            // targetRenderer is private, so in the shown code it is always filled from this
            // GameObject's Renderer.
            if (targetRenderer == null)
            {
                targetRenderer = GetComponent<Renderer>();
            }
            // Reading Renderer.material gives this renderer its own material instance. Later alpha
            // changes therefore affect only this object, not others sharing the asset.
            oriColor = targetRenderer.material.color;
        }

        void AreaIsEffective()
        {
            //量的绝对值检测.适用于量的物理意义不成立，不存在的情况。对象如，您的海拔高度不可能有100千米这样的异常数据出现。你的年龄不可能有200岁这样的异常数据出现。
            //量的范围检测

            if (distributionType == DistributionType.Logarrithmic)
            {
                // Log mode needs non-zero ends for the ratio and its log to be finite.
                if (datumMinMax.x == 0 || datumMinMax.y == 0)
                {
                    //结束
                    minMaxIsEffect = false;
                    Debug.LogError(transform.name + "数据无效，对数分布的情况下数据区间的最小值和最大值都不能为0");
                    return;
                }
            }
            // A single-point range would make both slopes divide by zero.
            if (datumMinMax.x == datumMinMax.y)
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
                Debug.LogError(transform.name + "上的CommonFloatDriveAlpha组件的myDatum参数没指定数据组件。");
                return;
            }

            float value;//数据的值
            if (distributionType == DistributionType.Logarrithmic)
            {
                //对数分布
                value = targetMinMax.x + Mathf.Log10(myDatum.value / datumMinMax.x) * distributeK;
            }
            else
            {
                //线性分布
                value = targetMinMax.x + (myDatum.value - datumMinMax.x) * distributeK;
            }

            // RGB always come from the color stored in Awake, so repeated calls change only the
            // alpha. The alpha is not clamped to 0..1.
            targetRenderer.material.color = new Color(oriColor.r, oriColor.g, oriColor.b, value);
        }
    }
}
