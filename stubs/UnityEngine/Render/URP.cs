// 替身：URP 的 UniversalAdditionalCameraData（stand-in for UnityEngine.Rendering.Universal camera data; state only）
namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None = 0, FastApproximateAntialiasing = 1, SubpixelMorphologicalAntiAliasing = 2, TemporalAntiAliasing = 3 }
    public enum AntialiasingQuality { Low = 0, Medium = 1, High = 2 }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        /// <summary>
        /// These fields only hold values; unlike URP, setting them changes nothing in rendering.
        /// </summary>
        public AntialiasingMode antialiasing = AntialiasingMode.None;
        public AntialiasingQuality antialiasingQuality = AntialiasingQuality.High;
        public bool renderPostProcessing;
        public bool stopNaN;
        public bool dithering;
        public bool renderShadows = true;
        public LayerMask volumeLayerMask = 1;
        public Transform volumeTrigger;
    }
}
