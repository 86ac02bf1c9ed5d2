// 替身：Unity 的下载/上传处理器与 WWWForm（stand-in for UnityEngine.Networking.DownloadHandler*, UploadHandler*, UnityWebRequestTexture, UnityEngine.WWWForm）
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler : IDisposable
    {
        protected readonly MemoryStream m_buffer = new MemoryStream();
        public bool isDone { get; private set; }
        public virtual byte[] data { get { lock (m_buffer) return m_buffer.ToArray(); } }
        public virtual string text
        {
            get
            {
                // This always decodes as UTF-8 and drops a leading BOM, whereas Unity takes the
                // encoding from the charset in the response Content-Type header and falls back to
                // UTF-8.
                string t = new UTF8Encoding(false).GetString(data);
                return t.Length > 0 && t[0] == '\uFEFF' ? t.Substring(1) : t;
            }
        }
        // called from the request's worker thread as bytes arrive, then once on the main thread when it ends
        internal virtual void Receive(byte[] bytes, int length) { lock (m_buffer) m_buffer.Write(bytes, 0, length); }
        internal virtual void Complete() { isDone = true; }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }

    /// <summary>Writes the received bytes straight to a file.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_path;
        FileStream m_file;
        public DownloadHandlerFile(string path) : this(path, false) { }
        public DownloadHandlerFile(string path, bool append)
        {
            m_path = path;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            m_file = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
        }
        /// <summary>
        /// The data and text properties give null in this stub, whereas Unity's DownloadHandlerFile
        /// throws NotSupportedException for raw data access.
        /// </summary>
        public override byte[] data => null;
        public override string text => null;
        internal override void Receive(byte[] bytes, int length) { lock (m_buffer) m_file?.Write(bytes, 0, length); }
        internal override void Complete() { Dispose(); base.Complete(); }
        public override void Dispose() { lock (m_buffer) { m_file?.Dispose(); m_file = null; } }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_texture;
        public DownloadHandlerTexture() { }
        /// <summary>
        /// The readable argument is ignored here; in Unity, false keeps the texture's pixels from
        /// being read by script.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture
        {
            get
            {
                if (m_texture == null && isDone)
                {
                    var tex = new Texture2D(2, 2);
                    if (tex.LoadImage(data)) m_texture = tex;
                }
                return m_texture;
            }
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        /// <summary>
        /// The nonReadable flag is dropped here, unlike Unity, which passes it on to the texture
        /// handler.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => GetTexture(uri);
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; contentType = "application/octet-stream"; }
    }
}

namespace UnityEngine
{
    /// <summary>Form fields sent url-encoded, or multipart when binary data is added.</summary>
    public class WWWForm
    {
        readonly List<(string name, byte[] data, string file, string mime)> m_fields = new List<(string, byte[], string, string)>();
        readonly string m_boundary = "----UnityBoundary" + Guid.NewGuid().ToString("N");
        bool m_multipart;

        public void AddField(string fieldName, string value) => m_fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public string contentType => m_multipart ? "multipart/form-data; boundary=\"" + m_boundary + "\"" : "application/x-www-form-urlencoded";
        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", contentType } };

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                void W(string s) { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                for (int i = 0; i < m_fields.Count; i++)
                {
                    var f = m_fields[i];
                    if (!m_multipart) { W((i > 0 ? "&" : "") + Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.data))); continue; }
                    W("--" + m_boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
                    W(f.file != null ? "; filename=\"" + f.file + "\"\r\nContent-Type: " + f.mime + "\r\n\r\n" : "\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    W("\r\n");
                }
                if (m_multipart) W("--" + m_boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}
