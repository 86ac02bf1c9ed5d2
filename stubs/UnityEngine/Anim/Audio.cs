// 替身：Unity 的 AudioClip、AudioSource、AudioListener（stand-in for UnityEngine audio; samples kept in memory, playback time advances with the frame loop, no sound output）
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] m_Data;   // interleaved samples; null = silence
        AudioClip m_DataOwner;   // Object.Instantiate copies members: a copy shares the samples until its first write

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
            {
                Debug.LogError("AudioClip.Create: length, channels and frequency must be greater than zero");
                return null;
            }
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }

        public delegate void PCMReaderCallback(float[] data);
        PCMReaderCallback m_Reader;   // a streamed clip's source, pulled as the clip plays
        double m_ReadPos;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
        {
            AudioClip c = Create(name, lengthSamples, channels, frequency, stream);
            if (c == null || pcmreadercallback == null) return c;
            if (stream) { c.m_Reader = pcmreadercallback; return c; }
            for (int off = 0; off < lengthSamples; off += 4096)   // a clip that is not streamed is read whole now
            {
                var chunk = new float[Math.Min(4096, lengthSamples - off) * channels];
                pcmreadercallback(chunk);
                c.SetData(chunk, off);
            }
            return c;
        }

        /// <summary>A streamed clip asks its reader for the samples that dt seconds of playing take.</summary>
        internal void Pull(float dt)
        {
            if (m_Reader == null) return;
            int before = (int)m_ReadPos;
            m_ReadPos += dt * (double)frequency;
            int n = (int)m_ReadPos - before;
            if (n > 0) m_Reader(new float[n * channels]);
        }

        /// <summary>Reads data.Length interleaved values from sample offsetSamples, wrapping at the end.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || channels <= 0) return false;
            int total = samples * channels;
            for (int i = 0; i < data.Length; i++)
                data[i] = m_Data != null ? m_Data[(int)(((long)offsetSamples * channels + i) % total)] : 0f;
            return true;
        }

        /// <summary>Writes data.Length interleaved values from sample offsetSamples, wrapping at the end.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || channels <= 0) return false;
            int total = samples * channels;
            if (m_Data == null) m_Data = new float[total];
            else if (!ReferenceEquals(m_DataOwner, this)) m_Data = (float[])m_Data.Clone();
            m_DataOwner = this;
            for (int i = 0; i < data.Length; i++)
                m_Data[(int)(((long)offsetSamples * channels + i) % total)] = data[i];
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;

        [NonSerialized] bool m_Playing, m_Paused;
        [NonSerialized] float m_Time;
        readonly List<float> m_OneShots = new List<float>();   // remaining seconds of each one-shot

        public bool isPlaying => !m_Paused && (m_Playing || m_OneShots.Count > 0);

        /// <summary>Playback position of the clip in seconds.</summary>
        public float time
        {
            get => m_Time;
            set => m_Time = clip != null ? Mathf.Clamp(value, 0f, clip.length) : 0f;
        }

        public void Play()
        {
            if (clip == null) return;
            if (m_Playing) m_Time = 0f;   // a playing voice restarts; a stopped one starts at time
            m_Playing = true;
            m_Paused = false;
        }

        public void Pause() { if (isPlaying) m_Paused = true; }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Time = 0f;
            m_OneShots.Clear();
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            m_OneShots.Add(clip.length);
        }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() { Stop(); }

        void Update()
        {
            if (m_Paused) return;
            float dt = Time.deltaTime;
            for (int i = m_OneShots.Count - 1; i >= 0; i--)
                if ((m_OneShots[i] -= dt) <= 0f) m_OneShots.RemoveAt(i);
            if (!m_Playing) return;
            if (clip == null) { m_Playing = false; m_Time = 0f; return; }
            m_Time += dt;
            clip.Pull(dt);
            float len = clip.length;
            if (m_Time < len) return;
            if (loop && len > 0f) m_Time %= len;
            else { m_Playing = false; m_Time = 0f; }
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }
}
