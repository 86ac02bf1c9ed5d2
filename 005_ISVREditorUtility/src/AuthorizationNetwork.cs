/*
 * Sends this machine's code to the authorization host and turns the reply into an AuthorInfo. When
 * the request completes, RequestAuthorInfo sorts the outcome into a connection error, a
 * non-success reply or a body to check. Verify checks the body's signature through
 * LicenseUtility.VerifySigned and then parses the payload with JsonUtility.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
namespace ISVREditor_Utility
{
    /// <summary>
    /// 与授权主机的通信：POST http://serverIP:serverPort/editorauth/authorize（本机机器码），
    /// 授权时主机回答 Base64(AuthorInfo JSON) + "." + Base64(厂商对其的 RSA-SHA256 签名)，否则回答拒绝的原因。
    /// 验签由 LicenseUtility.VerifySigned 完成；厂商的验签公钥不随本源码提供，因此这里没有任何回答能通过验证
    /// </summary>
    public static class AuthorizationNetwork
    {
        /// <summary>
        /// 授权主机 IP（关于窗口中填写，空时为 127.0.0.1）
        /// </summary>
        public static string serverIP;
        /// <summary>
        /// 授权主机端口
        /// </summary>
        public static int serverPort = 9810;

        /// <summary>
        /// 申请授权，回答到达后执行 done(授权信息, 未授权的原因)
        /// </summary>
        public static void RequestAuthorInfo(Action<AuthorInfo, string> done)
        {
            WWWForm form = new WWWForm();
            // The machine code comes from the same GetMachineCode used by license verification, so
            // the host sees the same identity.
            form.AddField("machine", GeneralLicense.Utility.LicenseUtility.GetMachineCode());
            string host = string.IsNullOrEmpty(serverIP) ? "127.0.0.1" : serverIP;
            UnityWebRequest request = UnityWebRequest.Post("http://" + host + ":" + serverPort + "/editorauth/authorize", form);
            // The timeout is in seconds; a request still running after 10 seconds ends with an
            // error result.
            request.timeout = 10;
            request.SendWebRequest().completed += op =>
            {
                string reason;
                AuthorInfo info = null;
                if (request.result == UnityWebRequest.Result.ConnectionError)
                    reason = "无法连接授权主机 " + host + "：" + request.error;
                else if (request.result != UnityWebRequest.Result.Success)
                    reason = "授权主机拒绝（" + request.responseCode + "）：" + request.downloadHandler.text;
                else
                    info = Verify(request.downloadHandler.text, out reason);
                // Disposed only after the reply text has been read, because the download handler
                // is released along with the request.
                request.Dispose();
                // done always receives an AuthorInfo. reason is null only when the signature check
                // succeeded.
                done(info ?? new AuthorInfo(), reason);
            };
        }

        /// <summary>
        /// 验签后解析授权信息；不通过时返回 null 并给出原因
        /// </summary>
        static AuthorInfo Verify(string answer, out string reason)
        {
            byte[] payload = GeneralLicense.Utility.LicenseUtility.VerifySigned(answer, out reason);
            if (payload == null)
            {
                reason = "授权回答" + reason;
                return null;
            }
            // JsonUtility matches JSON keys to AuthorInfo's public fields by name.
            return JsonUtility.FromJson<AuthorInfo>(Encoding.UTF8.GetString(payload));
        }
    }
}
