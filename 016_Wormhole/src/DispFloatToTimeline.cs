/*
 * Controls a Timeline PlayableDirector in two ways. Show() plays from timeOfStarting at normal
 * speed, and Update pauses playback once timeOfEnding minus timeOfStarting seconds of game time
 * have passed. Show(float) jumps to a time derived from the value and freezes there at speed 0.
 * Reset rewinds to 0, restores speed 1 and stops the director.
 */
using UnityEngine;
using UnityEngine.Playables;


namespace Wormhole
{
    /// <summary>
    /// 浮点数转指定时间线反应
    /// </summary>
    public class DispFloatToTimeline : DisplayBase
    {
        [Header("要定位控制的Timeline组件（PlayableDirector）")]
        public PlayableDirector playableDirector;

        [Header("不用数值驱动时，指定起始时间(单位：秒）")]
        public float timeOfStarting;
        [Header("不用数值驱动时，指定终止时间(单位：秒）")]
        public float timeOfEnding;

        [Header("传入的值是否要缩放，这个是缩放比例（仅对数值驱动时有效）")]
        public float valueRatio = 1;

        float value;

        /// <summary>
        /// isPlaying, length and startTime are written by Show() and read by Update to decide when
        /// to pause.
        /// </summary>
        bool isPlaying = false;
        float length;
        float startTime;

        public float TimeOfStarting
        {
            get => timeOfStarting;
            set => timeOfStarting = value;
        }

        /// <summary>
        /// 为了兼容unity event的驱动
        /// </summary>
        /// <param name="f"></param>
        public void SetTimeOfStarting(float f)
        {
            timeOfStarting = f;
        }

        public float TimeOfEnding
        {
            get => timeOfEnding;
            set => timeOfEnding = value;
        }
        /// <summary>
        /// 为了兼容unity event的驱动
        /// </summary>
        /// <param name="f"></param>
        public void SetTimeOfEnding(float f)
        {
            timeOfEnding = f;
        }

        /// <summary>
        /// 异步方法中调用此方法
        /// </summary>
        public void Show()
        {
            OnStartShow();

            if (playableDirector != null)
            {
                // Hold keeps the last frame displayed when time runs past the end, instead of
                // looping or clearing it.
                playableDirector.extrapolationMode = DirectorWrapMode.Hold;
                playableDirector.initialTime = timeOfStarting;
                playableDirector.time = timeOfStarting;
                // Evaluate applies the starting frame at once, before playback advances.
                playableDirector.Evaluate();
                playableDirector.Play();
                // Speed 1 undoes the 0 that Show(float) sets, so playback actually moves forward.
                playableDirector.playableGraph.GetRootPlayable(0).SetSpeed(1);
                isPlaying = true;
                // For example, a start of 2 s and an end of 5 s gives a length of 3, so Update
                // pauses three seconds after this call.
                length = timeOfEnding - timeOfStarting;
                startTime = Time.time;
            }
        }

        /// <summary>
        /// 异步方法中调用此方法
        /// </summary>
        /// <param name="_value"></param>
        public void Show(float _value)
        {
            OnStartShow();

            if (playableDirector != null)
            {
                // The input is multiplied by valueRatio and clamped to the timeline: with ratio 10
                // and duration 4, 0.25 maps to 2.5 s and 0.6 maps to 4 s.
                value = Mathf.Clamp(_value * valueRatio, 0, (float)playableDirector.duration);
                playableDirector.extrapolationMode = DirectorWrapMode.Hold;
                playableDirector.initialTime = value;
                playableDirector.time = value;
                playableDirector.Evaluate();
                playableDirector.Play();
                // Speed 0 keeps the director on the chosen frame even though it has been told to
                // play.
                playableDirector.playableGraph.GetRootPlayable(0).SetSpeed(0);
            }
        }

        protected void Update()
        {
            // The elapsed time is measured with scaled game time from Time.time.
            if (isPlaying && Time.time - startTime >= length)
            {
                playableDirector.extrapolationMode = DirectorWrapMode.Hold;
                playableDirector.Pause();
            }
        }

        public override void Reset()
        {
            if(playableDirector != null)
            {
                // The rewind also restores speed 1 before stopping, so the next Play does not
                // start frozen at speed 0.
                playableDirector.initialTime = 0;
                playableDirector.time = 0;
                playableDirector.Evaluate();
                playableDirector.playableGraph.GetRootPlayable(0).SetSpeed(1);
                playableDirector.Stop();
            }
            else
            {
                Debug.Log("条件（playableDirector != null ）不满足");
            }
        }
    }
}
