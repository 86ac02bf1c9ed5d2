// 替身：Unity 的 VideoPlayer、VideoClip 及其枚举（stand-in for UnityEngine.Video; nothing is decoded, playback time advances with the frame loop）
using System;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }

    public sealed class VideoClip : Object
    {
        [SerializeField] double m_Length;
        public double frameRate = 30.0;

        /// <summary>Seconds; settable in the stand-in since no video file is decoded.</summary>
        public double length { get => m_Length; set => m_Length = value < 0.0 ? 0.0 : value; }
        public ulong frameCount => (ulong)(m_Length * frameRate);
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public VideoSource source = VideoSource.VideoClip;
        public string url = "";
        public VideoClip clip;
        public VideoRenderMode renderMode = VideoRenderMode.MaterialOverride;
        public RenderTexture targetTexture;
        public bool isLooping;
        public bool playOnAwake = true;

        [NonSerialized] bool m_Preparing, m_PlayWhenPrepared, m_Playing;

        [field: NonSerialized] public bool isPrepared { get; private set; }
        public bool isPlaying => m_Playing;
        /// <summary>
        /// A plain field here, so setting it only changes the clock; setting Unity's time seeks the
        /// video.
        /// </summary>
        [NonSerialized] public double time;

        /// <summary>Length of the content: the clip's; a URL's length is unknown without a decoder (0 = no end).</summary>
        public double length => source == VideoSource.VideoClip && clip != null ? clip.length : 0.0;
        public float frameRate => source == VideoSource.VideoClip && clip != null ? (float)clip.frameRate : 0f;
        /// <summary>
        /// Read-only here; Unity's frame can also be set to seek.
        /// </summary>
        public long frame => (long)(time * frameRate);
        public ulong frameCount => (ulong)(length * frameRate);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        bool HasContent => source == VideoSource.VideoClip ? clip != null : !string.IsNullOrEmpty(url);

        /// <summary>Preparation completes on the next frame, as Unity's is asynchronous.</summary>
        public void Prepare()
        {
            if (isPrepared || m_Preparing) return;
            if (!HasContent)
            {
                errorReceived?.Invoke(this, "VideoPlayer has no clip or URL to prepare");
                return;
            }
            m_Preparing = true;
        }

        public void Play()
        {
            if (isPrepared) StartPlaying();
            else { m_PlayWhenPrepared = true; Prepare(); }
        }

        public void Pause()
        {
            m_Playing = false;
            m_PlayWhenPrepared = false;
        }

        /// <summary>Stops, rewinds and releases the prepared content.</summary>
        public void Stop()
        {
            m_Playing = false;
            m_PlayWhenPrepared = false;
            m_Preparing = false;
            isPrepared = false;
            time = 0.0;
        }

        void StartPlaying()
        {
            m_Playing = true;
            m_PlayWhenPrepared = false;
        }

        void OnEnable()
        {
            if (playOnAwake && HasContent) Play();
        }

        void OnDisable() { Stop(); }

        void Update()
        {
            if (m_Preparing)
            {
                m_Preparing = false;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
                if (m_PlayWhenPrepared) StartPlaying();
                return;
            }
            if (!m_Playing) return;
            time += Time.deltaTime;
            double len = length;
            if (len <= 0.0 || time < len) return;
            loopPointReached?.Invoke(this);
            if (isLooping) time %= len;
            else { time = len; m_Playing = false; }
        }
    }
}
