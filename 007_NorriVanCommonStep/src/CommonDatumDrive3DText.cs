/*
 * Writes the datum's formatted value, unit included, into a legacy TextMesh, either every frame
 * while drivingAnyTime is set or once per DriveStatus call.
 */
using UnityEngine;
namespace NorriVan.CommonStep
{
    public class CommonDatumDrive3DText : MonoBehaviour
    {
        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime = false;
        [Header("数据源，CommonDatum类型数据脚本")]
        public CommonDatum myDatum;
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
        /// 根据数据Value值驱动数据显示
        /// </summary>
        public void DriveStatus()
        {
            // Uses the subclass's GetValueString, for example "2.5V" from a float datum with unit
            // V; neither field is null-checked.
            target3DText.text = myDatum.GetValueString();
        }
    }
}
