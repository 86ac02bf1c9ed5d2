/*
 * Turns a Renderer's enabled flag on or off from a CommonBoolDatum, either every frame while
 * drivingAnyTime is set or once per DriveStatus call; inverse flips the mapping.
 */
using UnityEngine;
namespace NorriVan.CommonStep
{
    public class CommonBoolDriveVisible :MonoBehaviour
    {
        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime = false;
        [Header("数据源，CommonBoolDatum类型数据脚本")]
        public CommonBoolDatum myDatum;
        [Header("被驱动目标,Renderer类组件")]
        public Renderer targetRenderer;
        [Header("是否将数据取反后再驱动")]
        public bool inverse = false;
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
            // Only drawing is switched off. The GameObject stays active, so its scripts keep
            // running, this Update included.
            if (inverse)
            {
                targetRenderer.enabled= !myDatum.value;
            }
            else
            {
                targetRenderer.enabled = myDatum.value;
            }
        }
    }
}
