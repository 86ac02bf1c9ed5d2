/*
 * Fires enter and exit events from eventStatuses, indexed by an int datum's value. curStatusNum
 * remembers the last value driven and starts at -1, so the first drive only enters. DriveStatus
 * exits the previous status, enters the new one and records it. Update drives again only when the
 * value differs from the record, so events fire once per change.
 */
using UnityEngine;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 通过实时产看整形数据项的值，驱动事件
    /// </summary>
    public class CommonIntDriveStatus : MonoBehaviour
    {

        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime = false;
        [Header("所指向的CommonIntDatum数据单元")]
        public CommonIntDatum myDatum;

        [Header("可供驱动的状态列表")]
        public GeneralCtrller.EventStatus[] eventStatuses;

        private int curStatusNum = -1;
        protected virtual void Update()
        {
            if (drivingAnyTime)
            {
                if (myDatum == null)
                {
                    Debug.LogError((transform.name + "上的CommonIntDriveStatus组件的myDatum参数没指定数据组件。"));
                    return;
                }

                if (myDatum.value != curStatusNum)
                {
                    DriveStatus();
                }
            }
        }

        public void DriveStatus()
        {

            if (myDatum == null)
            {
                Debug.LogError((transform.name + "上的CommonIntDriveStatus组件的myDatum参数没指定数据组件。"));
                return;
            }

            // A direct call with an unchanged value exits and then re-enters the same status.
            if (curStatusNum < eventStatuses.Length && curStatusNum >= 0)
            {
                eventStatuses[curStatusNum].exitStatusEvent?.Invoke();
            }

            // An out-of-range value fires no enter event but is still recorded, so Update does
            // not exit again every frame and a return to the old status enters it again.
            if (myDatum.value >= 0 && myDatum.value < eventStatuses.Length)
            {
                eventStatuses[myDatum.value].enterStatusEvent?.Invoke();
            }
            curStatusNum = myDatum.value;
        }
    }
}
