/*
 * Shows exactly one appearance object per status. Start applies the status number set in the
 * Inspector through SwitchStatus.
 */
using UnityEngine;

namespace GeneralCtrller
{
    /// <summary>
    /// 状态切换器：一组状态各对应一个外观物体，当前状态的物体显示，其余隐藏
    /// </summary>
    public class GeneralStatusSwitcher : MonoBehaviour
    {
        [Tooltip("各状态对应的外观物体，按状态编号排列")]
        public GameObject[] statusObjs;

        [Tooltip("当前状态编号")]
        public int curStatusNum;

        private void Start()
        {
            SwitchStatus(curStatusNum);
        }

        /// <summary>
        /// 切换到目标状态，显示该状态的物体
        /// </summary>
        public void SwitchStatus(int targetStatus)
        {
            // An out-of-range number is logged and leaves curStatusNum and the objects unchanged;
            // e.g. with 3 objects, both 3 and -1 are rejected.
            if (statusObjs == null || targetStatus < 0 || targetStatus >= statusObjs.Length)
            {
                Debug.LogError("状态编号超出范围：" + targetStatus);
                return;
            }
            curStatusNum = targetStatus;
            for (int i = 0; i < statusObjs.Length; i++)
            {
                // Null entries are skipped, so a status can have no visible object.
                if (statusObjs[i] != null) statusObjs[i].SetActive(i == targetStatus);
            }
        }
    }
}
