using UnityEngine;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// Treats the int datum value as an index into eventStatuses. It exits the current state and
    /// enters the new one.
    /// </summary>
    public class TaskIntDriveStatus : MonoBehaviour
    {
        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime;

        [Header("所指向的CommonIntDatum数据单元")]
        public TaskIntDatum myDatum;

        [Header("可供驱动的状态列表")]
        public GeneralCtrller.EventStatus[] eventStatuses;

        /// <summary>
        /// -1 means no state has been entered yet, so the first drive runs no exit event.
        /// </summary>
        int curStatusNum = -1;

        
        protected virtual void Update()
        {
            if (drivingAnyTime)
            {
                if (myDatum == null)
                {
                    Debug.LogError(this.transform.name + "上的CommonIntDriveStatus组件的myDatum参数没指定数据组件。");
                    return;
                }
                // Only a change of value fires a transition.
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
                Debug.LogError(this.transform.name + "上的CommonIntDriveStatus组件的myDatum参数没指定数据组件。");
                return;
            }

            // The current state's exit event runs even when the new value is out of range; the
            // value is then recorded, so a later return to the old index enters it again.
            if (curStatusNum >= 0 && curStatusNum < eventStatuses.Length)
            {
                if (eventStatuses[curStatusNum].exitStatusEvent != null)
                    eventStatuses[curStatusNum].exitStatusEvent();
            }

            if (myDatum.value >= 0 && myDatum.value < eventStatuses.Length)
            {
                if (eventStatuses[myDatum.value].enterStatusEvent != null)
                    eventStatuses[myDatum.value].enterStatusEvent();
            }
            curStatusNum = myDatum.value;

        }
    }
}
