/*
 * Plays one named clip on a legacy Animation component, found on transformWithAni or, if that is
 * unset, on this object.
 */
using GeneralBehaviour;
using NorriVan.Course;
using UnityEngine;

namespace NorriVan.InterAni
{
    public class TFIAAnimationBody : InterAniUnitBody
    {
        [Tooltip("对应的Animation组件所在的物体，不指定则默认为本组件所在的物体")]
        public Transform transformWithAni;
        private Animation mainAnimation;
        [Tooltip("本动画单元所要播放的动画剪辑名称")]
        public string animationName;
        public override void InitializeAtStart()
        {
            if (transformWithAni == null)
            {
                transformWithAni = transform;
            }
            mainAnimation = transformWithAni.GetComponent<Animation>();
            // Never less than the 0.5 s base length; a 3 s clip gives 3.
            length = Mathf.Max(length, mainAnimation.GetClip(animationName).length);
        }

        internal override void Play()
        {
            base.Play();
            if (mainAnimation.GetClip(animationName) != null)
            {
                // Speed is set back to 1 on each Play, whatever it was before.
                mainAnimation[animationName].speed = 1f;
                mainAnimation.Play(animationName);
            }
        }
        internal override void Resume()
        {
            base.Resume();
            if (mainAnimation.GetClip(animationName) != null)
            {
                // Resume only rewinds the clip to its start; it does not start playback.
                mainAnimation.Rewind(animationName);
            }
        }
        protected override void Update()
        {
            base.Update();
        }
    }
}
