/*
 * Fades this object's material alpha according to a CommonFloatDatum, mapping datumMinMax onto
 * targetMinMax linearly or by log10. Awake validates the range and computes the slope distributeK;
 * only for a valid range does it cache the renderer and its original color. DriveStatus then
 * rewrites the color with the cached RGB and the new alpha, every frame while drivingAnyTime is
 * set or on demand.
 */
using UnityEngine;
namespace NorriVan.CommonStep
{
    /// <summary>
    /// Makes sure a Renderer exists for GetComponent to find in Awake.
    /// </summary>
    [RequireComponent(typeof(Renderer))]
    public class CommonFloatDriveAlpha : MonoBehaviour
    {
        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime = false;
        [Header("数据源，CommonFloatDatum类型数据脚本")]
        public CommonFloatDatum myDatum;
        public Vector2 datumMinMax;
        [Header("材质Alpha的变化范围，myDatum最小值和最大值对应的最小值和最大值")]
        public Vector2 targetMinMax;
        float distributeK; //数据映射关系系数，target=targetMinMax.x+(value-datumMinMax.x)*distributeK
        bool minMaxIsEffect = false;
        [Header("原始数据与目标坐标值变化的对应关系，支持线性和对数分布")]
        public DistributionType distributionType;
        [Header("要改变透明度的目标渲染组件")]
        Renderer targetRenderer;
        /// <summary>
        /// RGB captured in Awake and reused each time, so only alpha changes.
        /// </summary>
        Color oriColor;
        void Awake()
        {
            AreaIsEffective();
            if (minMaxIsEffect)//总区间有效
            {
                switch (distributionType)
                {
                    case DistributionType.Exponential10://10的次方分布
                        Debug.LogError("数据驱动不支持对数分布，自动按线性分布处理");
                        distributeK = (targetMinMax.y - targetMinMax.x) / (datumMinMax.y - datumMinMax.x);
                        break;
                    case DistributionType.Logarrithmic://对数据分布
                        distributeK = (targetMinMax.y - targetMinMax.x) / (Mathf.Log10(datumMinMax.y / datumMinMax.x));
                        break;
                    default://线性分布
                        distributeK = (targetMinMax.y - targetMinMax.x) / (datumMinMax.y - datumMinMax.x);
                        break;
                }
                // Unity does not serialize this private field, so it is filled from this object's
                // own Renderer.
                if (targetRenderer == null)
                {
                    targetRenderer = GetComponent<Renderer>();
                }
                // Renderer.material gives this renderer its own material instance, so the fade
                // does not change other objects that share the material.
                oriColor = targetRenderer.material.color;
            }
        }
        void AreaIsEffective()//验证区间是否有效
        {
            if (distributionType == DistributionType.Logarrithmic)//对数分布
            {
                if (datumMinMax.x == 0 || datumMinMax.y == 0)
                {
                    minMaxIsEffect = false;
                    Debug.LogError(transform.name + "数据无效，对数分布的情况下数据区间的最小值和最大值都不能为0");
                    return;
                }
            }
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
        }
        /// <summary>
        /// 根据数据Value值驱动数据显示
        /// </summary>
        public void DriveStatus()
        {
            // Also covers the case where the renderer and color were never cached.
            if (!minMaxIsEffect) return;//若源数据的最大和最小值区间无效，则不再更新位置
            if ( myDatum == null)
            {
                Debug.LogError(transform.name + "上的CommonFloatDriveAlpha组件的myDatum参数没指定数据组件。");
                return;
            }
            float length;
            if (distributionType == DistributionType.Logarrithmic)//若为对数分布
            {
                // Example: datum 1..100 mapped to alpha 0..1 gives a slope of 0.5 per decade, so
                // value 10 gives alpha 0.5.
                length = targetMinMax.x+(Mathf.Log10(myDatum.value/datumMinMax.x)*distributeK);
            }
            else//线性分布
            {
                // Example: datum 0..100 mapped to alpha 0..1 gives slope 0.01, so value 40 gives
                // alpha 0.4. Values outside the range are not clamped.
                length = targetMinMax.x + (myDatum.value - datumMinMax.x) * distributeK;
            }
            targetRenderer.material.color = new Color(oriColor.r, oriColor.g, oriColor.b, length);
        }
    }
}
