/*
 * Raises a UnityEvent, either every frame while drivingAnyTime is set or once per DriveStatus
 * call. The listeners set up in the Inspector decide what happens, and with live driving on they
 * run once per frame.
 */
using UnityEngine.Events;
using UnityEngine;
namespace NorriVan.CommonStep
{
    public class CommonDatumsDriveAction :MonoBehaviour
    {
        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime = false;
        [Header("数据源，CommonFloatDatum,CommonIntDatum类型数据脚本")]
        public CommonDatum[] myDatum;
        public UnityEvent targetEvent;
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
            // Skips the call when no event object has been assigned.
            if(targetEvent != null)
            {
                targetEvent.Invoke();
            }
        }
    }
}
