/*
 * Sends one question string to a chat-completion endpoint as a single non-streamed POST and hands
 * the answer text to drivingEventByLastDatum. The url, apiKey and model come from the inspector or
 * from SetAuthInfo, which OnLoadConfig feeds with a Resources text asset. StartTransData checks
 * the lock and the input, builds the body with KeyInAli, starts the request coroutine and locks
 * the entry. The coroutine parses the reply through ParseResult and then ends the run with
 * EndTransData, which stops the coroutine and calls Reset. If any of the three settings is empty,
 * StartTransData switches to a test mode instead, and Update drives the event with a fixed message
 * after two seconds.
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
    public class WmhQStringToAStringByAli : WormHoleBase, ISetAIAuth
    {
        [Header("数据虫洞请求参数,从阿里云获取,url、apikey、model为必填项"),SerializeField]
        private string url = "";
        [SerializeField]       
        private string apiKey = "";
        [SerializeField]
        private string model = "";


        [Header("【参数必须为String】虫洞转换输出的最后一个数据驱动的事件")]
        public UnityEvent drivingEventByLastDatum;

        protected string result = "";

        /// <summary>
        /// Test-mode state. StartTransData sets it when a setting is missing, and Update checks it
        /// every frame against testTimeDuration, which is in seconds.
        /// </summary>
        bool isTestMode;
        float startTestTime;
        float testTimeDuration = 2;
        protected override void OnLoadConfig()
        {
            base.OnLoadConfig();
            // Uses the same asset name as WmhQStringToAStringStreamByAli, so both classes read one
            // configuration file. A missing or empty asset leaves the inspector values in place.
            TextAsset txtAsset = Resources.Load<TextAsset>("WmhQuestionToAnswerStreamByAliCfg");
            if (txtAsset == null || txtAsset.text == "")
            {
                return;
            }
            SetAuthInfo(txtAsset.text);
        }
        public void SetAuthInfo(string authJsonString)
        {
            // Absent keys keep their current values, so a file may set just one of the three
            // settings.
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
            
            Debug.Log("WmhQuestionToAnswerByAli配置文件加载完毕.");
        }
        public string GetAIType()
        {
            return "WmhQStringToAStringByAli";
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

            // The test path returns before OnStartTransData and LockIn. Calling again while
            // settings are still missing sets startTestTime anew and restarts the two seconds.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(model))
            {
                Debug.Log("URL、apiKey、AI模型名称（model)中的一个或多个没有提供，以测试模式方式运行该虫洞");
                isTestMode = true;
                startTestTime = Time.time;
                haveDataIn = true;
                haveResultData = true;
                drivenByFirstDatum = false;
                drivenByLastDatum = false;
                this.result = "当前为测试模式，当你看到这个文本，说明你当前配置没问题，正确填入虫洞的URL、apiKey、Model便可正常输出，或者发布到SpacePlayer中进行运行";
                return;
            }

            // Clears the answer from the previous run before this one starts.
            result = "";
            OnStartTransData();

            // The body holds the model, stream false and one message with role "user". For
            // example, content "hi" yields a single entry in messages whose content is "hi".
            var jsonContent = JsonUtility.ToJson(new KeyInAli(model, new string[] { content }, new string[] { "user" }));
            Debug.Log("jsonContent:" + jsonContent);
            // A coroutine left over from an earlier call is stopped first, so only one request
            // writes result at a time.
            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }
            mainCoroutine = StartCoroutine(SendPostRequestAsync(url, jsonContent, apiKey));
            LockIn();
        }

        Coroutine mainCoroutine;
        private IEnumerator SendPostRequestAsync(string url, string jsonContent, string apiKey)
        {
            UnityWebRequest request = new UnityWebRequest(url, "POST");
            request.SetRequestHeader("Authorization", "Bearer " + apiKey);
            request.SetRequestHeader("Accept", "application/json");
            request.SetRequestHeader("Content-Type", "application/json");
            byte[] jsonBytes = new System.Text.UTF8Encoding().GetBytes(jsonContent);
            request.uploadHandler = new UploadHandlerRaw(jsonBytes);
            request.downloadHandler = new DownloadHandlerBuffer();

            // Yields until the whole reply has arrived, so nothing is driven before then.
            yield return request.SendWebRequest();

            // 处理响应
            if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError(request.error);
            }
            else

            {
                var contentResult = request.downloadHandler.text;
                // Only a body that starts with '{' and ends with '}' is parsed. Anything else,
                // including an empty body, is logged, and the run still ends below.
                if (!string.IsNullOrEmpty(contentResult) && contentResult.StartsWith('{') && contentResult.EndsWith('}'))
                {
                    var resultNode = JSONNode.Parse(contentResult);
                    ParseResult(resultNode);
                }
                else
                {
                    Debug.LogError("没有搜到完整的回答信息");
                }
            }
            // Runs after both success and error, so every request ends its run here.
            EndTransData();
            request.Dispose();
        }

        void ParseResult(JSONNode resultNode)
        {
            Debug.Log("resultNode:"+ resultNode);
            if (resultNode.HasKey("choices"))
            {
                // Each choice carrying message.content overwrites result, so after the loop result
                // holds the last such choice. The event is guarded by drivenByLastDatum, which
                // DriveEventWithString sets through its out parameter, and it is driven from the
                // first choice that passes the check.
                var answerNodeArray = resultNode["choices"].AsArray;
                for (int i = 0, iLen = answerNodeArray.Count; i < iLen; i++)
                {
                    if (answerNodeArray[i].HasKey("message") && answerNodeArray[i]["message"].HasKey("content"))
                    {
                        result = answerNodeArray[i]["message"]["content"].Value;
                        if (!string.IsNullOrEmpty(result) && !haveResultData)
                        {
                            haveResultData = true;
                        }
                        if (!drivenByLastDatum && haveResultData && drivingEventByLastDatum != null)
                        {
                            DriveEventWithString(drivingEventByLastDatum, result, out drivenByLastDatum);
                        }
                    }
                }

            }
        }

        protected override void Update()
        {
            base.Update();
            if (isTestMode)
            {
                // Example: a test run started at Time.time 10.0 finishes on the first frame at or
                // after 12.0.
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

        public override void EndTransData()
        {
            base.EndTransData();
            // Stops the request coroutine when the run is ended from outside it, for example from
            // Update in test mode.
            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }
            Reset();
        }

    }

}
