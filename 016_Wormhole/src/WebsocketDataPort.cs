/*
 * Keeps one ClientWebSocket connection at a time and runs connecting, sending and receiving as
 * background tasks. Coroutines poll those tasks every frame, so callbacks run on the main thread.
 * A Connection groups one socket with its queue, send lock, receive task and error. Methods
 * capture the Connection when they are called, so once the port is closed or reopened, running
 * coroutines stop instead of using the new socket.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace GeneralUtility
{
    /// <summary>
    /// 双工 websocket 数据端口：连接与收发在后台进行，收到的每条消息（文本或二进制，收完整后）交给协程在主线程回调。
    /// </summary>
    public class WebsocketDataPort : MonoBehaviour
    {
        /// <summary>一次连接：套接字、它收到的消息、接收循环与出错信息</summary>
        class Connection
        {
            public ClientWebSocket socket = new ClientWebSocket();
            /// <summary>
            /// The background receive loop fills this queue and the main thread drains it, so it
            /// must be a concurrent queue.
            /// </summary>
            public readonly ConcurrentQueue<byte[]> receivedMessages = new ConcurrentQueue<byte[]>();
            /// <summary>
            /// ClientWebSocket allows only one send in flight at a time. This lock serialises sends
            /// from SendText coroutines that overlap.
            /// </summary>
            public readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
            public Task receiveTask;
            public string error;
        }

        Connection connection;
        ClientWebSocket socket => connection?.socket;

        public bool IsOpen => socket != null && socket.State == WebSocketState.Open;

        /// <summary>以给定的请求头连接 url（再次调用即重新连接）；url 为空则不连接</summary>
        public void InitializePort(string url, Dictionary<string, string> headers)
        {
            ClosePort();
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            Connection opening = connection = new Connection();
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    opening.socket.Options.SetRequestHeader(header.Key, header.Value);
                }
            }
            // Connecting is not awaited, and IsOpen stays false until the handshake finishes. The
            // continuation stores the failure message, or null on success, on the connection it
            // opened and not on whatever connection is current later.
            opening.socket.ConnectAsync(new Uri(url), CancellationToken.None).ContinueWith(t => opening.error = t.Exception?.GetBaseException().Message);
        }

        /// <summary>丢掉还没交出的已收消息</summary>
        public void ClearTask()
        {
            if (connection != null)
            {
                while (connection.receivedMessages.TryDequeue(out _)) { }
            }
        }

        /// <summary>发送一条文本消息，发送完成（而非服务端回复）时回调</summary>
        public IEnumerator SendText(string text, Action<string> onSucceeded, Action<string> onFailed)
        {
            if (!IsOpen)
            {
                onFailed?.Invoke("websocket未连接");
                yield break;
            }
            // Captured so the send goes to this connection even if the port is reopened while the
            // task runs.
            Connection target = connection;
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            Task sending = Task.Run(async () =>
            {
                await target.sendLock.WaitAsync();
                try { await target.socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None); }
                finally { target.sendLock.Release(); }
            });
            while (!sending.IsCompleted)
            {
                yield return null;
            }
            if (sending.IsFaulted)
            {
                onFailed?.Invoke(sending.Exception.GetBaseException().Message);
            }
            else
            {
                onSucceeded?.Invoke(text);
            }
        }

        /// <summary>接收消息：每条消息一个 byte[]；keepReceiving 为 false 时收到一条即结束；连接出错或关闭时回调 onError</summary>
        public IEnumerator ReceiveBytes(Action<byte[]> onMessage, Action<string> onError, bool keepReceiving = true, int bufferSize = 4096)
        {
            Connection source = connection;
            // The loop starts once per connection and only when the socket is open. If this is
            // called before the handshake finishes, no loop starts, and the check below reports
            // onError on the first pass.
            if (source != null && source.receiveTask == null && IsOpen)
            {
                source.receiveTask = Task.Run(() => ReceiveLoop(source, bufferSize));
            }
            while (true)
            {
                bool received = false;
                while (source != null && source.receivedMessages.TryDequeue(out byte[] message))
                {
                    received = true;
                    onMessage?.Invoke(message);
                }
                if (received && !keepReceiving)
                {
                    yield break;
                }
                // Stops when the port has been closed or reopened, or when the receive loop has
                // ended after a close frame or an exception. Without a stored error, the closed
                // message is reported.
                if (source == null || source != connection || source.receiveTask == null || source.receiveTask.IsCompleted)
                {
                    onError?.Invoke(source?.error ?? "websocket已关闭");
                    yield break;
                }
                yield return null;
            }
        }

        static async Task ReceiveLoop(Connection source, int bufferSize)
        {
            byte[] buffer = new byte[bufferSize];
            try
            {
                using (MemoryStream message = new MemoryStream())
                {
                    while (source.socket.State == WebSocketState.Open)
                    {
                        WebSocketReceiveResult result = await source.socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            break;
                        }
                        // Fragments are appended until EndOfMessage. A 10000-byte message read
                        // through a 4096-byte buffer therefore takes several reads but is queued
                        // as one array.
                        message.Write(buffer, 0, result.Count);
                        if (result.EndOfMessage)
                        {
                            source.receivedMessages.Enqueue(message.ToArray());
                            message.SetLength(0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                source.error = e.Message;
            }
        }

        public void ClosePort()
        {
            if (connection != null)
            {
                ClientWebSocket closing = socket;
                // Cleared before closing, so coroutines that compare their captured connection
                // with the current one stop at their next check.
                connection = null;
                if (closing.State == WebSocketState.Open)
                {
                    // An open socket gets a normal close handshake and is disposed once the close
                    // frame has been sent. A socket in any other state is aborted and disposed at
                    // once.
                    closing.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ContinueWith(_ => closing.Dispose());
                }
                else
                {
                    closing.Abort();
                    closing.Dispose();
                }
            }
        }

        private void OnDestroy()
        {
            ClosePort();
        }
    }
}
