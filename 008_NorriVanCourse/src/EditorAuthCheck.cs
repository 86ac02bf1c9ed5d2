/*
 * Runs a repeating license heartbeat as a coroutine on a MonoBehaviour the caller supplies, so it
 * lives and stops with that owner. Each round posts the resource tag and the machine name to
 * authServerUrl. A connection error or an answer that does not verify ends the loop after its
 * callback. A verified answer runs okAction and then waits intervalTime seconds before the next
 * round.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace GeneralBehaviour
{
    /// <summary>
    /// 编辑器插件的作者授权心跳：资源独立在编辑器中运行时，定时向授权服务器确认当前作者有授权
    /// </summary>
    public static class EditorAuthCheck
    {
        /// <summary>
        /// 授权服务器的心跳地址
        /// </summary>
        public static string authServerUrl = "http://127.0.0.1:9810/editorauth/heartbeat";
        /// <summary>
        /// 心跳间隔(秒)
        /// </summary>
        public static float intervalTime = 60f;

        /// <summary>
        /// 在 owner 上开始心跳：服务器确认授权时每次执行 okAction；拒绝时执行 authFailAction 并停止；连不上时执行 errorAction 并停止
        /// </summary>
        public static void EditorHeartBeat(MonoBehaviour owner, string srcTag, Action okAction, Action<string> authFailAction, Action<string> errorAction)
        {
            owner.StartCoroutine(HeartBeat(srcTag, okAction, authFailAction, errorAction));
        }

        static IEnumerator HeartBeat(string srcTag, Action okAction, Action<string> authFailAction, Action<string> errorAction)
        {
            while (true)
            {
                WWWForm form = new WWWForm();
                form.AddField("tag", srcTag);
                form.AddField("machine", Environment.MachineName);
                using (UnityWebRequest request = UnityWebRequest.Post(authServerUrl, form))
                {
                    yield return request.SendWebRequest();
                    // Only ConnectionError counts as unreachable. HTTP and protocol errors fall
                    // through to the authorization-failure branch below, which reports the
                    // response code.
                    if (request.result == UnityWebRequest.Result.ConnectionError)
                    {
                        errorAction?.Invoke("无法连接授权服务器：" + request.error);
                        yield break;
                    }
                    // 授权回答须带厂商签名（LicenseUtility.VerifySigned），验签公钥不随本源码提供，因此没有回答能确认授权
                    if (request.result != UnityWebRequest.Result.Success || GeneralLicense.Utility.LicenseUtility.VerifySigned(request.downloadHandler.text, out _) == null)
                    {
                        authFailAction?.Invoke("编辑插件未获授权（" + request.responseCode + "）");
                        yield break;
                    }
                }
                // okAction runs after the request is disposed. WaitForSeconds uses scaled time, so
                // a timeScale of zero pauses the heartbeat.
                okAction?.Invoke();
                yield return new WaitForSeconds(intervalTime);
            }
        }
    }
}
