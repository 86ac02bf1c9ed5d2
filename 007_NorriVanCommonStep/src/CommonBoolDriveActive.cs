/*
 * Shows or hides a whole GameObject from a CommonBoolDatum, either every frame while
 * drivingAnyTime is set or once per DriveStatus call, with inverse flipping the mapping.
 */
using UnityEngine;
namespace NorriVan.CommonStep
{
    public class CommonBoolDriveActive :MonoBehaviour
    {
        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime = false;
        [Header("数据源，CommonBoolDatum类型数据脚本")]
        public CommonBoolDatum myDatum;
        [Header("被驱动目标,GameObject物体")]
        public GameObject targetGameObject;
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
            // If targetGameObject is this component's own object, deactivating it stops Unity from
            // calling this Update, so live driving cannot then reactivate it.
            if (inverse)
            {
                targetGameObject.SetActive(!myDatum.value);
            }
            else
            {
                targetGameObject.SetActive(myDatum.value);
            }
        }
    }
}
