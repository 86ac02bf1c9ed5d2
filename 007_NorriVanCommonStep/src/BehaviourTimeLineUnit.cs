/*
 * Holds Inspector settings for a PlayableDirector. Play jumps to startTime and plays in Hold wrap
 * mode, while Pause and Stop pass straight to the director. Each call does nothing without a
 * director. stopTime is not read here; CommonResponseBehaviour uses stopTime minus startTime as
 * its playing time and then calls Pause.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 用于触发TimeLine类型动画的行为，可以控制开始时间和结束时间
    /// </summary>
    [Serializable]
    public class BehaviourTimeLineUnit
    {
        public PlayableDirector playableDirector;

        public float startTime=0;
        public float stopTime=0;

        internal void Play()
        {
            if (null != playableDirector)
            {
                playableDirector.extrapolationMode = DirectorWrapMode.Hold;
                playableDirector.initialTime = startTime;
                playableDirector.time = startTime;
                // Evaluate applies the frame at startTime at once, before playback begins.
                playableDirector.Evaluate();              
                playableDirector.Play();
            }
        }

        internal void Pause()
        {
            if (null != playableDirector)
            {
                playableDirector.Pause();
            }
        }

        internal void Stop()
        {
            if (null != playableDirector)
            {
                playableDirector.Stop();
            }
        }
    }
}
