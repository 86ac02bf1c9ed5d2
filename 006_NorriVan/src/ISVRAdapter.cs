/*
 * Connects the program to the isvr data server on top of DataServerAdapterBase. Both
 * initialization and re-login start the base Login coroutine. The interface methods only supply
 * request URLs, built with RequestUrlRoot, ActionUrl and UploadUrl, and result texts from
 * ResultText for each operation. Source info comes from the resource configuration when
 * ReadSrcInfo accepts it, and otherwise from the object's own name.
 */
using System;
using System.Xml;
using UnityEngine;

namespace NorriVan
{
	/// <summary>
	/// 虚拟仿真资源平台（本平台的数据服务器）的适配器：登录，取回资源信息，提交操作数据、步骤、报告与附件。
	/// 资源配置中没有 isvr 节点时，以资源自身的名称作为编号
	/// </summary>
	public class ISVRAdapter : DataServerAdapterBase, IDataServerGetAccessInfo, IDataServerGetSrcResult, IDataServerSubmitOpData, IDataServerSubmitOpStep, IDataServerUploadReportText, IDataServerUploadAttachment {
		protected override string ServerName { get { return "isvr"; } }

		public override void InitializeDataServerInfo(Action doneAction = null) {
			// doneAction goes to Login; LoginExtDataServer starts the same login without one.
			StartCoroutine(Login(doneAction));
		}

		public override void LoginExtDataServer() {
			StartCoroutine(Login(null));
		}

		public override void GetSrcInfoForExtDataServer(GameObject _srcObj, XmlNodeList _srcInfosListForExtDataServer) {
			if (!ReadSrcInfo(_srcObj, _srcInfosListForExtDataServer)) {
				// 资源物体是包中根物体的实例，去掉实例名的 (Clone) 才是资源自身的名称
				string srcName = _srcObj.name.Replace("(Clone)", "");
				// When ReadSrcInfo returns false, a record is made under this adapter's ConfigID,
				// with the cleaned name as both id and name; e.g. 'Lab1(Clone)' becomes 'Lab1'.
				RecordSrcInfo(new RegSourceInfo { serverID = ConfigID, id = srcName, name = srcName });
			}
		}

		/// <summary>
		/// The login code is appended to the query; e.g. loginCode 'abc' gives RequestUrlRoot +
		/// '/token?code=abc'.
		/// </summary>
		public string GetRequestUrl4AccessInfo() { return RequestUrlRoot + "/token?code=" + SystemSetting.loginCode; }
		/// <summary>
		/// The access info arrives as an object and is cast to string; any other type throws
		/// InvalidCastException.
		/// </summary>
		public void ParseAccessInfo(object obj) { ApplyAccessInfo((string)obj); }
		public string GetRequestUrl4GetSrcResult() { return ActionUrl("srcinfo"); }
		public string GetRequestResult4GetSrcResult(int codeNum) { return ResultText(codeNum, "获取资源信息"); }
		public string GetRequestUrl4SubmitOpData(string opDataJson = null) { return ActionUrl("opdata"); }
		public string GetRequestResult4SubmitOpData(int codeNum) { return ResultText(codeNum, "提交操作数据"); }
		public string GetRequestUrl4SubmitOpStep(string opStepJson = null) { return ActionUrl("opstep"); }
		public string GetRequestResult4SubmitOpStep(int codeNum) { return ResultText(codeNum, "提交操作步骤"); }
		public string GetRequestUrl4UploadReportText(string srcID, string fileName, string title, string remarks) { return UploadUrl("report", fileName, title, remarks); }
		public string GetRequestResult4UploadReportText(int codeNum) { return ResultText(codeNum, "上传报告"); }
		public string GetRequestUrl4UploadAttachment(string srcID, string fileName, string title, string remarks) { return UploadUrl("attachment", fileName, title, remarks); }
		public string GetRequestResult4UploadAttachment(int codeNum) { return ResultText(codeNum, "上传附件"); }
	}
}
