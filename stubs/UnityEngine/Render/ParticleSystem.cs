// 替身：Unity 的 ParticleSystem、MainModule、ParticleSystemSimulationSpace（stand-in for UnityEngine.ParticleSystem; no particles, playback state and time only）
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] ParticleSystemSimulationSpace m_SimulationSpace = ParticleSystemSimulationSpace.Local;
        [SerializeField] float m_GravityModifier;
        [SerializeField] float m_Duration = 5f;
        [SerializeField] bool m_Looping = true;
        /// <summary>
        /// No code here reads this flag, so a system plays only after an explicit Play call. In
        /// Unity, a system with playOnAwake set starts by itself when it becomes active.
        /// </summary>
        [SerializeField] bool m_PlayOnAwake = true;

        [NonSerialized] bool m_Playing, m_Paused;

        /// <summary>Playback position in seconds.</summary>
        [field: NonSerialized] public float time { get; set; }
        public bool isPlaying => m_Playing && !m_Paused;

        /// <summary>Like Unity's module structs: a handle whose setters write through to the system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            public ParticleSystemSimulationSpace simulationSpace { get => m_System.m_SimulationSpace; set => m_System.m_SimulationSpace = value; }
            public float gravityModifierMultiplier { get => m_System.m_GravityModifier; set => m_System.m_GravityModifier = value; }
            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public bool loop { get => m_System.m_Looping; set => m_System.m_Looping = value; }
            public bool playOnAwake { get => m_System.m_PlayOnAwake; set => m_System.m_PlayOnAwake = value; }
        }

        public MainModule main => new MainModule(this);

        IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (!ps.m_Playing) ps.time = 0f;
                ps.m_Playing = true;
                ps.m_Paused = false;
                Engine.frameUpdate -= ps.Tick;
                Engine.frameUpdate += ps.Tick;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                if (ps.m_Playing) ps.m_Paused = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Playing = false;
                ps.m_Paused = false;
                ps.time = 0f;
                Engine.frameUpdate -= ps.Tick;
            }
        }

        /// <summary>No particles are kept, so there is nothing to remove.</summary>
        public void Clear(bool withChildren = true) { }

        void Advance(float dt)
        {
            time += dt;
            if (time < m_Duration) return;
            if (m_Looping && m_Duration > 0f) time %= m_Duration;
            else { time = m_Duration; m_Playing = false; m_Paused = false; }
        }

        void Tick()
        {
            if (this == null || !m_Playing) { Engine.frameUpdate -= Tick; return; }
            if (m_Paused || !gameObject.activeInHierarchy) return;
            Advance(Time.deltaTime);
        }
    }
}
