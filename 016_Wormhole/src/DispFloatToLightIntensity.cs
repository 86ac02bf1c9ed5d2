/*
 * Sets a light's intensity straight from a float. Start records the light's initial intensity, and
 * Reset puts it back.
 */
using UnityEngine;



namespace Wormhole
{
    /// <summary>
    /// 浮点数转灯光的亮度
    /// </summary>
    public class DispFloatToLightIntensity : DisplayBase
    {
        [Header("要改变亮度的灯光")]
        public Light targetLight;

        float oriValue;

        public void Show(float value)
        {
            OnStartShow();

            if (targetLight != null)
            {
                // The value is applied with no clamping or scaling, so 2.5 becomes an intensity of
                // 2.5.
                targetLight.intensity = value;
            }
        }

        void Start()
        {
            if (targetLight != null)
            {
                oriValue = targetLight.intensity;
            }
        }

        public override void Reset()
        {
            if (targetLight != null)
            {
                targetLight.intensity = oriValue;
            }
        }
    }


}
