/*
 * Sends an audio file URL to a speech recognition HTTP endpoint and drives a string event with the
 * recognised text or a "failed:" message. During the base Start, settings are first read from a
 * Resources text asset, and SetAuthInfo can overwrite them later. StartTransData locks the entry,
 * then either fails at once when a setting is missing or starts a POST coroutine. Every branch
 * after locking ends in Finish, which drives the event, ends the transfer and resets, so the entry
 * is unlocked again after each result.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace Wormhole
{
    /// <summary>
    /// 语音识别虫洞：把音频文件的 url 交给语音识别服务（SenseVoice），用识别出的文本驱动 drivingEventByLastDatum；
    /// 失败时驱动的文本为 "failed:" 加原因。url、apiKey、model 来自 Resources 的配置或 ISetAIAuth。
    /// 请求：POST url，{"model":..,"input":{"file_urls":[音频url]}}；回答：output.results[0].text。
    /// </summary>
    public class WmhAudioFileUrlToStringByAliSenseVoice : WormHoleBase, ISetAIAuth
    {
        [Header("数据虫洞请求参数,从阿里云获取,url、apikey、model为必填项"), SerializeField]
        private string url = "";
        [SerializeField]
        private string apiKey = "";
        [SerializeField]
        private string model = "";

        [Header("【方法参数必须是String】识别出的文本（失败为failed:原因）驱动的事件")]
        public UnityEvent drivingEventByLastDatum;

        protected override void OnLoadConfig()
        {
            base.OnLoadConfig();
            TextAsset txtAsset = Resources.Load<TextAsset>("WmhAudioFileUrlToStringByAliSenseVoiceCfg");
            // A missing or empty asset leaves the serialized url, apiKey and model unchanged.
            if (txtAsset == null || txtAsset.text == "")
            {
                return;
            }
            SetAuthInfo(txtAsset.text);
        }

        public void SetAuthInfo(string authJsonString)
        {
            // Only keys present in the JSON replace fields, so a host can change apiKey alone.
            // Values are read as plain strings.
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
        }

        public string GetAIType()
        {
            return "WmhAudioFileUrlToStringByAliSenseVoice";
        }

        public void StartTransData(string audioFileUrl)
        {
            if (lockIn)
            {
                Debug.Log("数据虫洞入口处于锁定状态，执行完当前操作可以用Reset方法对其放开");
                return;
            }
            if (string.IsNullOrEmpty(audioFileUrl))
            {
                Debug.Log("转换传送的数据不能为空");
                return;
            }
            // The data flags are set and the entry locked before the settings check. A missing
            // setting therefore still ends through Finish, which unlocks the entry.
            OnStartTransData();
            LockIn();
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(model))
            {
                Finish("failed:语音识别虫洞的URL、apiKey、model没有配置全");
                return;
            }
            // Example with model m and URL u: {"model":"m","input":{"file_urls":["u"]}}.
            JSONObject body = new JSONObject();
            body["model"] = model;
            body["input"] = new JSONObject();
            body["input"]["file_urls"] = new JSONArray();
            body["input"]["file_urls"].Add(audioFileUrl);
            StartCoroutine(SendPostRequest(body.ToString()));
        }

        IEnumerator SendPostRequest(string jsonContent)
        {
            using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
            {
                request.SetRequestHeader("Authorization", "Bearer " + apiKey);
                request.SetRequestHeader("Content-Type", "application/json");
                request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(jsonContent));
                request.downloadHandler = new DownloadHandlerBuffer();
                yield return request.SendWebRequest();

                string text = request.downloadHandler.text;
                JSONNode node = null;
                try
                {
                    // An empty response is parsed as an empty object. A parse failure is logged
                    // and leaves node null, which the checks below treat as having no result.
                    node = JSONNode.Parse(string.IsNullOrEmpty(text) ? "{}" : text);
                }
                catch (System.Exception e)
                {
                    Debug.LogError("语音识别结果解析失败：" + e.Message);
                }
                if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
                {
                    // On a connection or HTTP error, the service's message field is preferred over
                    // Unity's error text.
                    Finish("failed:" + (node != null && node.HasKey("message") ? node["message"].Value : request.error));
                }
                else if (node != null && node["output"]["results"].Count > 0)
                {
                    Finish(node["output"]["results"][0]["text"].Value);
                }
                else
                {
                    Finish("failed:没有识别结果");
                }
            }
        }

        void Finish(string result)
        {
            // Reset in EndTransData clears haveResultData and haveDataIn within this same call, so
            // the base Update never runs OnUpdateDrivingEvent for this wormhole.
            haveResultData = true;
            DriveEventWithString(drivingEventByLastDatum, result, out drivenByLastDatum);
            EndTransData();
        }

        public override void EndTransData()
        {
            base.EndTransData();
            Reset();
        }
    }
}
