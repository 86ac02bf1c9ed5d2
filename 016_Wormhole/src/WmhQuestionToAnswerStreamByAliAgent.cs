/*
 * Sends a prompt to an agent-style streaming endpoint and passes on the reply in two forms: the
 * full text so far, and the pieces that arrived since the last drive. StartTransData builds a
 * KeyInAliAgent body carrying any session_id from an earlier reply, sets focusPartID to 1 and
 * starts GetStreamingData, which reparses the whole download buffer every frame.
 * HandleStreamingResponse consumes events only when their id matches focusPartID, in sequence,
 * appending their text to result and resultPart and saving session_id. OnUpdateDrivingEvent drives
 * the full-text and part events, then empties resultPart. A stop reason or a finished download
 * drives drivingEventByLastDatum and EndTransData, and empty settings switch to a two-second test
 * mode in Update.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Rendering;



namespace Wormhole
{
    public class WmhQStringToAStringStreamByAliAgent : WormHoleBase, ISetAIAuth
    {
        [Header("数据虫洞请求参数,从阿里云获取,url、apikey、model为必填项"),SerializeField]
        private string url = "";

        [SerializeField]       
        private string apiKey = "";
        [SerializeField]
        private string model = "";
        /// <summary>
        /// Value of the X-DashScope-SSE request header. It can be edited in the inspector, and
        /// SetAuthInfo does not change it.
        /// </summary>
        [SerializeField]
        private string x_DashScope_SSE = "enable";
        /// <summary>
        /// Taken from the output.session_id of replies and sent with the next prompt. The field is
        /// private to this class, so neither EndTransData nor the base Reset clears it, and later
        /// prompts reuse it until a reply carries a new one.
        /// </summary>
        string session_id;
        string memory_id;
        /// <summary>
        /// result holds the full text of the run, while resultPart collects only text that has not
        /// yet been sent to the part event.
        /// </summary>
        protected string result = "";
        protected string resultPart = "";
        /// <summary>
        /// Id of the next stream event to consume. Each request resets it to 1 so that the first
        /// event, which the parser counts as 1, is accepted.
        /// </summary>
        int focusPartID = 1;

        [Header("【方法参数必须是String】虫洞转换传输的数据自始至终都驱动的事件，流式字符串累加后的结果驱动")]
        public UnityEvent drivingEventAllways;
        [Header("【方法参数必须是String】虫洞转换传输的数据的流式分包字符串驱动的事件")]
        public UnityEvent drivingEventAllwaysByStreamStringPart;
        [Header("【方法参数必须是String】虫洞转换输出的最后一个数据驱动的事件")]
        public UnityEvent drivingEventByLastDatum;

        bool isTestMode;
        float startTestTime;
        float testTimeDuration = 2;
        protected override void OnLoadConfig()
        {
            base.OnLoadConfig();
            // Reads its own asset name, separate from the one the chat classes use.
            TextAsset txtAsset = Resources.Load<TextAsset>("WmhQuestionToAnswerStreamByAliAgentCfg");
            if (txtAsset == null || txtAsset.text == "")
            {
                return;
            }
            SetAuthInfo(txtAsset.text);
        }
        public void SetAuthInfo(string authJsonString)
        {
            var jsonNode = JSONNode.Parse(authJsonString);
            if (jsonNode.HasKey("url"))
            {
                url = jsonNode["url"].Value;
            }
            if (jsonNode.HasKey("apiKey"))
            {
                apiKey = jsonNode["apiKey"].Value;
            }
            if (jsonNode.HasKey("model"))
            {
                model = jsonNode["model"].Value;
            }
            
            Debug.Log("WmhQuestionToAnswerStreamByAli配置文件加载完毕.");
        }
        public string GetAIType()
        {
            return "WmhQStringToAStringStreamByAli";
        }

        public void StartTransData(string content)
        {
            Debug.Log("通义千问提交问题");
            if (lockIn)
            {
                Debug.Log("数据虫洞入口处于锁定状态，执行完当前操作可以用Reset方法对其放开");
                return;
            }

            if (string.IsNullOrEmpty(content))
            {
                Debug.Log("转换传送的数据不能为空");
                return;
            }

            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(model))
            {
                Debug.Log("URL、apiKey、AI模型名称（model)中的一个或多个没有提供，以测试模式方式运行该虫洞");
                isTestMode = true;
                startTestTime = Time.time;
                haveDataIn = true;
                haveResultData = true;
                drivenByFirstDatum = false;
                drivenByLastDatum = false;
                // Both buffers are cleared so that Update can grow result from nothing and pass
                // each gained piece through resultPart.
                this.result = "";
                this.resultPart = "";
                return;
            }

            // result is not cleared here; it starts empty because EndTransData clears it when a
            // run ends.
            OnStartTransData();

            var jsonContent = "" ;
            // Asks for incremental output with has_thoughts false. session_id and memory_id are
            // included only when they are non-empty.
            jsonContent = JsonUtility.ToJson(new KeyInAliAgent(content, session_id, memory_id, true,false));

            Debug.Log("jsonContent:" + jsonContent);
            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }
            // Must be reset before the coroutine starts. Otherwise the first event, parsed as id
            // 1, and every event after it would be skipped.
            focusPartID = 1;
            mainCoroutine = StartCoroutine(GetStreamingData(url, jsonContent, apiKey));
            LockIn();
        }

        Coroutine mainCoroutine;
        private IEnumerator GetStreamingData(string url, string jsonContent, string apiKey)
        {
            Uri uri = new Uri(url);
            url = uri.ToString();
            using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
            {
                byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonContent);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();

                request.SetRequestHeader("Authorization", "Bearer " + apiKey); // 设置你的 API 密钥
                request.SetRequestHeader("Content-Type", "application/json");
                request.SetRequestHeader("X-DashScope-SSE", x_DashScope_SSE);               
                // The request is not yielded on; the loop below polls its growing buffer once per
                // frame.
                request.SendWebRequest();

                while (true)
                {
                    // This is the whole body received so far, so the same events reappear each
                    // frame and focusPartID filters them.
                    var newStr = request.downloadHandler.text;
                    // A "stop" finish_reason ends the answer just as the end of the download does,
                    // so both drive the last-datum event.
                    if (!HandleStreamingResponse(newStr) || request.downloadHandler.isDone)
                    {
                        if (!drivenByLastDatum && haveResultData && drivingEventByLastDatum != null)
                        {
                            DriveEventWithString(drivingEventByLastDatum, result, out drivenByLastDatum);
                        }
                        break;
                    }
                    yield return null;
                }
                request.Dispose();
                EndTransData();
            }
        }

        private bool HandleStreamingResponse(string response)
        {
            // resultPart holds only the text consumed during this call.
            resultPart = "";
            // 只解析收完整的事件（以空行结尾），半个事件留到下一帧，免得事件序号已前进却丢了它的数据
            int completeLength = response.LastIndexOf("\n\n");
            // Example: a buffer ending in "data:{X}\n\nid:3\nev" is cut just after the blank line,
            // so event 3 waits for the next frame. With no blank line received yet, nothing is
            // parsed.
            response = completeLength < 0 ? "" : response.Substring(0, completeLength + 2);
            // Splitting on "\n\nid:" leaves the first event with its "id:" prefix, while later
            // events start at their number, such as "2\n…". That is why the id is read in two
            // different ways below.
            var chunkArray = response.Split(new string[] { "\n\nid:" }, StringSplitOptions.RemoveEmptyEntries);
            foreach ( var chunk in chunkArray)
            {            
                var chunkItemArray = chunk.Split("\n", StringSplitOptions.None);
                // An event needs at least four lines, with the data on the fourth line; shorter
                // chunks are skipped.
                if (chunkItemArray.Length >= 4)
                {
                    var partID = 0;
                    // The first event's id text is not parsed; it is taken as 1. Any other first
                    // line that is not an integer skips the chunk.
                    if (chunkItemArray[0].StartsWith("id:"))
                    {
                        partID = 1;
                    }
                    else if (!Int32.TryParse(chunkItemArray[0], out partID))
                    {
                        continue;
                    }                   
                    // Since the whole buffer is reparsed every frame, this check lets each event
                    // through only once. If events 1 to 3 arrive in one frame, focusPartID ends at
                    // 4, and the next frame passes over them and starts at event 4. The counter
                    // moves on before the data line is checked, so a malformed event is passed
                    // over too.
                    if (partID == focusPartID)
                    {
                        focusPartID++;
                        var dataStr = chunkItemArray[3];
                        if (dataStr.StartsWith("data:"))
                        {
                            var dataJsonStr = dataStr.Substring(5).Trim();
                            var node = JSON.Parse(dataJsonStr);
                            if (node.HasKey("output"))
                            {
                                var outputNode = node["output"];                              
                                if (outputNode.HasKey("session_id"))
                                {
                                    // Saved for the next StartTransData, which sends it back in
                                    // the request body.
                                    session_id = outputNode["session_id"].Value;
                                }
                                if (outputNode.HasKey("text"))
                                {
                                    var text = outputNode["text"].Value;
                                    resultPart += text;
                                    result += text;
                                    haveResultData = true;
                                    haveDataIn = true;
                                }
                                // The text of the stopping event has already been added before
                                // false is returned.
                                if (outputNode.HasKey("finish_reason") && outputNode["finish_reason"].Value == "stop")
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                Debug.Log("未包含output节点");
                            }
                        }
                        else
                        {
                            Debug.Log("非标准数据");

                        }
                    }
                }
            }
            return true;
        }
 
        protected override void Update()
        {
            base.Update();            
            if (isTestMode)
            {
                var testStr = "当前为测试模式，当你看到这个文本，说明你当前配置没问题，正确填入虫洞的URL、apiKey、Model便可正常输出，或者发布到SpacePlayer中进行运行";
                // Test mode imitates streamed text: result is the growing prefix and resultPart
                // only what it gained since the last frame (appending the prefix every frame
                // repeated the text).
                var shownStr = testStr.Substring(0, System.Math.Min(Mathf.RoundToInt(Time.time - startTestTime) * 10, testStr.Length));
                resultPart += shownStr.Substring(result.Length);
                result = shownStr;
                // Example: after 0.6 seconds, RoundToInt gives 1, so result shows 10 characters
                // and resultPart receives those same 10. After 1.6 seconds, resultPart receives
                // characters 10 to 19.
                if (Time.time - startTestTime >= testTimeDuration)
                {
                    if (!drivenByLastDatum && haveResultData && drivingEventByLastDatum != null)
                    {
                        DriveEventWithString(drivingEventByLastDatum, "当前为测试模式，当你看到这个文本，说明你当前配置没问题，正确填入虫洞的URL、apiKey、Model便可正常输出，或者发布到SpacePlayer中进行运行", out drivenByLastDatum);
                    }
                    // 测试模式只走一次，结束后之后的正式运行不再进入这里
                    isTestMode = false;
                    EndTransData();
                }
            }
           
        }

        protected override void OnUpdateDrivingEvent()
        {
            // Both events are driven on each call. resultPart is emptied afterwards, so each piece
            // goes out once while result keeps growing. When the part event is driven,
            // transferring ends up with that call's out value.
            if (string.IsNullOrEmpty(result))
            {
                Debug.Log("Result Is Null:");
            }
            else
            {
                DriveEventWithString(drivingEventAllways, result, out transferring);
            }

            if (!string.IsNullOrEmpty(resultPart))
            {
                DriveEventWithString(drivingEventAllwaysByStreamStringPart, resultPart, out transferring);
                resultPart = "";
            }
        }

        public override void EndTransData()
        {
            base.EndTransData();
            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }
            // Cleared so the next run starts from empty text and OnUpdateDrivingEvent stops
            // sending this answer.
            result = "";
            Reset();
        }
    }

    [System.Serializable]
    public class KeyInAliAgent
        {
        public AgentInput input;
        public Parameters parameters;
        /// <summary>
        /// A null or empty session id or memory id leaves that field unset, so the first prompt
        /// goes out without one.
        /// </summary>
        public KeyInAliAgent(string _prompt, string _session_id, string _memory_id, bool _stream = false, bool _has_thoughts = false)
        {

            input = new AgentInput { prompt = _prompt };
            if (!string.IsNullOrEmpty(_session_id))
            {
                input.session_id = _session_id;
            }
            if (!string.IsNullOrEmpty(_memory_id))
            {
                input.memory_id = _memory_id;
            }

            // incremental_output follows _stream; StartTransData passes true for it and false for
            // has_thoughts.
            parameters = new Parameters
            {
                incremental_output = _stream,
                has_thoughts = _has_thoughts,
            };
        }

        [System.Serializable]
        public class AgentInput
        {
            public string prompt;
            public string session_id;
            public string memory_id;
            [SerializeField]
            public Dictionary<string, string> biz_params;
        }

        [System.Serializable]
        public class Parameters
        {
            public bool incremental_output;
            public bool has_thoughts;
        }
    }
}
