/*
 * Hold-style button built on Selectable. A press that begins while the button is active and
 * interactable sets pressing. The first pointer-up or pointer-exit after that clears the flag, so
 * each press ends in exactly one of onClickUp or onClickCancel.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GeneralBehaviour
{
    /// <summary>
    /// 按住类按钮（如按住说话）：按下、在按钮上松开、按住时移出按钮（取消）各有事件
    /// </summary>
    public class MultiButton : Selectable
    {
        public UnityEvent onClickDown = new UnityEvent();
        public UnityEvent onClickUp = new UnityEvent();
        public UnityEvent onClickCancel = new UnityEvent();

        /// <summary>
        /// Without this flag, a pointer-up after leaving the button, or an exit with no press,
        /// would still fire an event.
        /// </summary>
        bool pressing;

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (!IsActive() || !IsInteractable())
                return;
            pressing = true;
            onClickDown.Invoke();
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            if (!pressing)
                return;
            pressing = false;
            onClickUp.Invoke();
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            if (!pressing)
                return;
            pressing = false;
            onClickCancel.Invoke();
        }
    }
}
