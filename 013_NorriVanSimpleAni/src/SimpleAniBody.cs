/*
 * Tracks whether an animation is playing and how far it has got, as a progress from 0 to 1. Update
 * adds frame time divided by duaration and stops at 1, where progress stays. Play, pause and
 * continue come in two sets, default and section, and subclasses can override either set. In this
 * base class both sets only change the flags, and section play also stores the section number as
 * given. Continue resumes only while progress is below 1.
 */
using System;
using UnityEngine;

namespace NorriVan.SimpleAni
{
    /// <summary>
    /// 动画体基类：记录播放状态与进度（按时长计时），子类驱动具体的动画播放器
    /// </summary>
    public class SimpleAniBody : MonoBehaviour
    {
        /// <summary>
        /// 动画分段：aniStateName 由子类解释（如 "起始-结束" 秒），ShowName 为界面上的名称
        /// </summary>
        [Serializable]
        public class Section
        {
            public string aniStateName;
            [SerializeField]
            private string showName;
            public string ShowName { get { return showName; } set { showName = value; } }
        }

        public Section[] aniSections;

        protected float duaration;//当前播放的时长
        internal bool isPlaying;
        internal float progress;
        internal int CurAniSectionNum { get; private set; }

        protected virtual void Awake()
        {
            CurAniSectionNum = 0;
        }

        protected virtual void Update()
        {
            if (!isPlaying) return;
            // Example: with duaration 2 and 0.02 s frames, each frame adds 0.01, so progress
            // reaches 1 after 100 frames. A duaration of 0 or less jumps straight to 1 instead of
            // dividing by zero.
            progress = duaration > 0 ? Mathf.Min(1, progress + Time.deltaTime / duaration) : 1;
            //播放完毕停在最后
            if (progress >= 1) isPlaying = false;
        }

        internal bool IsRightAniSectionNum(int aniSectionNum)
        {
            return aniSections != null && aniSectionNum >= 0 && aniSectionNum < aniSections.Length;
        }

        internal virtual void PlayDefaultFromStart()
        {
            progress = 0;
            isPlaying = true;
        }
        internal virtual void PauseDefault()
        {
            isPlaying = false;
        }
        internal virtual void ContinuePlayDefault()
        {
            isPlaying = progress < 1;
        }

        internal virtual void PlaySectionFromStart(int aniSectionNum)
        {
            CurAniSectionNum = aniSectionNum;
            progress = 0;
            isPlaying = true;
        }
        internal virtual void PauseSection()
        {
            isPlaying = false;
        }
        internal virtual void ContinuePlaySection()
        {
            isPlaying = progress < 1;
        }
    }
}
