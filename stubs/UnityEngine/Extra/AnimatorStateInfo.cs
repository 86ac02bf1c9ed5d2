// 替身：Unity 的 AnimatorStateInfo（stand-in for UnityEngine.AnimatorStateInfo: the Animator stand-in's current state）
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; }
        /// <summary>Seconds of the state.</summary>
        public float length { get; }
        internal AnimatorStateInfo(int fullPathHash, float length) { this.fullPathHash = fullPathHash; this.length = length; }
    }
}
