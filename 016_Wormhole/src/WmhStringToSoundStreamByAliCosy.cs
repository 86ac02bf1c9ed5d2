/*
 * Streams text to a websocket speech-synthesis service and plays the returned audio while it is
 * still arriving. StartTransData appends text to a buffer, and on the first call of a transfer it
 * starts SendRunTaskInstruction. That coroutine sends a run-task with the first text, then
 * continue-task messages with text gathered since, and finish-task once the buffer stays empty.
 * After the run-task send succeeds, ReceiveResult treats JSON frames as events and every other
 * frame as 16-bit PCM. HandleAudioData converts that PCM into a locked float buffer, which a
 * streaming AudioClip drains through OnAudioRead. When url, apiKey, workspace or model is missing,
 * a bundled tip clip is played instead and nothing is sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using GeneralUtility;

namespace Wormhole
{
    /// <summary>
    /// Initialize still adds a WebsocketDataPort when GetComponent finds none, so a port is present
    /// even if the attribute was not applied.
    /// </summary>
    [RequireComponent(typeof(WebsocketDataPort))]
    public class WmhStringToSoundStreamByAliCosy : WormHoleBase, ISetAIAuth
    {
        private WebsocketDataPort dataPort;

        [Header("数据虫洞请求参数,从阿里云获取,url、apikey、workspace、model为必填项")] [SerializeField]
        private string url = "";
        [SerializeField] private string apiKey = "";
        [SerializeField] private string workspace = "";
        [SerializeField] private string model = "";
        [SerializeField] private string userAgent = "";
        [SerializeField] private string dataInspection = "enable";
        [SerializeField] private AliCosyVoice voice = AliCosyVoice.Libai;

        /// <summary>
        /// Built once in Initialize and reused when StartTransData reopens a closed port.
        /// Initialize must therefore run before the first StartTransData.
        /// </summary>
        private Dictionary<string, string> headerValueDic;

        /// <summary>
        /// Guards buffer, which is filled on the main thread and drained by the clip's read
        /// callback on the audio thread.
        /// </summary>
        private object bufferLock = new object();
        private List<float> buffer = new List<float>();
        /// <summary>
        /// Seconds between continue-task sends. It also scales the length of the streaming clip.
        /// </summary>
        private float bufferDuration = 3;

        private const int sampleRate = 22050;
        private const int channels = 1;
        private const int bitsPerSample = 16;
        private const int chunkSize = 4096;
        /// <summary>
        /// ProcessAudioStream ends after this many consecutive checks find the buffer empty.
        /// </summary>
        private const int updatingCountPerSecond = 10;

        /// <summary>
        /// Set by the first run-task instruction, reused by continue-task and finish-task, and
        /// emptied by Reset.
        /// </summary>
        private string taskID;
        private bool isTransfering = false;
        /// <summary>
        /// Becomes true once the run-task send succeeds. It switches later sends to continue-task
        /// and changes the send interval from 1 second to bufferDuration.
        /// </summary>
        private bool haveReceivedData = false;
        private int bufferCountIsZero = 0;
        private string textBuffer = "";
        private float preSendTime = 0;

        /// <summary>
        /// 是否允许播放拆分出来的音频内容
        /// </summary>
        protected bool canPlayAudio = true;

        [Header("用于播放文本转出来的声音")] public AudioSource playingAudioSource;

        private AudioClip clip;

        [Header("标记该实时录制语音是否录制保存")] public bool voiceRecord = false;

        private const string dirNameForRecordingFile = "TFWormholeRealVoice";
        /// <summary>
        /// Raw PCM bytes kept in arrival order, so the whole utterance can be written to a WAV file
        /// at the end.
        /// </summary>
        private List<byte> bytesList = new List<byte>();

        [Header("虫洞转换传输第一帧数据到的时候触发事件")] public UnityEvent drivingEventByFirstDatum;

        [Header("【方法参数必须是AudioClip】虫洞转换传输的数据自始至终都驱动的事件")]
        public UnityEvent drivingEventAllways;

        /// <summary>
        /// 是否以测试模式运行
        /// </summary>
        private bool isTestMode = false;

        protected override void OnLoadConfig()
        {
            base.OnLoadConfig();
            // A missing or empty resource leaves the values set in the inspector unchanged.
            TextAsset loadedTextAsset = Resources.Load<TextAsset>("WmhStringToSoundStreamByAliCosyCfg");
            if (loadedTextAsset == null || loadedTextAsset.text == "")
            {
                return;
            }

            SetAuthInfo(loadedTextAsset.text);
        }

        public void SetAuthInfo(string authJsonString)
        {
            // Only keys present in the JSON overwrite fields. For example, {"apiKey":"k"} changes
            // the key and keeps url, workspace and model. The headers are built in Initialize, so
            // header values set after Initialize do not reach the connection until Initialize runs
            // again.
            var jsonNode = JSON.Parse(authJsonString);
            if (jsonNode.HasKey("url"))
            {
                url = jsonNode["url"].Value;
            }

            if (jsonNode.HasKey("apiKey"))
            {
                apiKey = jsonNode["apiKey"].Value;
            }

            if (jsonNode.HasKey("workspace"))
            {
                workspace = jsonNode["workspace"].Value;
            }

            if (jsonNode.HasKey("model"))
            {
                model = jsonNode["model"].Value;
            }

            if (jsonNode.HasKey("userAgent"))
            {
                userAgent = jsonNode["userAgent"].Value;
            }

            if (jsonNode.HasKey("dataInspection"))
            {
                dataInspection = jsonNode["dataInspection"].Value;
            }

            Debug.Log("WmhTextToSoundByAli配置文件加载完毕.");
        }

        public string GetAIType()
        {
            return "WmhStringToSoundByAli";
        }

        /// <summary>
        /// Without an assigned AudioSource, a muted one is added and canPlayAudio is cleared. Audio
        /// still streams through it, so the clip events still fire.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            //初始化音频播放器
            if (playingAudioSource == null)
            {
                canPlayAudio = false;
                playingAudioSource = gameObject.AddComponent<AudioSource>();
                playingAudioSource.mute = true;
            }
            else
            {
                canPlayAudio = true;
            }

            //如果标记开启保存该录音，则创建保存的文件夹等待保存
            if (voiceRecord)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(Application.persistentDataPath, dirNameForRecordingFile));
                if (!directoryInfo.Exists)
                {
                    directoryInfo.Create();
                }
            }

            if (dataPort == null)
            {
                dataPort = gameObject.GetComponent<WebsocketDataPort>();
            }

            if (dataPort == null)
            {
                dataPort = gameObject.AddComponent<WebsocketDataPort>();
            }

            headerValueDic = new Dictionary<string, string>();
            // The API key goes out as a bearer token. userAgent and workspace are only added when
            // they are non-empty, while the data-inspection header is always sent.
            headerValueDic.Add("Authorization", "bearer " + apiKey);
            if (!string.IsNullOrEmpty(userAgent))
            {
                headerValueDic.Add("user-agent", userAgent);
            }

            if (!string.IsNullOrEmpty(workspace))
            {
                headerValueDic.Add("X-DashScope-WorkSpace", workspace);
            }

            headerValueDic.Add("X-DashScope-DataInspection", dataInspection);
            dataPort.InitializePort(url, headerValueDic);
        }

        /// <summary>
        /// While a transfer is running, calls skip the lock check and only append text. Once a
        /// transfer has finished, a locked entry rejects new text until Reset.
        /// </summary>
        public void StartTransData(string _content)
        {
            //执行OnStartTransData方法之前判断是否可以启动
            if (lockIn && !isTransfering)
            {
                Debug.Log("数据虫洞入口处于锁定状态，执行完当前操作可以用Reset方法对其放开");
                return;
            }

            if (string.IsNullOrEmpty(_content))
            {
                Debug.Log("转换传送的数据不能为空");
                return;
            }

            // Any one missing value puts the component in test mode for this call. The tip clip is
            // then started by Update, and no network traffic happens.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(workspace) ||
                string.IsNullOrEmpty(model))
            {
                Debug.Log("URL、apiKey、workspace中的一个或多个没有提供，以测试模式方式运行该虫洞");
                isTestMode = true;
                haveDataIn = true;
                haveResultData = true;

                drivenByFirstDatum = false;
                drivenByLastDatum = false;

                //加载提示引导
                clip = Resources.Load<AudioClip>("WmhTestModeTips");

                return;
            }


            if (dataPort != null && !dataPort.IsOpen)
            {
                Debug.Log("初始化数据站");
                dataPort.InitializePort(url, headerValueDic);
            }

            // Text is appended before the first-call setup, so the first chunk is already in the
            // buffer when the send loop starts.
            textBuffer += _content;
            //如果没有进行转换传输才初始化的东西
            if (!isTransfering)
            {
                // This setup runs only when no transfer is active. It stops the coroutines of a
                // previous transfer and clears its audio before starting a fresh send loop.
                dataPort.ClearTask();
                if (coroutine != null)
                {
                    StopCoroutine(coroutine);
                }

                if (receiveBytesCoroutine != null)
                {
                    StopCoroutine(receiveBytesCoroutine);
                }

                if (audioCoroutine != null)
                {
                    StopCoroutine(audioCoroutine);
                }

                OnStartTransData();
                bytesList.Clear();
                playingAudioSource.Stop();
                playingAudioSource.clip = null;
                clip = null;
                lock (bufferLock)
                {
                    buffer.Clear();
                }
                isTransfering = true;
                // Starting the clock here delays the first run-task by just over 1 second, which
                // lets several quick StartTransData calls go out in one message.
                preSendTime = Time.time;
                coroutine = StartCoroutine(SendRunTaskInstruction());
            }


            LockIn();
        }

        private Coroutine coroutine;

        private IEnumerator SendRunTaskInstruction()
        {
            float timeTemp = Time.time;
            // Waits at most 10 seconds for the socket to open. After that the loop ends, but
            // isTransfering stays true.
            while (!dataPort.IsOpen)
            {
                yield return 0;
                if (Time.time - timeTemp > 10)
                {
                    Debug.LogError("等待超时");
                    yield break;
                }
            }

            int countOfTextBufferIsNull = 0;

            while (isTransfering)
            {
                // Example: before the run-task has gone out, text is sent once more than 1 second
                // has passed since preSendTime. After that, text is sent once more than 3 seconds
                // have passed.
                if (Time.time - preSendTime > bufferDuration || (!haveReceivedData && Time.time - preSendTime > 1))
                {
                    if (textBuffer.Length > 0)
                    {
                        countOfTextBufferIsNull = 0;
                        int length = textBuffer.Length;
                        // Snapshot of the text sent in this message. If the send fails, it is put
                        // back in front of any text that arrived in the meantime.
                        string textTemp = textBuffer;
                        string jsonString = "";
                        if (haveReceivedData)
                        {
                            jsonString = CreateContinueTaskInstruction(textBuffer, taskID);
                        }
                        else
                        {
                            jsonString = CreateRunTaskInstruction(textBuffer);
                        }

                        // The send runs as its own coroutine and the loop does not wait for it. So
                        // the sent text is removed from the buffer right away, and the failure
                        // callback restores it later.
                        StartCoroutine(dataPort.SendText(jsonString,
                            (str) =>
                            {
                                if (haveReceivedData)
                                {
                                    Debug.Log("文本发送成功." + textTemp + "---" + str);
                                }
                                else
                                {
                                    Debug.Log("启动指令及文本发送成功." + str);
                                    // Receiving starts only after the run-task send succeeds, and
                                    // the flag flips so that the next chunk goes out as
                                    // continue-task.
                                    ReceiveResult();
                                    haveReceivedData = true;
                                }
                            }, (str) =>
                            {
                                //加塞前面的内容
                                textBuffer = textTemp + textBuffer;
                                Debug.LogError("Error sending run-task instruction: " + str);
                            }));
                        //删除已经确认发送成功的内容
                        textBuffer = textBuffer.Remove(0, length);
                        preSendTime = Time.time;
                    }
                    else
                    {
                        countOfTextBufferIsNull++;
                        // finish-task goes out only on the second empty check in a row, giving
                        // late text one more interval; it repeats each interval until the send
                        // succeeds and clears isTransfering (preSendTime restarts the interval,
                        // otherwise it went out every frame).
                        if (countOfTextBufferIsNull > 1)
                        {
                            string finishTaskInstruction = CreateFinishTaskInstruction(taskID);
                            Debug.Log("没有新的文本需要发送了，想服务器发送文本结束指令,结束指令：" + finishTaskInstruction);
                            StartCoroutine(dataPort.SendText(finishTaskInstruction,
                                (str) =>
                                {
                                    Debug.Log("文本结束指令发送成功，慢慢等待音频结束." + str);
                                    // Ends the send loop. Playback and the end of the transfer are
                                    // then left to ProcessAudioStream.
                                    isTransfering = false;
                                },
                                (str) =>
                                {
                                    Debug.LogError("文本结束指令发送失败: " + str);
                                }));
                            preSendTime = Time.time;
                        }
                    }
                }

                yield return 0;
            }
        }

        private Coroutine receiveBytesCoroutine;

        private void ReceiveResult()
        {
            // Each frame is decoded as UTF-8. Text that starts with "{" and ends with "}" is
            // handled as a protocol event, and anything else is passed on as audio bytes.
            receiveBytesCoroutine = StartCoroutine(dataPort.ReceiveBytes(_bytes =>
                {
                    string txt = System.Text.Encoding.UTF8.GetString(_bytes, 0, _bytes.Length);
                    if (txt.StartsWith("{") && txt.EndsWith("}"))
                    {
                        try
                        {
                            var node = JSONNode.Parse(txt);
                            if (node.HasKey("header") && node["header"].HasKey("event"))
                            {
                                switch (node["header"]["event"].Value)
                                {
                                    case "task-started":
                                        Debug.Log("任务启动成功，即将开始接收音频流");
                                        break;
                                    case "task-finished":
                                        Debug.Log("任务完成");
                                        // 不足1秒的音频在任务完成时也开始播放，否则永远不播放、虫洞一直锁定
                                        HandleAudioData(new byte[0], true);
                                        break;
                                    case "result-generated":
                                        ParseResult(node["payload"]);
                                        break;
                                    // Every event value other than the three above lands here.
                                    default:
                                        Debug.Log("task-failed事件：任务失败");
                                        break;
                                }
                            }
                            else
                            {
                                Debug.Log("没有header，启动失败");
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.Log("e.Message:" + e.Message);
                        }
                    }
                    else
                    {
                        HandleAudioData(_bytes);
                    }
                }, (str) => 
                {
                }, true, chunkSize));
        }

        /// <summary>
        /// Playback starts after more than one second of samples (over 22050) is buffered,
        /// which smooths out network jitter, or when the task has finished with any samples left.
        /// </summary>
        private void HandleAudioData(byte[] audioData, bool taskFinished = false)
        {
            if (buffer == null)
            {
                buffer = new List<float>();
            }

            //加入音频文件，必要的转换
            if (audioData.Length > 0)
            {
                // Samples from a frame with an odd byte count are rounded down by
                // ConvertBytesToFloats. The full frame is still kept for the WAV file.
                bytesList.AddRange(audioData);
                float[] floats = ConvertBytesToFloats(audioData);
                AppendData(floats);
            }

            if (playingAudioSource != null)
            {
                // ProcessAudioStream assigns the clip before its first yield, so this check lets
                // playback start only once per transfer.
                if (playingAudioSource.clip == null)
                {
                    // More than 22050 samples means over one second of mono audio at 22050 Hz. For
                    // example, 22051 buffered samples start playback, while 22050 wait for more
                    // unless the task has finished.
                    if (buffer.Count > sampleRate || (taskFinished && buffer.Count > 0))
                    {
                        if (!drivenByFirstDatum && drivingEventByFirstDatum != null)
                        {
                            DriveEvent(drivingEventByFirstDatum, out drivenByFirstDatum);
                        }

                        Debug.Log("StartCoroutine(ProcessAudioStream())");
                        audioCoroutine = StartCoroutine(ProcessAudioStream());
                    }
                }
            }
        }

        public void AppendData(float[] newData)
        {
            // 音频线程（OnAudioRead）与主线程共用缓冲，加锁
            lock (bufferLock)
            {
                foreach (var d in newData)
                {
                    buffer.Add(d);
                }
            }
        }

        /// <summary>
        /// Copies min(data.Length, buffer.Count) samples and removes them from the front of the
        /// buffer. Example: a 4096-sample request with 1000 buffered copies 1000 samples, empties
        /// the buffer, and leaves the last 3096 slots of data unwritten.
        /// </summary>
        private void OnAudioRead(float[] data)
        {
            lock (bufferLock)
            {
                int preCount = Mathf.Min(data.Length, buffer.Count);
                for (int i = 0; i < data.Length && i < buffer.Count; i++)
                {
                    data[i] = buffer[i];
                }

                buffer.RemoveRange(0, preCount);
            }
        }

        private IEnumerator ProcessAudioStream()
        {
            bufferCountIsZero = 0;
            // The length is 22050 × 3 × 10000 = 661,500,000 samples, about 30,000 seconds, so a
            // streamed clip does not end during a transfer. Playback stops through the checks
            // below instead.
            clip = AudioClip.Create("StreamClip", sampleRate * (int) bufferDuration * 10000, channels, sampleRate,
                true, OnAudioRead);
            playingAudioSource.clip = clip;
            playingAudioSource.Play();
            if (drivingEventAllways != null)
            {
                // The out value sets transferring, and the loop below keeps running only while it
                // is true.
                DriveEventWithAudioClip(drivingEventAllways, clip, out transferring);
            }

            // Each check waits with WaitForSeconds(0), so ten consecutive empty checks span
            // roughly ten frames rather than a fixed time. Any buffered sample resets the count.
            while (transferring && bufferCountIsZero < updatingCountPerSecond)
            {
                if (buffer.Count > 0)
                {
                    bufferCountIsZero = 0;
                }
                else
                {
                    bufferCountIsZero++;
                }

                yield return new WaitForSeconds(0f);
            }

            // Gives the samples the callback last handed to the clip time to play before
            // EndTransData stops the source.
            yield return new WaitForSeconds(0.5f);
            //如果标记保存录音，则进行保存音频文件（文件名用24小时制，免得上下午同一时刻的录音互相覆盖）
            if (voiceRecord)
            {
                // The saved WAV holds the raw 16-bit mono bytes at 22050 Hz, in the same format
                // they were received and decoded in.
                SoundUtility.SaveWav(Path.Combine(Application.persistentDataPath, dirNameForRecordingFile, DateTime.Now.ToString("yyyyMMddHHmmss") + ".wav"), bytesList.ToArray(), sampleRate, channels,
                    bitsPerSample);
                bytesList.Clear();
            }

            Debug.Log("音频结束，重置虫洞");
            EndTransData();
        }

        private Coroutine audioCoroutine;

        /// <summary>
        /// 解析返回结果
        /// </summary>
        /// <param name="resultNode"></param>
        private void ParseResult(JSONNode resultNode)
        {
        }

        protected override void Update()
        {
            base.Update();
            // Test mode starts the tip clip on the first frame where the source has no clip. After
            // that it is switched off.
            if (isTestMode)
            {
                if (playingAudioSource != null && playingAudioSource.clip == null)
                {
                    playingAudioSource.clip = clip;
                    playingAudioSource.Play();
                    if (drivingEventAllways != null)
                    {
                        DriveEventWithAudioClip(drivingEventAllways, clip, out transferring);
                    }
                    // 测试模式只走一次，之后的正式运行不再进入这里
                    isTestMode = false;
                }
            }
        }
        public override void EndTransData()
        {
            base.EndTransData();
            Reset();
        }

        public override void Reset()
        {
            // Besides resetting the base state, this closes the port and empties the text buffer
            // and task id. The next StartTransData therefore reopens the port and begins a new
            // task with a new run-task and a fresh UUID.
            base.Reset();
            // Initialize 之前也可能被调用，播放器与数据端口可能还没有
            if (playingAudioSource != null)
            {
                playingAudioSource.Stop();
                playingAudioSource.clip = null;
            }
            clip = null;
            if (dataPort != null)
            { 
                dataPort.ClosePort();
                dataPort.ClearTask();
            }
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }

            if (receiveBytesCoroutine != null)
            {
                StopCoroutine(receiveBytesCoroutine);
            }

            if (audioCoroutine != null)
            {
                StopCoroutine(audioCoroutine);
            }

            isTransfering = false;
            lock (bufferLock)
            {
                buffer.Clear();
            }
            haveReceivedData = false;
            textBuffer = "";
            taskID = "";
        }


        string CreateRunTaskInstruction(string text)
        {
            // Passing the stored taskID reuses it if one is set. Otherwise the header generates
            // one, and the lines below store it for later continue and finish messages.
            var instruction = new
                RunTaskInstructionForCosyTTS(model, taskID);
            //将一些必要的字段重新赋值
            instruction.header.action = "run-task";
            // The voice enum's member name is sent as the voice string.
            instruction.payload.parameters.voice = voice.ToString();
            instruction.payload.input.text = text;

            if (string.IsNullOrEmpty(taskID))
            {
                taskID = instruction.header.task_id;
            }

            string jsonString = JsonUtility.ToJson(instruction);
            Debug.Log("jsonString:" + jsonString);
            return jsonString;
        }

        string CreateContinueTaskInstruction(string text, string _taskID = "")
        {
            // The object initializer runs after the constructor, so the action set here overrides
            // whatever the constructor left.
            string jsonString = JsonUtility.ToJson(new ContinueTaskInstructionForCosyTTS(text, _taskID)
                { header = { action = "continue-task" } });
            Debug.Log("jsonString:" + jsonString);
            return jsonString;
        }

        string CreateFinishTaskInstruction(string _taskID = "")
        {
            // Built by string concatenation: the task id is inserted as is, and the payload's
            // input is an empty object.
            string jsonString =
                "{\"header\":{\"action\":\"finish-task\",\"task_id\":\"" + _taskID +
                "\",\"streaming\":\"duplex\"},\"payload\":{\"input\":{} } }";
            Debug.Log("jsonString:" + jsonString);
            return jsonString;
        }


        static string CreateCommand(string action, string taskId, string streaming, object payload)
        {
            return JsonUtility.ToJson(new
            {
                header = new { action = action, task_id = taskId, streaming = streaming },
                payload = payload
            });
        }

        /// <summary>
        /// Reads little-endian signed 16-bit samples and divides by 32767. Example: bytes 0xFF,0x7F
        /// give 32767, which is 1.0, and bytes 0x00,0x80 give -32768, about -1.00003. The indexing
        /// assumes two bytes per sample, and a trailing odd byte is dropped.
        /// </summary>
        float[] ConvertBytesToFloats(byte[] bytes, int bitsPerSample = 16)
        {
            float[] floats = new float[bytes.Length / (bitsPerSample / 8)];

            for (int i = 0; i < floats.Length; i++)
            {
                // 16-bit sample is stored as two bytes and need to be converted to float
                floats[i] = (short) (((bytes[i * 2]) | ((int) bytes[i * 2 + 1] << 8)) & 0xFFFF) / (float) 0x7fff;
            }

            return floats;
        }

        private void OnDisable()
        {
            // Passing null targets the default microphone device, which is stopped only if it is
            // recording.
            if (Microphone.IsRecording(null))
            {
                Microphone.End(null);
            }
        }
    }
}
