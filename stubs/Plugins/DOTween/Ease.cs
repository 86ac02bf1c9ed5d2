// 替身：DOTween 的缓动枚举与缓动公式（stand-in for DG.Tweening.Ease and its easing equations）
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc,
        InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    /// <summary>The standard (Penner) easing equations; time in [0,duration] gives a factor (0 at start, 1 at end).</summary>
    internal static class EaseManager
    {
        const float PiOver2 = (float)(Math.PI / 2), TwoPi = (float)(Math.PI * 2);

        public static float Evaluate(Ease ease, float time, float duration, float overshootOrAmplitude, float period)
        {
            // Time outside [0, duration] is clamped here, and a zero or negative duration gives 1.
            // DOTween's equations divide time by duration as given.
            if (duration <= 0f || ease == Ease.INTERNAL_Zero) return 1f;
            float t = time / duration;
            if (t < 0f) t = 0f; else if (t > 1f) t = 1f;
            if (ease == Ease.Unset) ease = DOTween.defaultEaseType;
            float s = overshootOrAmplitude;
            switch (ease)
            {
                // In this stub INTERNAL_Custom eases linearly. DOTween instead calls the tween's
                // custom ease function, such as one set from an AnimationCurve.
                case Ease.Linear: case Ease.INTERNAL_Custom: return t;
                case Ease.InSine: return 1f - MathF.Cos(t * PiOver2);
                case Ease.OutSine: return MathF.Sin(t * PiOver2);
                case Ease.InOutSine: return -0.5f * (MathF.Cos(MathF.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return Pow(t - 1f, 3) + 1f;
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return Pow(t, 4);
                case Ease.OutQuart: return 1f - Pow(t - 1f, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return Pow(t, 5);
                case Ease.OutQuint: return Pow(t - 1f, 5) + 1f;
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t == 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
                case Ease.OutExpo: return t == 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t == 0f || t == 1f) return t;
                    return t < 0.5f ? 0.5f * MathF.Pow(2f, 20f * t - 10f) : 1f - 0.5f * MathF.Pow(2f, -20f * t + 10f);
                case Ease.InCirc: return -(MathF.Sqrt(1f - t * t) - 1f);
                case Ease.OutCirc: return MathF.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc:
                    return t < 0.5f ? 0.5f * (1f - MathF.Sqrt(1f - 4f * t * t))
                                    : 0.5f * (MathF.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
                case Ease.InElastic: return InElastic(t, s, period == 0f ? 0.3f : period);
                case Ease.OutElastic: return 1f - InElastic(1f - t, s, period == 0f ? 0.3f : period);
                case Ease.InOutElastic:
                {
                    float p = period == 0f ? 0.45f : period;
                    return t < 0.5f ? 0.5f * InElastic(2f * t, s, p) : 1f - 0.5f * InElastic(2f - 2f * t, s, p);
                }
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
                case Ease.InOutBack:
                {
                    float k = s * 1.525f;
                    if (t < 0.5f) { float u = 2f * t; return 0.5f * u * u * ((k + 1f) * u - k); }
                    float v = 2f * t - 2f; return 0.5f * (v * v * ((k + 1f) * v + k) + 2f);
                }
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1f - OutBounce(1f - 2f * t)) : 0.5f * OutBounce(2f * t - 1f) + 0.5f;
                // The Flash eases ignore the period here. In DOTween the period sets the power of
                // each flash, from -1 to 1, with 0 balanced.
                case Ease.Flash: return Flash(t, s);
                case Ease.InFlash: return Flash(t * t, s);
                case Ease.OutFlash: return Flash(-t * (t - 2f), s);
                case Ease.InOutFlash: return Flash(InOut(t, 2), s);
                default: return t;
            }
        }

        static float Pow(float v, int n) { float r = 1f; for (int i = 0; i < n; i++) r *= v; return r; }

        static float InOut(float t, int n) => t < 0.5f ? 0.5f * Pow(2f * t, n) : 1f - 0.5f * MathF.Abs(Pow(2f * t - 2f, n));

        static float InElastic(float t, float amplitude, float period)
        {
            if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
            float a = amplitude, sh;
            if (a < 1f) { a = 1f; sh = period / 4f; }
            else sh = period / TwoPi * MathF.Asin(1f / a);
            float u = t - 1f;
            return -(a * MathF.Pow(2f, 10f * u) * MathF.Sin((u - sh) * TwoPi / period));
        }

        static float OutBounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
        }

        /// <summary>Triangle wave: the overshoot is the number of flashes (odd ends on the end value, even on the start).</summary>
        static float Flash(float t, float flashes)
        {
            int n = Math.Max(1, (int)MathF.Round(flashes));
            float x = t * n;
            int k = Math.Min((int)MathF.Floor(x), n - 1);
            float frac = x - k;
            return k % 2 == 0 ? frac : 1f - frac;
        }
    }
}
