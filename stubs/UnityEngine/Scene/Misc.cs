// 替身：Unity 的 QualitySettings、Hash128、GUIUtility、SleepTimeout、LogOption 与 AOT 特性（stand-in for these small UnityEngine types）
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum SkinWeights { OneBone = 1, TwoBones = 2, FourBones = 4, Unlimited = 255 }
    public enum LogOption { None = 0, NoStacktrace = 1 }

    public static class QualitySettings
    {
        /// <summary>
        /// This is only a stored value. Unlike Unity, it is not tied to a quality level and does
        /// not change skinning.
        /// </summary>
        public static SkinWeights skinWeights { get; set; } = SkinWeights.FourBones;
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public class GUIUtility
    {
        /// <summary>The system clipboard of this process.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    /// <summary>A 128-bit hash; the stand-in computes it as MD5 of the UTF-8 text (Unity uses SpookyHash).</summary>
    public struct Hash128 : IEquatable<Hash128>
    {
        readonly ulong m_u64_0, m_u64_1;
        Hash128(ulong a, ulong b) { m_u64_0 = a; m_u64_1 = b; }
        public bool isValid => m_u64_0 != 0 || m_u64_1 != 0;

        public static Hash128 Compute(string data)
        {
            byte[] h = MD5.HashData(Encoding.UTF8.GetBytes(data ?? ""));
            return new Hash128(BitConverter.ToUInt64(h, 0), BitConverter.ToUInt64(h, 8));
        }
        public override string ToString() => m_u64_0.ToString("x16") + m_u64_1.ToString("x16");
        public bool Equals(Hash128 o) => m_u64_0 == o.m_u64_0 && m_u64_1 == o.m_u64_1;
        public override bool Equals(object o) => o is Hash128 h && Equals(h);
        public override int GetHashCode() => m_u64_0.GetHashCode() ^ m_u64_1.GetHashCode();
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
    }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
