// 替身：Unity 的资源包下载（stand-in for UnityEngine.Networking.UnityWebRequestAssetBundle, DownloadHandlerAssetBundle: the downloaded bytes are one stand-in bundle file, opened with AssetBundle.LoadFromFile）
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>
    /// The data and text properties here return the downloaded bytes, whereas Unity's asset bundle
    /// handler throws NotSupportedException for raw data access.
    /// </summary>
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string m_uri;
        AssetBundle m_bundle;
        public DownloadHandlerAssetBundle(string uri) { m_uri = uri; }
        public AssetBundle assetBundle
        {
            get
            {
                if (m_bundle == null && isDone)
                {
                    string file = Path.Combine(Path.GetTempPath(), "bundle-" + Hash128.Compute(m_uri) + "-" + Path.GetFileName(m_uri));
                    File.WriteAllBytes(file, data);
                    m_bundle = AssetBundle.LoadFromFile(file);
                }
                return m_bundle;
            }
        }
        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri), null);
    }
}
