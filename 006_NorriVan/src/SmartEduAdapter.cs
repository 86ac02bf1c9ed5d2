/*
 * Connects one external data platform to the shared DataServerAdapterBase plumbing. Both
 * initialization and a manual login start the base Login coroutine on this component. The
 * interface methods only build request URLs from RequestUrlRoot and ActionUrl, or turn a result
 * code into labelled text through ResultText. ReadSrcInfo decides whether the current resource is
 * kept in srcCompForSmartEdu.
 */
using System;
using System.Xml;
using UnityEngine;

namespace NorriVan
{
	/// <summary>
	/// 国家智慧教育公共服务平台的适配器：登录换取令牌，提交实训结果（SrcOpDataTransferForSmartEdu 生成的 POST 参数）与操作步骤（JSON）
	/// </summary>
	public class SmartEduAdapter : DataServerAdapterBase, IDataServerGetAccessInfo, IDataServerSubmitOpData, IDataServerSubmitOpStep {
		//资源配置中有 smartedu 节点的当前资源（提交按钮据此显示）
		public GameObject srcCompForSmartEdu;

		protected override string ServerName { get { return "smartedu"; } }

		public override void InitializeDataServerInfo(Action doneAction = null) {
			StartCoroutine(Login(doneAction));
		}

		public override void LoginExtDataServer() {
			StartCoroutine(Login(null));
		}

		public override void GetSrcInfoForExtDataServer(GameObject _srcObj, XmlNodeList _srcInfosListForExtDataServer) {
			// A resource that does not match resets the field to null, so the previous resource's
			// object is not kept after switching.
			srcCompForSmartEdu = ReadSrcInfo(_srcObj, _srcInfosListForExtDataServer) ? _srcObj : null;
		}

		public string GetRequestUrl4AccessInfo() { return RequestUrlRoot + "/token?code=" + SystemSetting.loginCode; }
		public void ParseAccessInfo(object obj) { ApplyAccessInfo((string)obj); }
		public string GetRequestUrl4SubmitOpData(string opDataJson = null) { return ActionUrl("opdata"); }
		public string GetRequestResult4SubmitOpData(int codeNum) { return ResultText(codeNum, "提交实训结果"); }
		public string GetRequestUrl4SubmitOpStep(string opStepJson = null) { return ActionUrl("opstep"); }
		public string GetRequestResult4SubmitOpStep(int codeNum) { return ResultText(codeNum, "提交实训步骤"); }
	}
}
