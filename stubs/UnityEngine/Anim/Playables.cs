// 替身：Unity 的 PlayableDirector、PlayState、DirectorWrapMode（stand-in for UnityEngine.Playables.PlayableDirector; timeline time advances with the frame loop, no tracks are evaluated）
using System;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1, Delayed = 2 }
    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }

    public class PlayableDirector : Behaviour
    {
        [SerializeField] double m_Duration;
        public double initialTime;
        public DirectorWrapMode extrapolationMode = DirectorWrapMode.Hold;
        public bool playOnAwake = true;

        [NonSerialized] bool m_GraphValid;   // Unity builds the playable graph on Play/Evaluate and destroys it on Stop

        [NonSerialized] public double time;
        [field: NonSerialized] public PlayState state { get; private set; } = PlayState.Paused;

        /// <summary>Length of the timeline in seconds; settable in the stand-in since there is no timeline asset.</summary>
        public double duration { get => m_Duration; set => m_Duration = Math.Max(0.0, value); }

        /// <summary>Speed of the graph's root playable (1 after each build of the graph).</summary>
        [NonSerialized] internal double standInSpeed = 1.0;
        internal bool standInGraphValid => m_GraphValid;
        public PlayableGraph playableGraph => new PlayableGraph(this);

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public void Play()
        {
            if (!m_GraphValid) { time = initialTime; m_GraphValid = true; }
            state = PlayState.Playing;
            played?.Invoke(this);
        }

        public void Pause()
        {
            state = PlayState.Paused;
            paused?.Invoke(this);
        }

        public void Resume()
        {
            if (!m_GraphValid) { time = initialTime; m_GraphValid = true; }
            state = PlayState.Playing;
        }

        public void Stop()
        {
            bool wasValid = m_GraphValid;
            m_GraphValid = false;
            standInSpeed = 1.0;
            state = PlayState.Paused;
            time = initialTime;
            if (wasValid) stopped?.Invoke(this);
        }

        /// <summary>Builds the graph if needed and samples it at the current time (no tracks to sample here).</summary>
        public void Evaluate() { m_GraphValid = true; }

        void Awake()
        {
            if (playOnAwake) Play();
        }

        void Update()
        {
            if (state != PlayState.Playing) return;
            time += Time.deltaTime * standInSpeed;
            if (time < m_Duration) return;
            switch (extrapolationMode)
            {
                case DirectorWrapMode.Loop: time = m_Duration > 0.0 ? time % m_Duration : 0.0; break;
                case DirectorWrapMode.Hold: time = m_Duration; break;
                default: Stop(); break;
            }
        }
    }
}
