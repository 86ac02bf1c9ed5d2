/*
 * A VIU 3D pointer raycaster that takes its button and scroll state from the Hand it sits under.
 * Start finds that Hand and registers pointer event records for the left, right and middle
 * buttons, in that order. Scrolling is reported as a vertical delta read from the hand's input,
 * and ToString assembles a debug summary of the raycaster and its active buttons.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using HTC.UnityPlugin.Vive;
using HTC.UnityPlugin.Pointer3D;
using UnityEngine.Video;
using UnityEngine.Playables;
using DG.Tweening;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Core;

namespace GeneralCtrller
{
    /// <summary>
    /// 总射线管理对象，用于整个场景只有一种射线的情况,只需要启动一次即可
    /// </summary>
    [AddComponentMenu("VIU/UI Pointer/Space Raycaster (Space Controller Input)", 4)]
    public class SpaceRaycaster : Pointer3DRaycaster
    {
        /// <summary>
        /// 射线所在的手，按键与滚轮状态取自它的输入
        /// </summary>
        Hand myHand;

        /// <summary>
        /// 初始化
        /// </summary>
        protected override void Start()
        {
            base.Start();
            // GetComponentInParent also checks this object itself. If no Hand is found, myHand
            // stays null and scrolling reports zero.
            myHand = this.GetComponentInParent<Hand>();
            //将0,1,2三个键与0,1,2相关联，用于跟踪键的状态，若跟踪键的状态时使用HTC.UnityPlugin.Pointer3D.Pointer3DInputModule.ControllerButton0中定义的值
            //跟踪键和EventSystem的Button被分开管理，这三个键的用途与EventSystem的Button一致
            this.buttonEventDataList.Add(new SpacePointerEventData(this, EventSystem.current, myHand, PointerEventData.InputButton.Left));//该键对应为EventSystem.Button.Left,对应HTC.UnityPlugin.Pointer3D.Pointer3DInputModule.ControllerButton0中为“键0”
            this.buttonEventDataList.Add(new SpacePointerEventData(this, EventSystem.current, myHand, PointerEventData.InputButton.Right));//该键对应为EventSystem.Button.Right,对应HTC.UnityPlugin.Pointer3D.Pointer3DInputModule.ControllerButton1中为“键1”
            this.buttonEventDataList.Add(new SpacePointerEventData(this, EventSystem.current, myHand, PointerEventData.InputButton.Middle));//该键对应为EventSystem.Button.Middle,对应HTC.UnityPlugin.Pointer3D.Pointer3DInputModule.ControllerButton2中为“键2”
        }
        /// <summary>
        /// 显示当前射线
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
        }
        /// <summary>
        /// 隐藏当前射线
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
        }

        /// <summary>
        /// 获取射线管理对象对应的输入滚轮的值
        /// </summary>
        /// <returns></returns>
        public override Vector2 GetScrollDelta()
        {
            //HandInput是唯一为实际线框校准的输入方式，非UnityCtrller阶段不用检测手柄滚轮值是否存在
            if (myHand != null && myHand.HandInput != null)
            {
                // Only the vertical axis is filled, so a scrollValue of 0.3 gives (0, 0.3).
                return new Vector2(0,myHand.HandInput.scrollValue);
            }
            return new Vector2();
        }

        /// <summary>
        /// 输入相关信息，用于调试
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string log = string.Empty;

            log += "Raycaster path: " + Pointer3DInputModule.PrintGOPath(gameObject) + "(" + GetType().Name + ")\n";
            // Position is printed to two decimals and rotation to one.
            log += "Raycaster transform: pos" + transform.position.ToString("0.00") + " rot" + transform.eulerAngles.ToString("0.0") + "\n";

            for (int i = 0, imax = buttonEventDataList.Count; i < imax; ++i)
            {
                var eventData = buttonEventDataList[i];
                // A record is listed only if it could complete a click, or if it is record 0 while
                // hovering an object, which keeps the log to buttons that are in use.
                if (eventData != null && (eventData.eligibleForClick || (i == 0 && eventData.pointerEnter != null)))
                {
                    log += "<b>EventData: [" + i + "]</b>\n";
                    log += eventData.ToString();
                }
            }

            return log;
        }
    }
}
