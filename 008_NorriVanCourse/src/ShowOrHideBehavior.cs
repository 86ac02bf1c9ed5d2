/*
 * Abstract panel display hook with one implementation. It activates the object, resets it to
 * transparent and shrunk, then tweens both the fade and the scale back with DOTween.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// UI 面板的显示方式
/// </summary>
public abstract class ShowOrHideBehavior : MonoBehaviour
{
    public abstract void Show();
}

/// <summary>
/// 缩放加透明度渐变地显示面板
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UIShowOrHideViaScaleAlpha : ShowOrHideBehavior
{
    public float duration = 0.3f;
    public float fromScale = 0.8f;

    public override void Show()
    {
        CanvasGroup cg = GetComponent<CanvasGroup>();
        gameObject.SetActive(true);
        // Resetting first makes each Show replay from the start values.
        cg.alpha = 0f;
        transform.localScale = Vector3.one * fromScale;
        cg.DOFade(1f, duration);
        transform.DOScale(Vector3.one, duration);
    }
}
