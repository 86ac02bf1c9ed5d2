/*
 * Copies a TaskBoolDatum's value onto a Renderer's enabled flag, optionally inverted. It runs
 * every frame while drivingAnyTime is set, or once for each DriveStatus call.
 */
using UnityEngine;

namespace NorriVan.TaskFlow
{
    public class TaskBoolDriveVisible : MonoBehaviour
    {
        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime;

        [Header("数据源，CommonBoolDatum类型数据脚本")]
        public TaskBoolDatum myDatum;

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
        /// 可见性数据驱动， 数据为true，则 Renderer.enabled=true;
        ///                 数据为false，则 Renderer.enabled=false;
        /// </summary>
        public void DriveStatus()
        {
            // Example: with inverse on, a datum of true hides the renderer and false shows it.
            if (inverse)//取反
            {
                targetRenderer.enabled = !myDatum.value;
            }
            else
            {
                targetRenderer.enabled = myDatum.value;
            }
        }
    }
}
