/*
 * Shows and hides a panel by tweening its CanvasGroup alpha and its scale over 0.3 s with DOTween,
 * or by setting both at once when asked. Awake must run first, because Fade uses the cached
 * CanvasGroup.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace GeneralBehaviour
{
    /// <summary>
    /// 任务流面板里的固定窗口（任务状态窗、报告窗）：0.3 秒淡入放大打开、淡出缩小关闭；关闭后物体仍激活，只是不可见也不接收点击
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class TFStaticWindow : MonoBehaviour
    {
        protected Button closeBtn;
        private CanvasGroup canvasGroup;

        protected virtual void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        public virtual void OpenWindow(bool immediatly = false)
        {
            gameObject.SetActive(true);
            Fade(1f, Vector3.one, immediatly);
        }

        public void CloseWindow(bool immediately = false)
        {
            Fade(0f, Vector3.one * 0.1f, immediately);
        }

        private void Fade(float alpha, Vector3 scale, bool immediately)
        {
            // Click blocking and interaction are switched before the tween starts. A closing
            // window stops taking input at once, and an opening one accepts input while it is
            // still fading in.
            canvasGroup.blocksRaycasts = canvasGroup.interactable = alpha > 0f;
            if (immediately)
            {
                canvasGroup.alpha = alpha;
                transform.localScale = scale;
                return;
            }
            canvasGroup.DOFade(alpha, 0.3f);
            transform.DOScale(scale, 0.3f);
        }
    }
}
