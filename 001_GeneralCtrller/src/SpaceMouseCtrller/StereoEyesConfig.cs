/*
 * Base for stereo display settings. Start pushes the separation and then the convergence to the
 * abstract hooks, and each subclass decides how to apply them.
 */
using UnityEngine;

namespace GeneralCtrller.SpaceMouseCtrller
{
    /// <summary>
    /// 立体显示的双眼参数：瞳距与汇聚距离，子类按各自的显示方式应用
    /// </summary>
    public abstract class StereoEyesConfig : MonoBehaviour
    {
        [Tooltip("根据视距动态调整瞳距与汇聚距离")]
        public bool useDynamicSeparationConvergence = false;
        [Tooltip("左眼对应左画面，否则左右互换")]
        public bool leftIsLeft = true;
        [Tooltip("瞳距，一般为0.064")]
        public float stereoSeparation = 0.064f;
        [Tooltip("汇聚距离")]
        public float stereoConvergence = 1f;

        /// <summary>
        /// A subclass that overrides Start must call base.Start, or the initial values are never
        /// applied.
        /// </summary>
        protected virtual void Start()
        {
            OnSetSeparation();
            OnSetConvergence();
        }

        protected abstract void OnSetSeparation();
        protected abstract void OnSetConvergence();
    }
}
