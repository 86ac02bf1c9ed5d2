// 替身：Unity 的 Gradient、GradientColorKey、GradientAlphaKey、GradientMode（stand-in for UnityEngine.Gradient: Evaluate over the keys）
using System;

namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1 }

    [Serializable] public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    [Serializable] public struct GradientAlphaKey { public float alpha; public float time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

    /// <summary>Keys are kept sorted by time by the caller, as in the Inspector; the default is opaque white.</summary>
    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// These keys are plain public arrays here, so editing one element changes the gradient at
        /// once. Unity's colorKeys and alphaKeys return copies, so edits count only once the array
        /// is assigned back.
        /// </summary>
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode = GradientMode.Blend;

        public Color Evaluate(float time)
        {
            Color c = Pick(colorKeys.Length, i => colorKeys[i].time, i => (Vector4)colorKeys[i].color, time, Color.white);
            Vector4 a = Pick(alphaKeys.Length, i => alphaKeys[i].time, i => new Vector4(alphaKeys[i].alpha, 0, 0, 0), time, Vector4.one);
            c.a = a.x;
            return c;
        }

        Vector4 Pick(int n, Func<int, float> at, Func<int, Vector4> value, float t, Vector4 none)
        {
            if (n == 0) return none;
            if (t <= at(0)) return value(0);
            for (int i = 1; i < n; i++)
                if (t <= at(i))
                {
                    if (mode == GradientMode.Fixed) return value(i);
                    float span = at(i) - at(i - 1);
                    return Vector4.Lerp(value(i - 1), value(i), span > 0f ? (t - at(i - 1)) / span : 1f);
                }
            return value(n - 1);
        }
    }
}
