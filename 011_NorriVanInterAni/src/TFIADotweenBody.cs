/*
 * Plays and pauses DOTween tweens by id through a DOTweenAnimation, which is taken from this
 * object when none is assigned.
 */
using DG.Tweening;
using GeneralBehaviour;
using NorriVan.Course;
using UnityEngine;

namespace NorriVan.InterAni
{
    public class TFIADotweenBody : InterAniUnitBody
    {
        public DOTweenAnimation tweenAnimation;
        public string tweenID;
        private void Start()
        {
        }
        public override void InitializeAtStart()
        {
            base.InitializeAtStart();
            if (tweenAnimation == null)
            {
                tweenAnimation = transform.GetComponent<DOTweenAnimation>();
            }
            // The step's length uses this component's duration, never less than 0.5 s.
            length = Mathf.Max(length, tweenAnimation.duration);
        }
        internal override void Play()
        {
            base.Play();
            tweenAnimation?.DOPlayById(tweenID);
        }
        internal override void Stop()
        {
            base.Stop();
            // Pauses, rather than kills, the tweens with tweenID.
            tweenAnimation?.DOPauseAllById(tweenID);
        }
        protected override void Update()
        {
            base.Update();
        }
    }
}
