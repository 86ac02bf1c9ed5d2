// 替身：Unity 的 UnityWebRequest（stand-in for UnityEngine.Networking.UnityWebRequest: http/https over HttpClient, local paths and file:// from disk）
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using StandIn;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        internal void Progress(float p) => SetProgress(p);
        internal void Done() => SetDone();
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE";
        static readonly HttpClient s_client = new HttpClient();

        readonly Dictionary<string, string> m_requestHeaders = new Dictionary<string, string>();
        Dictionary<string, string> m_responseHeaders;
        CancellationTokenSource m_cancel;
        UnityWebRequestAsyncOperation m_op;
        Task<(Result result, string error, long code)> m_task;
        long m_downloaded, m_total = -1;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref m_downloaded);
        public float downloadProgress { get { long t = Interlocked.Read(ref m_total); return isDone ? 1f : t > 0 ? (float)downloadedBytes / t : 0f; } }
        /// <summary>
        /// This gives 1 once the request is done or any byte has arrived, and 0 before that; Unity
        /// reports the real share of the request body sent.
        /// </summary>
        public float uploadProgress => isDone || Interlocked.Read(ref m_downloaded) > 0 ? 1f : 0f;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, System.Text.Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data) { contentType = formData.contentType });
            foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType)
            => new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });

        public void SetRequestHeader(string name, string value) => m_requestHeaders[name] = value;
        public string GetResponseHeader(string name)
        {
            if (m_responseHeaders == null) return null;
            foreach (var kv in m_responseHeaders) if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)) return kv.Value;
            return null;
        }

        /// <summary>Starts the request; it finishes in a later frame (the loop polls it after Update).</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_op != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            m_op = new UnityWebRequestAsyncOperation { webRequest = this };
            m_cancel = new CancellationTokenSource();
            // A timeout cancels the same token that Abort does, so it ends as ConnectionError with
            // "Request aborted"; Unity reports a timeout error instead.
            if (timeout > 0) m_cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            m_task = IsHttp(url) ? Task.Run(() => SendHttp(m_cancel.Token)) : Task.Run(() => ReadFile());
            Engine.frameUpdate += Poll;
            return m_op;
        }

        public void Abort() { if (m_cancel != null && !isDone) m_cancel.Cancel(); }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        static bool IsHttp(string u) => u != null && (u.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || u.StartsWith("https://", StringComparison.OrdinalIgnoreCase));

        void Poll()
        {
            m_op.Progress(downloadProgress);
            if (!m_task.IsCompleted) return;
            Engine.frameUpdate -= Poll;
            (result, error, responseCode) = m_task.Result;
            downloadHandler?.Complete();
            isDone = true;
            m_op.Done();
        }

        (Result, string, long) ReadFile()
        {
            try
            {
                string path = url ?? "";
                if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = Uri.UnescapeDataString(new Uri(path).LocalPath);
                if (!File.Exists(path)) return (Result.ConnectionError, "Cannot connect to destination host", 0);
                if (method == kHttpVerbGET && downloadHandler != null)
                {
                    byte[] data = File.ReadAllBytes(path);
                    Interlocked.Exchange(ref m_total, data.Length);
                    downloadHandler.Receive(data, data.Length);
                    Interlocked.Exchange(ref m_downloaded, data.Length);
                }
                m_responseHeaders = new Dictionary<string, string> { { "Content-Length", new FileInfo(path).Length.ToString() } };
                return (Result.Success, null, 0);
            }
            catch (Exception e) { return (Result.ConnectionError, e.Message, 0); }
        }

        async Task<(Result, string, long)> SendHttp(CancellationToken token)
        {
            try
            {
                var msg = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                    if (!string.IsNullOrEmpty(uploadHandler.contentType)) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var h in m_requestHeaders)
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        msg.Content ??= new ByteArrayContent(new byte[0]);
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using HttpResponseMessage resp = await s_client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, token);
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var h in resp.Headers) headers[h.Key] = string.Join(", ", h.Value);
                foreach (var h in resp.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                m_responseHeaders = headers;
                Interlocked.Exchange(ref m_total, resp.Content.Headers.ContentLength ?? -1);
                if (downloadHandler != null)
                {
                    using Stream s = await resp.Content.ReadAsStreamAsync(token);
                    byte[] buf = new byte[65536];
                    int n;
                    while ((n = await s.ReadAsync(buf, 0, buf.Length, token)) > 0)
                    {
                        downloadHandler.Receive(buf, n);
                        Interlocked.Add(ref m_downloaded, n);
                    }
                }
                long code = (long)resp.StatusCode;
                return code >= 400 ? (Result.ProtocolError, "HTTP/1.1 " + code + " " + resp.ReasonPhrase, code) : (Result.Success, null, code);
            }
            catch (OperationCanceledException) { return (Result.ConnectionError, "Request aborted", 0); }
            catch (Exception e) { return (Result.ConnectionError, e.InnerException?.Message ?? e.Message, 0); }
        }
    }
}
