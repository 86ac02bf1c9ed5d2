// 替身：Unity 的音频下载（stand-in for UnityEngine.Networking.UnityWebRequestMultimedia, DownloadHandlerAudioClip, UnityEngine.AudioType）
using StandIn;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }
}

namespace UnityEngine.Networking
{
    /// <summary>The clip's length and format come from the WAV header (other formats are estimated), as the prefab reader does.</summary>
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string m_name;
        AudioClip m_clip;
        /// <summary>
        /// The audioType argument is ignored here, while Unity uses it to decode the data; the clip
        /// gets a length and format, but no samples are written into it.
        /// </summary>
        public DownloadHandlerAudioClip(string url, AudioType audioType) { m_name = System.IO.Path.GetFileNameWithoutExtension(url ?? ""); }
        public AudioClip audioClip
        {
            get
            {
                if (m_clip == null && isDone)
                {
                    PrefabReader.ReadWav(data, out int samples, out int channels, out int frequency);
                    m_clip = AudioClip.Create(m_name, samples, channels, frequency, false);
                }
                return m_clip;
            }
        }
        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }
}
