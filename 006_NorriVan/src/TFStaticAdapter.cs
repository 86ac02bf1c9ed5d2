/*
 * Adapter for a resource-statistics platform, built like the other DataServerAdapterBase
 * subclasses. Login runs as a coroutine on this MonoBehaviour. The interface methods supply only
 * the token URL, the srcinfo and opdata action URLs, and labelled result text for each return
 * code.
 */
using System;
using System.Xml;
using UnityEngine;

namespace NorriVan
{
	/// <summary>
	/// 示例虚拟现实教学平台（资源统计）的适配器：登录，取回资源的完成数、总分、访问人数，提交操作数据
	/// </summary>
	public class TFStaticAdapter : DataServerAdapterBase, IDataServerGetAccessInfo, IDataServerGetSrcResult, IDataServerSubmitOpData {
		protected override string ServerName { get { return "tfstatic"; } }

		public override void InitializeDataServerInfo(Action doneAction = null) {
			StartCoroutine(Login(doneAction));
		}

		public override void LoginExtDataServer() {
			StartCoroutine(Login(null));
		}

		public override void GetSrcInfoForExtDataServer(GameObject _srcObj, XmlNodeList _srcInfosListForExtDataServer) {
			// The match result of ReadSrcInfo is not used here; unlike the SmartEdu adapter, no
			// resource object is remembered.
			ReadSrcInfo(_srcObj, _srcInfosListForExtDataServer);
		}

		public string GetRequestUrl4AccessInfo() { return RequestUrlRoot + "/token?code=" + SystemSetting.loginCode; }
		public void ParseAccessInfo(object obj) { ApplyAccessInfo((string)obj); }
		public string GetRequestUrl4GetSrcResult() { return ActionUrl("srcinfo"); }
		public string GetRequestResult4GetSrcResult(int codeNum) { return ResultText(codeNum, "获取资源统计"); }
		public string GetRequestUrl4SubmitOpData(string opDataJson = null) { return ActionUrl("opdata"); }
		public string GetRequestResult4SubmitOpData(int codeNum) { return ResultText(codeNum, "提交操作数据"); }
	}
}
