/*
 * Scales each renderer's starting material color by a float clamped to 0..1, which dims or
 * restores it. Start picks the renderers, falling back to every child renderer, and records their
 * colors in oriColors. Show always multiplies those recorded colors rather than the current ones,
 * so repeated calls do not compound. Reset writes the recorded colors back.
 */
using UnityEngine;


namespace Wormhole
{
    /// <summary>
    /// 浮点数转颜色亮度
    /// </summary>
    public class DispFloatToColorBrightness : DisplayBase
    {
        [Header("要改变颜色的目标渲染组件，为空的话直接遍历所有子物体")]
        public Renderer[] targetRenderers;

        Color[] oriColors;



        void Start()
        {
            if (targetRenderers == null||targetRenderers .Length ==0)
            {
                targetRenderers = this.transform.GetComponentsInChildren<Renderer>();
            }
            if (targetRenderers!=null&& targetRenderers.Length!=0)
            {
                oriColors = new Color[targetRenderers.Length];
                for (int i = 0, count = targetRenderers.Length; i<count; i++)
                {
                    oriColors[i] = targetRenderers[i].material.color;
                }
            }
        }



        /// <summary>
        /// 异步方法中调用此方法
        /// </summary>
        /// <param name="value"></param>
        public void Show(float value)
        {
            OnStartShow();

            // With the clamp, the result ranges from black at 0 up to the original color at 1 and
            // never exceeds the original.
            value = Mathf.Clamp(value, 0, 1);
            if (targetRenderers != null)
            {
                for (int i = 0, count = targetRenderers.Length; i < count; i++)
                {
                    // Unity's color-times-float scales all four channels, alpha included: an
                    // original of (1, 0.5, 0.2, 1) with value 0.5 becomes (0.5, 0.25, 0.1, 0.5).
                    targetRenderers[i].material.color = oriColors[i] * value;
                }
            }
        }

        public override void Reset()
        {
            if (targetRenderers != null)
            {
                for (int i = 0, count = targetRenderers.Length; i < count; i++)
                {
                    targetRenderers[i].material.color = oriColors[i] ;
                }
            }
        }
    }
}
