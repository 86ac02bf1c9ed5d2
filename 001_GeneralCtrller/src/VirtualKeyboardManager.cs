/*
 * An on-screen keyboard panel, shown and hidden through a CanvasGroup. SetFocusInputField records
 * and activates the field being typed into. Display shows the panel at once. FadeOut tweens alpha
 * to 0 over 0.3 seconds, then clears the focus and deactivates the panel.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace GeneralCtrller
{
    /// <summary>
    /// 虚拟键盘：VR及立体屏幕下点击输入框时显示，输入到当前聚焦的输入框
    /// </summary>
    public class VirtualKeyboardManager : MonoBehaviour
    {
        public static VirtualKeyboardManager Instance;

        /// <summary>
        /// 当前聚焦的输入框
        /// </summary>
        public InputField focusInputField { get; private set; }

        private CanvasGroup canvasGroup;

        private void Awake()
        {
            Instance = this;
            canvasGroup = GetComponent<CanvasGroup>();
            // Adding a CanvasGroup when none exists lets Display and FadeOut use it without
            // checks.
            if (canvasGroup == null) canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }

        public void SetFocusInputField(InputField inputField)
        {
            focusInputField = inputField;
            if (focusInputField != null) focusInputField.ActivateInputField();
        }

        public void Display()
        {
            // Kills tweens that target the group, which stops a running FadeOut so that its
            // completion cannot hide the panel after it is shown again.
            canvasGroup.DOKill();
            gameObject.SetActive(true);
            canvasGroup.alpha = 1;
        }

        public void FadeOut()
        {
            canvasGroup.DOKill();
            DOTween.To(() => canvasGroup.alpha, a => canvasGroup.alpha = a, 0f, 0.3f).SetTarget(canvasGroup).onComplete = () =>
            {
                focusInputField = null;
                gameObject.SetActive(false);
            };
        }
    }
}
