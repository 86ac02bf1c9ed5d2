/*
 * Base for adapters that link a loaded resource to an external data server. Subclasses name the
 * server and opt into actions by implementing interfaces such as IDataServerGetAccessInfo or
 * IDataServerSubmitOpData, which supply request urls and code-to-text mappings. ReadSrcInfo picks
 * this server's entry from the resource configuration into srcInfo, and Login requests an access
 * token through Request. Once both are present, GetSrcResult fills in the entry's counts. Submit
 * and upload calls go through Send, which reports an error when the matching interface is missing.
 * Every request expects a JSON reply whose code 0 means success.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using System.Xml;

using NorriVan;

namespace NorriVan
{
	/// <summary>
	/// Plain public fields, so JsonUtility can fill the counts from a server reply and ReadSrcInfo
	/// can fill the rest from configuration.
	/// </summary>
	[Serializable]
	public class RegSourceInfo
	{
		public string id ;
		public string path ;
		public string name ;
		public int finishCount ;
		public int sumScore ;
		public int visitorCount ;
		public string serverID ;
		public string appID ;
		public string secret ;
	}
	
	
	/// <summary>
	/// 连接 外部数据服务器的 适配器
	/// </summary>
	public abstract class DataServerAdapterBase : MonoBehaviour {
		//记录是否登录了数据服务器
		public bool haveLogined = false;

		//关于Unity加载等情况的 数据服务器 初始化，包含登录数据服务器，不需要登录外部服务器的不写任何实体
		public abstract void InitializeDataServerInfo(Action doneAction = null);

		//只能记录 本地的 XmlNode
		public virtual void RecordSrcInfo(RegSourceInfo sii) {
			// Overridable hook; ReadSrcInfo stores each new entry through it.
			srcInfo = sii;
		}

		//更新远程数据库时，先登录后 获取 远程服务器 的 所有 资源次数等信息
		public virtual void LoginExtDataServer(){
		}
		
		//更新远程数据库时，先登录后 获取 远程服务器 的 所有 资源次数等信息
		public virtual void GetSrcInfoForExtDataServer(GameObject _srcObj, XmlNodeList _srcInfosListForExtDataServer){
		}

		#region 各平台适配器共用：登录、资源信息、提交
		//访问令牌（登录后）与当前资源在该服务器上的信息（资源配置的 srcInfoForExtDataServer 节点）
		public ILabxAccessInfo accessInfo;
		/// <summary>
		/// Also read by ActionUrl, where a null entry or field becomes an empty appid or srcid.
		/// </summary>
		public RegSourceInfo srcInfo;
		/// <summary>
		/// True while a login request is in flight, so a second Login coroutine waits instead of
		/// sending another.
		/// </summary>
		bool logining;

		//InitializeDataServerAdapter 与启动参数 ext= 中的服务器名；资源配置节点 srcInfoForExtDataServer 的 id
		protected abstract string ServerName { get; }
		/// <summary>
		/// Defaults to ServerName; override it when the configuration id differs from the server
		/// name.
		/// </summary>
		protected virtual string ConfigID { get { return ServerName; } }

		//请求根地址：ExtServerRequestUrlRoot 中 id 为本服务器名的一条，否则为当前外部服务器根，再否则为平台的数据服务器根
		protected string RequestUrlRoot {
			// The lookup order is the dictionary entry keyed by ServerName, then
			// extServerRequestUrlRoot if non-empty, then serverRequestUrlRoot. Trailing slashes
			// are trimmed so ActionUrl's "/" isn't doubled; for example, root "api/" with action
			// "submit" gives "api/submit?access_token=...".
			get {
				SystemSetting ss = SystemSetting.Instance;
				string root;
				if (ss.dicFromServerIdToDataServerRequestUrlRoot == null || !ss.dicFromServerIdToDataServerRequestUrlRoot.TryGetValue(ServerName, out root)) {
					root = string.IsNullOrEmpty(ss.extServerRequestUrlRoot) ? ss.serverRequestUrlRoot : ss.extServerRequestUrlRoot;
				}
				return root.TrimEnd('/');
			}
		}

		//服务器上某个动作的请求地址，带访问令牌与资源编号
		protected string ActionUrl(string action, string extraPara = "") {
			// The token is appended as is, while appid and srcid are escaped. A missing token or
			// entry yields empty values, not omitted parameters, and extraPara must start with
			// "&".
			return RequestUrlRoot + "/" + action + "?access_token=" + (accessInfo != null ? accessInfo.access_token : "")
				+ "&appid=" + Uri.EscapeDataString(srcInfo != null && srcInfo.appID != null ? srcInfo.appID : "")
				+ "&srcid=" + Uri.EscapeDataString(srcInfo != null && srcInfo.id != null ? srcInfo.id : "") + extraPara;
		}

		//上传报告文字或附件的请求地址
		protected string UploadUrl(string action, string fileName, string title, string remarks) {
			// A null file name, title or remarks becomes an empty escaped parameter.
			return ActionUrl(action, "&filename=" + Uri.EscapeDataString(fileName ?? "") + "&title=" + Uri.EscapeDataString(title ?? "") + "&remarks=" + Uri.EscapeDataString(remarks ?? ""));
		}

		//以登录码向服务器换取访问令牌（IDataServerGetAccessInfo），之后取回当前资源的信息
		protected IEnumerator Login(Action doneAction) {
			// Waits for any login already running, then logs in only if not yet logged in; a
			// repeat call after success just runs doneAction.
			while (logining) {
				yield return null;
			}
			if (!haveLogined) {
				logining = true;
				// The subclass must implement IDataServerGetAccessInfo. haveLogined is checked
				// again afterwards because it is set in reply handling such as ApplyAccessInfo,
				// not by the request itself.
				IDataServerGetAccessInfo access = this as IDataServerGetAccessInfo;
				yield return Request(access.GetRequestUrl4AccessInfo(), null, code => SystemSetting.Instance.curExtServerName + "登录失败（" + code + "）",
					text => access.ParseAccessInfo(text), error => Debug.LogWarning(ServerName + "登录失败：" + error));
				// Cleared even when the login fails, so waiting coroutines can continue.
				logining = false;
				if (haveLogined && srcInfo != null) {
					yield return GetSrcResult();
				}
			}
			// On failure, doneAction is not called.
			if (haveLogined && doneAction != null) {
				doneAction();
			}
		}

		//登录回复（ILabxAccessInfo 的字段）：记下令牌，填写当前用户
		protected void ApplyAccessInfo(string json) {
			// The same reply is parsed twice: once for the token and user fields, and once through
			// ExtServerReply for the role.
			accessInfo = JsonUtility.FromJson<ILabxAccessInfo>(json);
			SystemSetting.userAcount = accessInfo.un;
			SystemSetting.userName = accessInfo.dis;
			SystemSetting.userRole = JsonUtility.FromJson<ExtServerReply>(json).role;
			haveLogined = true;
			Debug.Log(ServerName + "已登录：" + accessInfo.un);
		}

		//从资源配置中找出本服务器的一条并记录；已登录则取回该资源在服务器上的完成数、总分、访问人数
		protected bool ReadSrcInfo(GameObject _srcObj, XmlNodeList _srcInfosListForExtDataServer) {
			srcInfo = null;
			// Only the first element whose id attribute equals ConfigID is used; if none matches,
			// srcInfo stays null and false is returned.
			foreach (XmlNode xn in _srcInfosListForExtDataServer) {
				XmlElement xe = xn as XmlElement;
				if (xe == null || xe.GetAttribute("id") != ConfigID) {
					continue;
				}
				RecordSrcInfo(new RegSourceInfo { serverID = ConfigID, id = xe.GetAttribute("srcID"), appID = xe.GetAttribute("appID"),
					secret = xe.GetAttribute("secret"), path = xe.GetAttribute("path"), name = _srcObj.name });
				// If not logged in yet, Login fetches the counts instead, after it succeeds.
				if (haveLogined) {
					StartCoroutine(GetSrcResult());
				}
				return true;
			}
			return false;
		}

		IEnumerator GetSrcResult() {
			IDataServerGetSrcResult getSrcResult = this as IDataServerGetSrcResult;
			// Stops without a request when the adapter lacks IDataServerGetSrcResult or has no
			// entry.
			if (getSrcResult == null || srcInfo == null) {
				yield break;
			}
			// Captured so the reply updates the entry that was current when the request was sent,
			// even if srcInfo has been replaced since.
			RegSourceInfo sii = srcInfo;
			yield return Request(getSrcResult.GetRequestUrl4GetSrcResult(), null, getSrcResult.GetRequestResult4GetSrcResult, text => {
				RegSourceInfo result = JsonUtility.FromJson<RegSourceInfo>(text);
				sii.finishCount = result.finishCount;
				sii.sumScore = result.sumScore;
				sii.visitorCount = result.visitorCount;
			}, error => Debug.LogWarning(error));
		}

		//提交操作数据、操作步骤、报告文字、附件（由 IReport 的实现者调用）；服务器回复的 code 由本适配器映射为提示文字交给 errorAction
		public void SubmitSrcOpData(string opData, Action doneAction = null, Action<string> errorAction = null) {
			IDataServerSubmitOpData i = this as IDataServerSubmitOpData;
			Send(i == null ? null : i.GetRequestUrl4SubmitOpData(opData), Encoding.UTF8.GetBytes(opData), i == null ? null : i.GetRequestResult4SubmitOpData, doneAction, errorAction);
		}

		public void SubmitSrcOpStep(string opStep, Action doneAction = null, Action<string> errorAction = null) {
			IDataServerSubmitOpStep i = this as IDataServerSubmitOpStep;
			Send(i == null ? null : i.GetRequestUrl4SubmitOpStep(opStep), Encoding.UTF8.GetBytes(opStep), i == null ? null : i.GetRequestResult4SubmitOpStep, doneAction, errorAction);
		}

		public void UploadReportText(string fileName, string title, string remarks, string reportText, Action doneAction = null, Action<string> errorAction = null) {
			IDataServerUploadReportText i = this as IDataServerUploadReportText;
			// The entry id goes to the subclass's url builder, or an empty string when there is no
			// entry.
			Send(i == null ? null : i.GetRequestUrl4UploadReportText(srcInfo != null ? srcInfo.id : "", fileName, title, remarks), Encoding.UTF8.GetBytes(reportText), i == null ? null : i.GetRequestResult4UploadReportText, doneAction, errorAction);
		}

		public void UploadAttachment(string fileName, string title, string remarks, byte[] fileBytes, Action doneAction = null, Action<string> errorAction = null) {
			IDataServerUploadAttachment i = this as IDataServerUploadAttachment;
			Send(i == null ? null : i.GetRequestUrl4UploadAttachment(srcInfo != null ? srcInfo.id : "", fileName, title, remarks), fileBytes, i == null ? null : i.GetRequestResult4UploadAttachment, doneAction, errorAction);
		}

		/// <summary>
		/// A null url means the adapter doesn't implement the action's interface; errorAction then
		/// gets a message naming the current external server, and nothing is sent.
		/// </summary>
		void Send(string url, byte[] body, Func<int, string> resultText, Action doneAction, Action<string> errorAction) {
			if (url == null) {
				if (errorAction != null) errorAction(SystemSetting.Instance.curExtServerName + "不接收该数据");
				return;
			}
			StartCoroutine(Request(url, body, resultText, text => { if (doneAction != null) doneAction(); }, errorAction));
		}

		//GET（body 为空）或 POST；回复是带 code 的 JSON，0 为成功，其余由 resultText 映射为提示文字
		protected IEnumerator Request(string url, byte[] body, Func<int, string> resultText, Action<string> doneAction, Action<string> errorAction) {
			// A null body sends a GET; otherwise the bytes are POSTed raw with a buffered download
			// handler.
			UnityWebRequest www = body == null ? UnityWebRequest.Get(url) : new UnityWebRequest(url, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(body));
			yield return www.SendWebRequest();
			// Transport errors go to errorAction as Unity's error text. Otherwise the code in the
			// reply decides success, and resultText turns any non-zero code into a message.
			if (!string.IsNullOrEmpty(www.error)) {
				if (errorAction != null) errorAction(www.error);
			} else {
				string text = www.downloadHandler.text;
				int code = JsonUtility.FromJson<ExtServerReply>(text).code;
				if (code == 0) {
					if (doneAction != null) doneAction(text);
				} else if (errorAction != null) {
					errorAction(resultText(code));
				}
			}
			// Disposed on both paths to release the request's native resources.
			www.Dispose();
		}

		//外部平台回复的公共部分
		[Serializable]
		class ExtServerReply {
			public int code = -1;
			public string role;
		}

		//平台回复 code 的提示文字：0 成功，1 令牌无效，2 缺少参数，3 数据不正确
		protected string ResultText(int codeNum, string what) {
			// For example, ResultText(3, what) gives what plus the bad-format message, and an
			// unlisted code such as 7 is shown with its number.
			switch (codeNum) {
				case 0: return what + "成功";
				case 1: return SystemSetting.Instance.curExtServerName + "的访问令牌无效，请重新登录";
				case 2: return what + "失败：资源未在" + SystemSetting.Instance.curExtServerName + "登记";
				case 3: return what + "失败：数据格式不正确";
				default: return what + "失败（错误码" + codeNum + "）";
			}
		}
		#endregion
	}

	/// <summary>
	/// iLabx访问令牌
	/// </summary>
	[Serializable]
	public class ILabxAccessInfo {
		/// <summary>
		/// The field names match the login reply's JSON keys for JsonUtility; un and dis become the
		/// SystemSetting user account and name.
		/// </summary>
		public string access_token ;
		public string create_time ;
		public string create_time_display ;
		public string expires_time ;
		public string expires_time_display ;
		public string un ;
		public string dis ;
	}
}
