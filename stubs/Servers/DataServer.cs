// 替身：平台的资源与数据服务器（stand-in for the platform's resource/data server: serves a folder over HTTP on
// 127.0.0.1 with HEAD and Range requests, keeps what is posted; the outside data platforms are in PlatformStandIn.cs）
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIn
{
    /// <summary>One request the server kept: what was posted to it.</summary>
    public sealed class ReceivedRequest
    {
        public string method, path, query;
        public byte[] body;
        public string Text => Encoding.UTF8.GetString(body ?? new byte[0]);
    }

    /// <summary>Plain HttpListener server: the folder's files, and the data platforms under /ilabx/, /ilabxtest/,
    /// /smartedu/, /tfstatic/, /isvr/.</summary>
    public sealed partial class DataServer : IDisposable
    {
        public readonly string folder;
        public readonly int port;
        /// <summary>Root url, e.g. http://127.0.0.1:9800/</summary>
        public string url => "http://127.0.0.1:" + port + "/";
        /// <summary>Everything posted (resource server and platforms), in order.</summary>
        public readonly List<ReceivedRequest> received = new List<ReceivedRequest>();
        readonly HttpListener listener = new HttpListener();

        DataServer(string folder, int port)
        {
            this.folder = Path.GetFullPath(folder);
            this.port = port;
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "DataServer:" + port }.Start();
        }

        /// <summary>Starts serving folder on 127.0.0.1; port 0 picks a free one.</summary>
        public static DataServer Start(string folder, int port = 0)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            return new DataServer(folder, port);
        }

        public void Dispose() { try { listener.Close(); } catch (ObjectDisposedException) { } }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            HttpListenerResponse res = ctx.Response;
            try
            {
                string path = Uri.UnescapeDataString(req.Url.AbsolutePath);
                byte[] body = null;
                if (req.HasEntityBody) using (MemoryStream ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
                string[] segs = path.Trim('/').Split('/');
                if (segs.Length == 2 && Array.IndexOf(Platforms, segs[0]) >= 0)
                {
                    Reply(res, 200, "application/json", Encoding.UTF8.GetBytes(Platform(segs[0], segs[1], req, body)));
                }
                else if (segs.Length == 1 && Array.IndexOf(Actions, segs[0]) >= 0)
                {
                    // 平台自身的数据服务器（ServerRequestUrlRoot）即 ISVR 平台
                    Reply(res, 200, "application/json", Encoding.UTF8.GetBytes(Platform("isvr", segs[0], req, body)));
                }
                else if (req.HttpMethod == "GET" || req.HttpMethod == "HEAD") ServeFile(req, res, path);
                else
                {
                    // 收下提交的内容：记录，并存为该路径的文件，之后可 GET
                    Keep(req.HttpMethod, path, req.Url.Query, body);
                    string file = Local(path);
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file, body ?? new byte[0]);
                    Reply(res, 200, "application/json", Encoding.UTF8.GetBytes("{\"code\":0}"));
                }
            }
            catch (Exception e) { try { Reply(res, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch (Exception) { } }
        }

        void Keep(string method, string path, string query, byte[] body)
        {
            lock (received) received.Add(new ReceivedRequest { method = method, path = path, query = query, body = body });
        }

        string Local(string path)
        {
            string file = Path.GetFullPath(Path.Combine(folder, path.TrimStart('/')));
            if (!file.StartsWith(folder)) throw new IOException("outside the served folder: " + path);
            return file;
        }

        void ServeFile(HttpListenerRequest req, HttpListenerResponse res, string path)
        {
            string file = Local(path);
            if (!File.Exists(file)) { Reply(res, 404, "text/plain", Encoding.UTF8.GetBytes("Not Found: " + path)); return; }
            byte[] all = File.ReadAllBytes(file);
            long from = 0, to = all.Length - 1;
            int status = 200;
            string range = req.Headers["Range"];
            if (!string.IsNullOrEmpty(range) && range.StartsWith("bytes="))
            {
                string[] fromTo = range.Substring(6).Split('-');
                // Only a single "from-to" or "from-" range is read. A suffix range such as
                // bytes=-500 fails to parse and ends in a 500 reply, where an HTTP range server
                // returns the last 500 bytes.
                from = long.Parse(fromTo[0]);
                if (fromTo.Length > 1 && fromTo[1] != "") to = Math.Min(to, long.Parse(fromTo[1]));
                if (from >= all.Length) { res.AddHeader("Content-Range", "bytes */" + all.Length); Reply(res, 416, "text/plain", new byte[0]); return; }
                status = 206;
                res.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + all.Length);
            }
            res.AddHeader("Accept-Ranges", "bytes");
            byte[] part = new byte[to - from + 1];
            Array.Copy(all, from, part, 0, part.Length);
            Reply(res, status, "application/octet-stream", part, req.HttpMethod == "HEAD");
        }

        static void Reply(HttpListenerResponse res, int status, string type, byte[] data, bool head = false)
        {
            res.StatusCode = status;
            res.ContentType = type;
            res.ContentLength64 = data.Length;
            if (!head) res.OutputStream.Write(data, 0, data.Length);
            res.Close();
        }
    }
}
