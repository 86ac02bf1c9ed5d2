// 替身：Unity 的旧版 Animation、AnimationState、AnimationClip、WrapMode（stand-in for legacy UnityEngine.Animation; clip time advances with the frame loop, no curves are applied）
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        [SerializeField] float m_Length;
        public float frameRate = 60f;
        public bool legacy = true;
        public WrapMode wrapMode = WrapMode.Default;

        /// <summary>Seconds. Settable in the stand-in, since there are no curves to measure it from.</summary>
        public float length { get => m_Length; set => m_Length = Mathf.Max(0f, value); }
    }

    public sealed class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float time;
        public float speed = 1f;
        public float weight;
        public bool enabled;
        public WrapMode wrapMode = WrapMode.Default;

        public float length => clip != null ? clip.length : 0f;

        public float normalizedTime
        {
            get => length > 0f ? time / length : 0f;
            set => time = value * length;
        }
    }

    public sealed class Animation : Behaviour
    {
        /// <summary>The default clip.</summary>
        public AnimationClip clip;
        [SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
        public bool playAutomatically = true;
        public WrapMode wrapMode = WrapMode.Default;

        readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();

        void EnsureStates()
        {
            if (clip != null && !m_States.ContainsKey(clip.name)) AddState(clip, clip.name);
            if (m_Animations == null) return;
            foreach (AnimationClip c in m_Animations)
                if (c != null && !m_States.ContainsKey(c.name)) AddState(c, c.name);
        }

        void AddState(AnimationClip c, string stateName) =>
            m_States[stateName] = new AnimationState { name = stateName, clip = c, wrapMode = wrapMode };

        public AnimationState this[string name]
        {
            get
            {
                EnsureStates();
                return name != null && m_States.TryGetValue(name, out AnimationState s) ? s : null;
            }
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in m_States.Values) if (s.enabled) return true;
                return false;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.enabled;
        }

        public bool Play()
        {
            if (clip == null) return false;
            return Play(clip.name);
        }

        /// <summary>Plays the state and stops the others; a state that is already playing is not rewound (Unity's rule).</summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState s in m_States.Values)
                if (s != state && s.enabled) { s.enabled = false; s.time = 0f; }
            state.enabled = true;
            state.weight = 1f;
            return true;
        }

        /// <summary>Stops and rewinds every state.</summary>
        public void Stop()
        {
            foreach (AnimationState s in m_States.Values) { s.enabled = false; s.time = 0f; }
        }

        public AnimationClip GetClip(string name) => this[name]?.clip;

        public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0f; }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null) { s.enabled = false; s.time = 0f; }
        }

        void OnEnable()
        {
            if (playAutomatically && clip != null) Play();
        }

        void Update()
        {
            float dt = Time.deltaTime;
            foreach (AnimationState s in m_States.Values)
            {
                if (!s.enabled) continue;
                s.time += dt * s.speed;
                float len = s.length;
                if (s.time >= 0f && s.time < len) continue;
                WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : (s.clip != null ? s.clip.wrapMode : WrapMode.Default);
                // PingPong wraps forward here just as Loop does, unlike Unity, where PingPong
                // plays the clip backward on every second pass.
                if ((mode == WrapMode.Loop || mode == WrapMode.PingPong) && len > 0f)
                    s.time = Mathf.Repeat(s.time, len);
                else if (mode == WrapMode.ClampForever)
                    s.time = Mathf.Clamp(s.time, 0f, len);
                else { s.enabled = false; s.time = 0f; }
            }
        }
    }
}
