/*
 * Plays a PlayableDirector from timeOfStarting to timeOfEnding and pauses it once that span has
 * passed. Hold extrapolation keeps the last evaluated frame showing after the pause.
 */
using GeneralBehaviour;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.Playables;

namespace NorriVan.InterAni
{
    public class TFIAPalyableDirectorBody : InterAniUnitBody
    {
        public PlayableDirector playableDirector;
        [Tooltip("以秒为单位的起始时间")]
        public float timeOfStarting;
        [Tooltip("以秒为单位的终止时间")]
        public float timeOfEnding;
        public override void InitializeAtStart()
        {
            // Example: 2 s to 5 s gives 3 s. Unlike most units, there is no 0.5 s floor here.
            length = timeOfEnding-timeOfStarting;
        }
        internal override void Play()
        {
            base.Play();
            if (playableDirector != null)
            {
                playableDirector.extrapolationMode = DirectorWrapMode.Hold;
                playableDirector.initialTime = timeOfStarting;
                playableDirector.time = timeOfStarting;
                // Evaluate applies the start frame at once, before playback advances.
                playableDirector.Evaluate();
                playableDirector.Play();
                // Sets the root playable's speed back to 1 on each Play.
                playableDirector.playableGraph.GetRootPlayable(0).SetSpeed(1);
            }
        }
        internal override void Stop()
        {
            Debug.Log("Pause");
            if (playableDirector != null)
            {
                playableDirector.extrapolationMode = DirectorWrapMode.Hold;
                playableDirector.Pause();
            }
            base.Stop();
        }
        protected override void Update()
        {
            base.Update();
            // Measured in seconds since Play. Stop clears isPlaying, so it is called only once per
            // run.
            if (isPlaying && (Time.time - startTime) >= length)
            {
                Stop();
            }
        }
    }
}
