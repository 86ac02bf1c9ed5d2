// 替身：Unity 的 TrailRenderer（stand-in for UnityEngine.TrailRenderer: no renderer, the trail's settings are held）
namespace UnityEngine
{
    public sealed class TrailRenderer : Renderer
    {
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        /// <summary>Seconds a trail point lives.</summary>
        public float time = 5f;
    }
}
