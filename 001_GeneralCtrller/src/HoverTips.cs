/*
 * A single tooltip text that is placed next to the mouse when shown. ShowTips sets the text and
 * position, then either keeps it up or schedules hideTime, and Update hides it once that time
 * passes. Awake sets the static Instance, so the last instance to wake is the one callers reach.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GeneralCtrller
{
    /// <summary>
    /// 鼠标旁的悬浮提示：显示交互物体名称或操作提示
    /// </summary>
    public class HoverTips : MonoBehaviour
    {
        public static HoverTips Instance;

        /// <summary>
        /// 提示文字
        /// </summary>
        public Text tipsText;

        /// <summary>
        /// 不常驻的提示在该时长后自动隐藏
        /// </summary>
        public float autoHideTime = 3f;

        private float hideTime = -1;

        private void Awake()
        {
            Instance = this;
            if (tipsText != null) tipsText.gameObject.SetActive(false);
        }

        /// <summary>
        /// 显示提示，keepShowing为false时过一段时间自动隐藏
        /// </summary>
        public void ShowTips(string text, bool keepShowing)
        {
            if (tipsText == null) return;
            tipsText.text = text;
            tipsText.gameObject.SetActive(true);
            // Offset of 16 screen pixels right and down from the cursor.
            tipsText.transform.position = Input.mousePosition + new Vector3(16, -16, 0);
            // A hideTime of -1 means no auto-hide. Example: at Time.time 10 with autoHideTime 3,
            // the tip hides on the first frame at or after 13.
            hideTime = keepShowing ? -1 : Time.time + autoHideTime;
        }

        public void HideTips()
        {
            hideTime = -1;
            if (tipsText != null) tipsText.gameObject.SetActive(false);
        }

        private void Update()
        {
            if (hideTime > 0 && Time.time >= hideTime) HideTips();
        }
    }
}
