/*
 * Passes play, pause and continue from a root object to its aniBody. It uses the section methods
 * when the body has at least one section and the default methods otherwise. Without an aniBody
 * each control call does nothing and Progress is 0.
 */
using UnityEngine;

namespace NorriVan.SimpleAni
{
    /// <summary>
    /// 简单动画资源的根物体脚本：把播放、暂停、从头播放交给动画体，有分段时按分段执行
    /// </summary>
    public class SimpleAniSrc : MonoBehaviour
    {
        public SimpleAniBody aniBody;

        /// <summary>
        /// 当前播放进度，0~1
        /// </summary>
        public float Progress { get { return aniBody != null ? aniBody.progress : 0; } }

        /// <summary>
        /// This reads aniBody with no null check, so it is only used after the callers have tested
        /// aniBody. An empty array counts as having no sections.
        /// </summary>
        bool HaveSections { get { return aniBody.aniSections != null && aniBody.aniSections.Length > 0; } }

        public void ContinuePlay()
        {
            if (aniBody == null) return;
            if (HaveSections) aniBody.ContinuePlaySection();
            else aniBody.ContinuePlayDefault();
        }

        public void Pause()
        {
            if (aniBody == null) return;
            if (HaveSections) aniBody.PauseSection();
            else aniBody.PauseDefault();
        }

        public void PlayFromStart(int aniSectionNum)
        {
            if (aniBody == null) return;
            if (HaveSections) aniBody.PlaySectionFromStart(aniSectionNum);
            else aniBody.PlayDefaultFromStart();
        }
    }
}
