/*
 * Copies a TaskBoolDatum's value onto a GameObject's active state, optionally inverted. It runs
 * every frame while drivingAnyTime is set, or once for each DriveStatus call.
 */
using UnityEngine;

namespace NorriVan.TaskFlow
{
    public class TaskBoolDriveActive : MonoBehaviour
    {
        [Header("标记是否实时驱动，勾选则实时响应驱动，不勾选则仅通过设该参数为true，或执行DriveStatus()方法完成一次性驱动。")]
        public bool drivingAnyTime;

        [Header("数据源，CommonBoolDatum类型数据脚本")]
        public TaskBoolDatum myDatum;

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
        /// 数据驱动GameObject，  数据为true，则 gameObject.setActive(true);
        ///                        数据为false，则 gameObject.setActive(false);
        /// </summary>
        public void DriveStatus()
        {
            // With inverse set, a true datum deactivates the target and a false one activates it.
            // Without it, the target simply follows the value.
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
