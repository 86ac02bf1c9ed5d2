// 替身：AVPro Video 插件的 MediaPlayer（stand-in for RenderHeads.Media.AVProVideo: MediaPlayer state and events; nothing is decoded,
// playback time advances with the frame loop; a local .mp4/.mov file's length is read from its 'mvhd' header, a URL's is unknown = 0）
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum MediaPathType { AbsolutePathOrURL = 0 }
    public enum ErrorCode { None = 0, LoadFailed = 100 }

    [Serializable]
    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, Closing, Error }
    }

    public interface IMediaControl
    {
        bool IsPlaying();
        bool IsMuted();
        void MuteAudio(bool mute);
        double GetCurrentTime();
        void Seek(double time);
    }
    public interface IMediaInfo { double GetDuration(); }
    public interface ITextureProducer { Texture GetTexture(int index = 0); }

    public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo, ITextureProducer
    {
        [SerializeField] MediaPlayerEvent _events;
        [NonSerialized] string m_Path;
        [NonSerialized] bool m_Opening, m_Ready, m_Playing, m_Muted, m_AutoPlay;
        [NonSerialized] double m_Time, m_Duration;
        [NonSerialized] Texture2D m_Texture;

        public MediaPlayerEvent Events => _events ??= new MediaPlayerEvent();
        public IMediaControl Control => this;
        public IMediaInfo Info => this;
        public ITextureProducer TextureProducer => this;

        /// <summary>Opening completes on the next frame, as AVPro's is asynchronous.</summary>
        public bool OpenMedia(MediaPathType pathType, string path, bool autoPlay = true)
        {
            CloseMedia();
            if (string.IsNullOrEmpty(path)) return false;
            m_Path = path; m_AutoPlay = autoPlay; m_Opening = true;
            return true;
        }

        public void CloseMedia()
        {
            if (m_Opening || m_Ready) Raise(MediaPlayerEvent.EventType.Closing, ErrorCode.None);
            m_Path = null; m_Opening = m_Ready = m_Playing = false; m_Time = m_Duration = 0; m_Texture = null;
        }

        public void Play()
        {
            if (!m_Ready) { m_AutoPlay = m_Opening; return; }
            if (m_Playing) return;
            if (m_Duration > 0 && m_Time >= m_Duration) m_Time = 0;
            m_Playing = true;
            Raise(MediaPlayerEvent.EventType.Started, ErrorCode.None);
        }

        public void Pause() { m_Playing = false; m_AutoPlay = false; }
        /// <summary>As AVPro's: stops advancing and keeps the position.</summary>
        public void Stop() => Pause();

        bool IMediaControl.IsPlaying() => m_Playing;
        bool IMediaControl.IsMuted() => m_Muted;
        /// <summary>
        /// Only the flag changes here; there is no audio to mute, unlike AVPro, which silences the
        /// playing track.
        /// </summary>
        void IMediaControl.MuteAudio(bool mute) => m_Muted = mute;
        double IMediaControl.GetCurrentTime() => m_Time;
        void IMediaControl.Seek(double time) { if (m_Ready) m_Time = Math.Max(0, m_Duration > 0 ? Math.Min(time, m_Duration) : time); }
        double IMediaInfo.GetDuration() => m_Duration;
        Texture ITextureProducer.GetTexture(int index) => m_Texture;

        void Raise(MediaPlayerEvent.EventType type, ErrorCode code) => _events?.Invoke(this, type, code);

        void Update()
        {
            if (m_Opening)
            {
                m_Opening = false;
                bool url = m_Path.Contains("://") && !m_Path.StartsWith("file://", StringComparison.OrdinalIgnoreCase);
                string file = url ? null : (m_Path.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? m_Path.Substring(7) : m_Path);
                if (!url && !File.Exists(file))
                {
                    Debug.LogError("[AVProVideo] Error: Loading failed.  File not found: " + m_Path);
                    m_Path = null;
                    Raise(MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                    return;
                }
                // With the duration left at 0 for a URL, playback never ends and FinishedPlaying
                // never fires, unlike AVPro, which raises it when a remote file reaches its end.
                m_Duration = url ? 0 : ReadMp4Duration(file);
                m_Ready = true;
                // The texture is a blank 2×2 Texture2D, unlike AVPro's, which holds the decoded
                // video frames.
                m_Texture = new Texture2D(2, 2) { name = Path.GetFileName(m_Path) };
                Raise(MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
                Raise(MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                if (m_AutoPlay) Play();
                if (m_Ready) Raise(MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
                return;
            }
            if (!m_Playing) return;
            m_Time += Time.deltaTime;
            if (m_Duration <= 0 || m_Time < m_Duration) return;
            m_Time = m_Duration; m_Playing = false;
            Raise(MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
        }

        /// <summary>Seconds from the movie header ('moov'/'mvhd') of an ISO media file; 0 when there is none.</summary>
        static double ReadMp4Duration(string file)
        {
            try
            {
                using var r = new BinaryReader(File.OpenRead(file));
                long end = r.BaseStream.Length;
                while (r.BaseStream.Position + 8 <= end)
                {
                    long start = r.BaseStream.Position, size = ReadU(r, 4);
                    string type = System.Text.Encoding.ASCII.GetString(r.ReadBytes(4));
                    if (size == 1) size = ReadU(r, 8); else if (size == 0) size = end - start;
                    if (size < 8) return 0;
                    if (type == "moov") { end = start + size; continue; }   // step into the movie box
                    if (type == "mvhd")
                    {
                        int v = r.ReadByte(); r.ReadBytes(3 + (v == 1 ? 16 : 8));
                        long scale = ReadU(r, 4), dur = ReadU(r, v == 1 ? 8 : 4);
                        return scale > 0 ? (double)dur / scale : 0;
                    }
                    r.BaseStream.Position = start + size;
                }
            }
            catch (Exception) { }
            return 0;
        }

        static long ReadU(BinaryReader r, int n) { long v = 0; for (int i = 0; i < n; i++) v = (v << 8) | r.ReadByte(); return v; }
    }
}
