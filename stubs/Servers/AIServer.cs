// 替身：016_Wormhole 所连的云端 AI 服务（stand-in for the AI services: chat completions one-shot and streamed (SSE), an
// agent application with sessions (SSE), CosyVoice speech synthesis over a duplex websocket and SenseVoice speech recognition),
// on 127.0.0.1, in the formats the nodes parse. Answers are computed from the request: see Answer, and AIVoice for speech.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace StandIn
{
    public sealed class AIServer : IDisposable
    {
        public const string ChatPath = "/compatible-mode/v1/chat/completions", AgentPath = "/api/v1/apps/standin-app/completion",
            TtsPath = "/api-ws/v1/inference", AsrPath = "/api/v1/services/audio/asr/transcription";
        public readonly int port;
        public string url => "http://127.0.0.1:" + port;
        /// <summary>Every request (websocket text messages as method "WS"), in order.</summary>
        public readonly List<ReceivedRequest> received = new List<ReceivedRequest>();
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, List<string>> sessions = new Dictionary<string, List<string>>();   // agent session → its questions
        static readonly HttpClient s_files = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        AIServer(int port)
        {
            this.port = port;
            listener.Prefixes.Add(url + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                }
            }) { IsBackground = true, Name = "AIServer:" + port }.Start();
        }

        /// <summary>Starts the services on 127.0.0.1; port 0 picks a free one.</summary>
        public static AIServer Start(int port = 0)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            return new AIServer(port);
        }

        /// <summary>The nodes' config JSON (url, apiKey, model, workspace, …) for one service path; the key is made up.</summary>
        public string Config(string path) => new JsonObject
        {
            ["url"] = (path == TtsPath ? "ws://127.0.0.1:" + port : url) + path, ["apiKey"] = "sk-standin-0000",
            ["model"] = path == TtsPath ? "cosyvoice-v1" : path == AsrPath ? "sensevoice-v1" : "qwen-standin",
            ["workspace"] = "ws-standin", ["userAgent"] = "NorriVanPlayer", ["dataInspection"] = "enable",
        }.ToJsonString();

        public void Dispose() { try { listener.Close(); } catch (ObjectDisposedException) { } }

        void Keep(string method, string path, string text)
        {
            lock (received) received.Add(new ReceivedRequest { method = method, path = path, body = Encoding.UTF8.GetBytes(text) });
        }

        void Handle(HttpListenerContext ctx)
        {
            HttpListenerResponse res = ctx.Response;
            string path = ctx.Request.Url.AbsolutePath;
            try
            {
                string body = ctx.Request.IsWebSocketRequest ? "" : new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                Keep(ctx.Request.IsWebSocketRequest ? "UPGRADE" : ctx.Request.HttpMethod, path, body);
                string auth = ctx.Request.Headers["Authorization"] ?? "";
                // Any non-empty bearer token is accepted in this stub. The real service answers
                // 401 InvalidApiKey for a key it does not know.
                if (!auth.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) || auth.Trim().Length <= 7)
                { Reply(res, 401, "{\"code\":\"InvalidApiKey\",\"message\":\"Invalid API-key provided.\"}"); return; }
                if (path == TtsPath && ctx.Request.IsWebSocketRequest) { Speech(ctx.AcceptWebSocketAsync(null).Result.WebSocket); return; }
                JsonNode req = JsonNode.Parse(body);
                if (path == ChatPath) Chat(res, req);
                else if (path == AgentPath) Agent(res, req);
                else if (path == AsrPath) Recognise(res, req);
                else Reply(res, 404, "{\"code\":\"NotFound\",\"message\":\"no service at " + path + "\"}");
            }
            catch (Exception e) { try { Reply(res, 400, new JsonObject { ["code"] = "InvalidParameter", ["message"] = e.Message }.ToJsonString()); } catch (Exception) { } }
        }

        /// <summary>
        /// The model's answer. A prompt asking for a score (得分) with two texts in 「」 is scored by their likeness
        /// (edit distance), as "得分：NN；解析：…" on one line; any other prompt is restated with its length.
        /// </summary>
        public static string Answer(string prompt)
        {
            var quoted = new List<string>();
            for (int at = prompt.IndexOf('「'); at >= 0 && prompt.IndexOf('」', at) > at; at = prompt.IndexOf('「', at + 1))
                quoted.Add(prompt.Substring(at + 1, prompt.IndexOf('」', at) - at - 1));
            if (!prompt.Contains("得分")) return "你问的是「" + prompt + "」，共" + prompt.Length + "个字。";
            if (quoted.Count < 2) return "得分：0；解析：提示里没有用「」标出参考答案和回答。";
            string a = quoted[0], b = quoted[1];
            int[,] d = new int[a.Length + 1, b.Length + 1];
            for (int i = 0; i <= a.Length; i++) d[i, 0] = i;
            for (int j = 0; j <= b.Length; j++) d[0, j] = j;
            for (int i = 1; i <= a.Length; i++)
                for (int j = 1; j <= b.Length; j++)
                    d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1));
            int score = (int)Math.Round(100.0 * (1 - (double)d[a.Length, b.Length] / Math.Max(1, Math.Max(a.Length, b.Length))));
            return "得分：" + score + "；解析：回答「" + b + "」与参考答案「" + a + "」相差" + d[a.Length, b.Length] + "个字。";
        }

        static string Question(JsonNode req)
        {
            JsonArray messages = req["messages"].AsArray();
            // Only the last message's content is read, so earlier turns and system messages do not
            // shape the answer. A real chat model is given the whole message list.
            return messages[messages.Count - 1]["content"].GetValue<string>();
        }

        void Chat(HttpListenerResponse res, JsonNode req)
        {
            // Any non-empty model name is accepted here, whereas the real service rejects a model
            // it does not offer.
            if (string.IsNullOrEmpty((string)req["model"])) throw new ArgumentException("model is required");
            string answer = Answer(Question(req));
            if (req["stream"]?.GetValue<bool>() != true)
            {
                Reply(res, 200, new JsonObject
                {
                    ["id"] = "chatcmpl-" + Guid.NewGuid().ToString("N"), ["object"] = "chat.completion", ["model"] = (string)req["model"],
                    ["choices"] = new JsonArray(new JsonObject { ["index"] = 0, ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = answer }, ["finish_reason"] = "stop" }),
                }.ToJsonString());
                return;
            }
            // 流式：每两个字一个 data: 事件，最后是不带 content 的 stop 事件
            Stream(res, (write) =>
            {
                for (int i = 0; i < answer.Length; i += 2)
                    write("data: " + new JsonObject { ["choices"] = new JsonArray(new JsonObject { ["index"] = 0, ["delta"] = new JsonObject { ["content"] = answer.Substring(i, Math.Min(2, answer.Length - i)) }, ["finish_reason"] = null }) }.ToJsonString() + "\n\n");
                // No closing "data: [DONE]" line follows this stop event. The OpenAI-compatible
                // endpoint ends every stream with one.
                write("data: {\"choices\":[{\"index\":0,\"delta\":{},\"finish_reason\":\"stop\"}]}\n\n");
            });
        }

        void Agent(HttpListenerResponse res, JsonNode req)
        {
            string session = (string)req["input"]["session_id"], prompt = (string)req["input"]["prompt"];
            List<string> asked;
            lock (sessions)
            {
                if (string.IsNullOrEmpty(session) || !sessions.ContainsKey(session)) sessions[session = Guid.NewGuid().ToString("N")] = new List<string>();
                (asked = sessions[session]).Add(prompt);
            }
            string answer = "第" + asked.Count + "轮：" + Answer(prompt);
            // 每个事件 id:/event:/:HTTP_STATUS/data: 四行，增量文本，最后一个事件 finish_reason 为 stop
            Stream(res, (write) =>
            {
                int id = 0;
                // Text is always sent as increments, whatever the request's incremental_output
                // says. The real application sends the whole text so far in each event unless
                // incremental_output is true.
                for (int i = 0; i <= answer.Length; i += 3)
                {
                    bool last = i + 3 > answer.Length;
                    var output = new JsonObject { ["session_id"] = session, ["finish_reason"] = last ? "stop" : "null", ["text"] = i < answer.Length ? answer.Substring(i, Math.Min(3, answer.Length - i)) : "" };
                    write("id:" + ++id + "\nevent:result\n:HTTP_STATUS/200\ndata:" + new JsonObject { ["output"] = output, ["request_id"] = "r" + id }.ToJsonString() + "\n\n");
                }
            });
        }

        void Recognise(HttpListenerResponse res, JsonNode req)
        {
            string file = (string)req["input"]["file_urls"][0];
            HttpResponseMessage got = s_files.GetAsync(file).Result;
            if (!got.IsSuccessStatusCode) { Reply(res, 400, new JsonObject { ["code"] = "InvalidFile.DownloadFailed", ["message"] = "下载音频失败：" + (int)got.StatusCode }.ToJsonString()); return; }
            float[] samples = AIVoice.ReadWav(got.Content.ReadAsByteArrayAsync().Result, out int rate);
            if (samples == null) { Reply(res, 400, new JsonObject { ["code"] = "InvalidFile.Format", ["message"] = "不是wav音频" }.ToJsonString()); return; }
            // This stub answers at once with SUCCEEDED and puts the text inline. The real
            // transcription service takes the job as an asynchronous task that is polled by its
            // task id, and it delivers the text through a transcription_url.
            Reply(res, 200, new JsonObject
            {
                ["output"] = new JsonObject { ["task_status"] = "SUCCEEDED", ["results"] = new JsonArray(new JsonObject { ["file_url"] = file, ["subtask_status"] = "SUCCEEDED", ["text"] = AIVoice.Hear(samples, rate) }) },
                ["request_id"] = Guid.NewGuid().ToString("N"),
            }.ToJsonString());
        }

        /// <summary>The CosyVoice duplex task: run-task / continue-task text is synthesised at once into 16-bit PCM sent as binary frames.</summary>
        void Speech(WebSocket ws)
        {
            string task = null;
            int rate = 22050;
            bool finished = false;
            void Send(byte[] data, WebSocketMessageType type) => ws.SendAsync(new ArraySegment<byte>(data), type, true, CancellationToken.None).Wait();
            void Event(string name, string message = null) => Send(Encoding.UTF8.GetBytes(new JsonObject
            {
                ["header"] = new JsonObject { ["task_id"] = task, ["event"] = name, ["error_message"] = message }, ["payload"] = new JsonObject(),
            }.ToJsonString()), WebSocketMessageType.Text);
            byte[] buffer = new byte[4096];
            var message = new MemoryStream();
            try
            {
                while (ws.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult r = ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    if (r.MessageType == WebSocketMessageType.Close) { ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(); break; }
                    message.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    string text = Encoding.UTF8.GetString(message.ToArray());
                    message.SetLength(0);
                    Keep("WS", TtsPath, text);
                    JsonNode cmd = JsonNode.Parse(text);
                    string action = (string)cmd["header"]["action"], id = (string)cmd["header"]["task_id"];
                    if (action == "run-task" && task == null && !string.IsNullOrEmpty((string)cmd["payload"]["model"]))
                    {
                        task = id;
                        rate = (int?)cmd["payload"]["parameters"]?["sample_rate"] ?? 22050;
                        Event("task-started");
                    }
                    else if (id != task || (action != "continue-task" && action != "finish-task")) { Event("task-failed", "unexpected " + action); continue; }
                    if (action == "finish-task") { if (!finished) Event("task-finished"); finished = true; continue; }
                    // Audio is always raw 16-bit PCM, whatever format the run-task parameters
                    // name. The real service encodes the audio in the format asked for, such as
                    // mp3 or wav.
                    byte[] pcm = AIVoice.Pcm16(AIVoice.Speak((string)cmd["payload"]["input"]["text"] ?? "", rate));
                    for (int at = 0; at < pcm.Length; at += 4096) Send(pcm[at..Math.Min(pcm.Length, at + 4096)], WebSocketMessageType.Binary);
                }
            }
            catch (Exception) { }
            finally { ws.Dispose(); }
        }

        static void Stream(HttpListenerResponse res, Action<Action<string>> events)
        {
            res.StatusCode = 200;
            res.ContentType = "text/event-stream";
            res.SendChunked = true;
            events(e =>
            {
                byte[] b = Encoding.UTF8.GetBytes(e);
                res.OutputStream.Write(b, 0, b.Length);
                res.OutputStream.Flush();
                Thread.Sleep(15);
            });
            res.Close();
        }

        static void Reply(HttpListenerResponse res, int status, string json)
        {
            byte[] data = Encoding.UTF8.GetBytes(json);
            res.StatusCode = status;
            res.ContentType = "application/json";
            res.ContentLength64 = data.Length;
            res.OutputStream.Write(data, 0, data.Length);
            res.Close();
        }
    }
}
