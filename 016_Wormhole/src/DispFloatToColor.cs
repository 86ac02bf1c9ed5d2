/*
 * Maps a float to a color sampled from a gradient and paints that color onto a set of renderers'
 * materials. Start picks the renderers, falling back to every child renderer when none are
 * assigned, and records each material color in oriColors. Show overwrites those colors, and Reset
 * writes the recorded ones back.
 */
using UnityEngine;



namespace Wormhole
{
	/// <summary>
	/// 浮点数转颜色显示
	/// </summary>
	public class DispFloatToColor : DisplayBase
	{
		[Header("要改变颜色的目标渲染组件，为空的话直接遍历所有子物体")]
		public Renderer[] targetRenderers;
		[Header("根据Show方法收到的Float值（0-1之间）确定再Gradient的之间取出颜色来使用")]
		public Gradient gradient;



		private float value;
		/// <summary>
		/// Starting material colors, kept in the same order as targetRenderers so Reset can pair
		/// them by index.
		/// </summary>
		Color[] oriColors;

		void Start()
		{
			if (targetRenderers == null || targetRenderers.Length == 0)
			{
				targetRenderers = this.transform.GetComponentsInChildren<Renderer>();
			}
			if (targetRenderers != null && targetRenderers.Length != 0)
			{
				oriColors = new Color[targetRenderers.Length];
				for (int i = 0, count = targetRenderers.Length; i < count; i++)
				{
					oriColors[i] = targetRenderers[i].material.color;
				}
			}
		}




		public void Show(float _value)
		{
			OnStartShow();

			// Clamping keeps the gradient lookup in range: 1.7 samples the gradient's end color,
			// and -0.2 samples its start color.
			value = Mathf.Clamp(_value, 0, 1);
			if (targetRenderers != null)
			{
				Color tc = gradient.Evaluate(value);
				foreach (Renderer renderer in targetRenderers)
				{
					renderer.material.color = tc;
				}
			}
		}

        public override void Reset()
        {
			if (targetRenderers != null)
			{
				for(int i =0,count= targetRenderers.Length;i<count;i++)
                {
					targetRenderers[i].material.color = oriColors[i];
				}
			}
		}
    }
}
