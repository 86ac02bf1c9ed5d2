/*
 * Writes any TaskDatum's value-and-unit string into a TextMesh. It runs every frame while
 * drivingAnyTime is set, or on demand through DriveStatus.
 */
using UnityEngine;

namespace NorriVan.TaskFlow
{
    public class TaskDatumDrive3DText : MonoBehaviour
    {
        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime;

        [Header("数据源，CommonBoolDatum类型数据脚本")]
        public TaskDatum myDatum;

        [Header("被驱动目标,3DText物体,组件TextMesh")]
        public TextMesh target3DText;

        protected virtual void Update()
        {
            if (drivingAnyTime)
            {
                DriveStatus();
            }
        }

        /// <summary>
        /// 数据驱动组件TextMesh， 设置TextMesh.text= value + unit
        /// </summary>
        public void DriveStatus()
        {
            // Each subclass formats its own text. For example, a float datum of 6 with unit "米"
            // shows "6米", and a bool datum shows "True" or "False" followed by its unit.
            target3DText.text = myDatum.GetValueString();
        }
    }
}
