// 替身：Unity 的 Light、LightType、TextMesh（stand-in for UnityEngine.Light and TextMesh; state only）
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float range = 10f;
        public float intensity = 1f;
        public Color color = Color.white;
    }

    public sealed class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
    }
}
