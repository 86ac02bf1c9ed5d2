// 替身：授权服务器（stand-in for the licence servers of the editor plug-in: the editor authorisation host that
// 005's AuthorizationNetwork asks, and the author heartbeat of 008's EditorAuthCheck). It always refuses:
// every request gets 403 and the reason as text; it keeps what was asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIn
{
    public sealed class LicenceServer : IDisposable
    {
        public readonly int port;
        /// <summary>Every request, in order (path and posted text).</summary>
        public readonly List<ReceivedRequest> received = new List<ReceivedRequest>();
        readonly HttpListener listener = new HttpListener();

        /// <summary>Starts refusing on 127.0.0.1:port; port 0 picks a free one.</summary>
        public static LicenceServer Start(int port = 0)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            return new LicenceServer(port);
        }

        LicenceServer(int port)
        {
            this.port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "LicenceServer:" + port }.Start();
        }

        public void Dispose() { try { listener.Close(); } catch (ObjectDisposedException) { } }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                // 客户端断开或服务器已关闭时放下这次请求，不让异常结束进程
                try
                {
                    byte[] body;
                    using (MemoryStream ms = new MemoryStream()) { ctx.Request.InputStream.CopyTo(ms); body = ms.ToArray(); }
                    lock (received) received.Add(new ReceivedRequest { method = ctx.Request.HttpMethod, path = ctx.Request.Url.AbsolutePath, query = ctx.Request.Url.Query, body = body });
                    byte[] answer = Encoding.UTF8.GetBytes("本机未获授权");
                    ctx.Response.StatusCode = 403;
                    ctx.Response.ContentType = "text/plain; charset=utf-8";
                    ctx.Response.ContentLength64 = answer.Length;
                    ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                    ctx.Response.Close();
                }
                catch (Exception) { }
            }
        }
    }
}
