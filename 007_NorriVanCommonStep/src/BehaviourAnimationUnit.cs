/*
 * Holds Inspector settings for playing a legacy Animation component. Play does nothing without an
 * Animation, plays the default clip when clipName is empty, and otherwise plays the clip named by
 * clipName.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 用于触发通过Unity默认Animation的方式
    /// </summary>
    [Serializable]
    public class BehaviourAnimationUnit
    {
        public Animation animation;
        public string clipName = "";
        internal void Play()
        {
            if(null!= animation)
            {
                if (clipName.Equals(""))
                {
                    animation.Play();
                }
                else
                {
                    animation.Play(clipName);
                }
            }
        }
    }
}
