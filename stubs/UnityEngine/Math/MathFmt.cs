// 替身：Unity 数学类型的 ToString 格式辅助（stand-in helper for UnityEngine math ToString formatting）
using System.Globalization;

namespace UnityEngine
{
    internal static class MathFmt
    {
        internal static string F(float v, string format, string def = "F2")
        {
            return v.ToString(string.IsNullOrEmpty(format) ? def : format, CultureInfo.InvariantCulture.NumberFormat);
        }
    }
}
