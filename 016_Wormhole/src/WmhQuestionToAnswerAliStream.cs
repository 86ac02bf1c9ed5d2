/*
 * Streams a chat-completion answer as server-sent lines and passes the growing text on while it
 * arrives. StartTransData validates the input, builds a streaming KeyInAli body and starts
 * GetStreamingData. That coroutine polls the download buffer every frame and lets
 * HandleStreamingResponse rebuild result from all complete lines received so far.
 * OnUpdateDrivingEvent sends the current result to drivingEventAllways, and the final text goes to
 * drivingEventByLastDatum once a "stop" finish reason appears or the download finishes.
 * EndTransData then stops the coroutine, clears result and calls Reset. If url, apiKey or model is
 * empty, a two-second test mode in Update reveals a fixed message instead.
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
    public class WmhQStringToAStringStreamByAli : WormHoleBase, ISetAIAuth
    {
        //私有属性 需要事先在编辑器中设置好url、apiKey、model
        [Header("数据虫洞请求参数,从阿里云获取,url、apikey、model为必填项"), SerializeField]
        private string url = "";
        [SerializeField]
        private string apiKey = "";
        [SerializeField]
        private string model = "";

        [Header("标记结果是否是流式的")]
        public bool resultIsStream = true;
        [Header("【方法参数必须是String】虫洞转换传输的数据自始至终都驱动的事件")]
        public UnityEvent drivingEventAllways;

        [Header("【方法参数必须是String】虫洞转换输出的最后一个数据驱动的事件")]
        public UnityEvent drivingEventByLastDatum;

        protected string result = "";

        bool isTestMode;
        float startTestTime;
        float testTimeDuration = 2;
        protected override void OnLoadConfig()
        {
            base.OnLoadConfig();
            // Shares its asset name with WmhQStringToAStringByAli, so both classes pick up the
            // same settings.
            TextAsset txtAsset = Resources.Load<TextAsset>("WmhQuestionToAnswerStreamByAliCfg");
            if (txtAsset == null || txtAsset.text == "")
            {
                return;
            }
            SetAuthInfo(txtAsset.text);
        }
        public void SetAuthInfo(string authJsonString)
        {
            // Absent keys keep their current values, whether those came from the inspector or from
            // an earlier call.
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

            // Unlike the request path, test mode skips OnStartTransData and LockIn, and it starts
            // with an empty result that Update then grows step by step.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(model))
            {
                Debug.Log("URL、apiKey、AI模型名称（model)中的一个或多个没有提供，以测试模式方式运行该虫洞");
                isTestMode = true;
                startTestTime = Time.time;
                haveDataIn = true;
                haveResultData = true;
                drivenByFirstDatum = false;
                drivenByLastDatum = false;
                this.result = "";
                return;
            }

            result = "";
            OnStartTransData();

            var jsonContent = "" ;
            // The last argument sets stream to true in the body, so the reply arrives as a series
            // of lines beginning with "data:".
            jsonContent = JsonUtility.ToJson(new KeyInAli(model, new string[] { content }, new string[] { "user" },true));

            Debug.Log("jsonContent:" + jsonContent);
            // Stops any earlier request coroutine, so two streams never rebuild result at once.
            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }
            mainCoroutine = StartCoroutine(GetStreamingData(url, jsonContent, apiKey));
            LockIn();
        }

        Coroutine mainCoroutine;
        private IEnumerator GetStreamingData(string url, string jsonContent, string apiKey)
        {
            // A malformed url makes the Uri constructor throw before any request is made.
            // Otherwise the string is rebuilt in Uri's normalized form.
            Uri uri = new Uri(url);
            url = uri.ToString();
            using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
            {
                byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonContent);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();

                request.SetRequestHeader("Authorization", "Bearer " + apiKey); // 设置你的 API 密钥
                request.SetRequestHeader("Content-Type", "application/json");
                request.SetRequestHeader("X-DashScope-SSE", "enable");
                // The request is not yielded on. It runs in the background while the loop below
                // reads its partial buffer each frame.
                request.SendWebRequest();

                while (true)
                {
                    // downloadHandler.text returns the whole body received so far, not just the
                    // new bytes, so every frame reparses everything.
                    var newStr = request.downloadHandler.text;
                    // Returning false means a "stop" finish_reason was seen: the answer is complete,
                    // so the last-datum event is driven just as when the download is done.
                    if (!HandleStreamingResponse(newStr) || request.downloadHandler.isDone)
                    {
                        if (!drivenByLastDatum && haveResultData && drivingEventByLastDatum != null)
                        {
                            // The event is guarded by drivenByLastDatum, which the call sets
                            // through its out parameter, and by haveResultData, so a stream that
                            // never delivered content does not drive it.
                            DriveEventWithString(drivingEventByLastDatum, result, out drivenByLastDatum);
                        }
                        break;
                    }
                    yield return null;
                }
                // Reached only through the break, so the run ends both on a stop reason and on a
                // finished download.
                EndTransData();
            }
        }
        private bool HandleStreamingResponse(string response)
        {
            Debug.Log("response:" + response);
            // result is rebuilt from the start of the buffer on every call rather than appended
            // to, which keeps earlier deltas from being counted twice.
            result = "";
            // 只解析收完整的行：最后一行还没收完（不以换行结尾）就留到下一帧，免得解析半行JSON出错中断
            response = response.Substring(0, response.LastIndexOf('\n') + 1);
            // Example: the buffer "data:{A}\ndata:{B" is cut to "data:{A}\n", so B waits until its
            // newline arrives.
            var lineArray = response.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lineArray)
            {
                if (line.Contains("data:"))
                {
                    // Drops the first five characters, which removes the prefix when the line
                    // begins with "data:".
                    string jsonLine = line.Substring(5).Trim(); // 去掉"data:"前缀  
                    var node = JSON.Parse(jsonLine);
                    if (node.HasKey("choices"))
                    {
                        var chioceArray = node["choices"].AsArray;
                        for (int i = 0; i < chioceArray.Count; i++)
                        {
                            // Each delta's content is appended in order. A choice whose
                            // finish_reason is "stop" ends parsing at once and returns false, with
                            // result holding the text parsed before it.
                            if (chioceArray[i].HasKey("delta") && chioceArray[i]["delta"].HasKey("content"))
                            {
                                var deltaResult = chioceArray[i]["delta"]["content"].Value;
                                result += deltaResult;
                                haveResultData = true;
                                haveDataIn = true;
                            }
                            else if (chioceArray[i].HasKey("finish_reason") && chioceArray[i]["finish_reason"].Value == "stop")
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            // true tells the polling loop to keep waiting for more data.
            return true;
        }

        protected override void Update()
        {
            base.Update();
            if (isTestMode)
            {
                var testStr = "当前为测试模式，当你看到这个文本，说明你当前配置没问题，正确填入虫洞的URL、apiKey、Model便可正常输出，或者发布到SpacePlayer中进行运行";
                // Replaces result with the part shown so far, about 10 characters per elapsed
                // second, rounded (appending it every frame repeated the text).
                result = testStr.Substring(0, Math.Min(Mathf.RoundToInt(Time.time - startTestTime) * 10, testStr.Length));
                // Example: 1.4 seconds after the start, RoundToInt gives 1, so result shows the
                // first 10 characters. At 2 seconds the full text goes to the last-datum event and
                // the run ends.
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
            // An empty result is skipped, so nothing is driven before the first delta arrives or
            // after EndTransData has cleared result.
            if (string.IsNullOrEmpty(result))
            {
                Debug.Log("Result Is Null:");
                return;
            }
            // transferring receives the out value of this call each time.
            DriveEventWithString(drivingEventAllways, result, out transferring);
        }

        public override void EndTransData()
        {
            base.EndTransData();
            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }

            // Cleared so that OnUpdateDrivingEvent stops sending the finished answer once the run
            // is over.
            result = "";
            Reset();
        }

    }

    [System.Serializable]
    public class KeyInAli
    {
        [System.Serializable]
        public class Message
        {
            public string role = "user";
            public string content = "";
        }

        public Message[] messages;
        public bool stream = false;
        public string model = "";
        /// <summary>
        /// Pairs contents with roles by index. When roles run short, the remaining messages default
        /// to "user": 3 contents and 1 role give roles[0], "user", "user". Extra roles are ignored.
        /// A null array in either argument throws.
        /// </summary>
        public KeyInAli(string _model, string[] _contents, string[] _roles,bool _stream = false)
        {
            model = _model;
            messages = new Message[_contents.Length];
            for (int i = 0, iLen = _contents.Length; i < iLen; i++)
            {
                if (i >= _roles.Length)
                {
                    messages[i] = new Message { role = "user", content = _contents[i] };
                }
                else
                {
                    messages[i] = new Message { role = _roles[i], content = _contents[i] };
                }
            }

            stream = _stream;
        }
    }
}
