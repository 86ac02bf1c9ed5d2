// 替身：Unity 的 LayerMask（stand-in for UnityEngine.LayerMask over the project's layer table）
namespace UnityEngine
{
    public struct LayerMask
    {
        int m_Mask;

        /// <summary>
        /// The layer names are a fixed table here, while Unity reads them from the project's tag
        /// and layer settings.
        /// </summary>
        static readonly string[] s_names = new string[32];
        static LayerMask()
        {
            s_names[0] = "Default"; s_names[1] = "TransparentFX"; s_names[2] = "Ignore Raycast";
            s_names[4] = "Water"; s_names[5] = "UI"; s_names[9] = "Environment"; s_names[10] = "GeneralCtrller";
        }

        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++) if (s_names[i] != null && s_names[i] == layerName) return i;
            return -1;
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames != null) foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
