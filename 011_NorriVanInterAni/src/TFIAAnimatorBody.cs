/*
 * Fires one trigger on an Animator, found on transformWithAnimator or, if that is unset, on this
 * object.
 */
using GeneralBehaviour;
using NorriVan.Course;
using UnityEngine;

namespace NorriVan.InterAni
{
    public class TFIAAnimatorBody : InterAniUnitBody
    {
        public Transform transformWithAnimator;
        private Animator mainAnimator;
        public string triggerName;
        public override void InitializeAtStart()
        {
            if (transformWithAnimator == null)
            {
                transformWithAnimator = transform;
            }
            mainAnimator = transformWithAnimator.GetComponent<Animator>();
        }

        internal override void Play()
        {
            base.Play();
            Debug.Log("mainAnimator.layerCount : " + mainAnimator.layerCount);
            // Length is read at Play from the state each layer is in before the trigger fires, and
            // it only grows across plays; layers in states of 2 s and 1.2 s give 2.
            // InitializeAtStart leaves it at 0.5, which is the value the step sees when it
            // computes its own length.
            for (int i = 0; i < mainAnimator.layerCount; i++)
            {
                AnimatorStateInfo animatorStateInfo = mainAnimator.GetCurrentAnimatorStateInfo(i);
                length = Mathf.Max(length, animatorStateInfo.length);
            }
            mainAnimator.SetTrigger(triggerName);
        }
        internal override void Resume()
        {
            base.Resume();
        }
        protected override void Update()
        {
            base.Update();
        }
    }
}
