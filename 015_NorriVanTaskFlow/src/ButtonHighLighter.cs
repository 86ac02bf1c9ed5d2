/*
 * Flashes the Image by switching its color every 0.25 s for the requested time, then puts back the
 * color saved when the flash began.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GeneralBehaviour
{
    /// <summary>
    /// 让按钮闪烁一段时间以引起注意：按钮图片在高亮色与原色之间交替，结束后恢复原色
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class ButtonHighLighter : MonoBehaviour
    {
        private static readonly Color flashColor = Color.yellow;
        private const float interval = 0.25f;

        private Coroutine flashing;
        private Color oriColor;

        public void FlashOn(float seconds)
        {
            Image image = GetComponent<Image>();
            if (flashing != null)
            {
                // A running flash is stopped and its color restored first, so oriColor is never
                // taken while the image shows the highlight.
                StopCoroutine(flashing);
                image.color = oriColor;
            }
            oriColor = image.color;
            flashing = StartCoroutine(Flash(image, seconds));
        }

        IEnumerator Flash(Image image, float seconds)
        {
            // Example: 1 s switches at t = 0, 0.25, 0.5 and 0.75, giving highlight, original,
            // highlight, original. A value of 0 or less switches nothing.
            for (float t = 0; t < seconds; t += interval)
            {
                image.color = image.color == oriColor ? flashColor : oriColor;
                yield return new WaitForSeconds(interval);
            }
            image.color = oriColor;
            flashing = null;
        }
    }
}
