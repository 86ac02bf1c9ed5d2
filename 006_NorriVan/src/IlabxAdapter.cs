/*
 * Adapter for the iLab-X platform on top of DataServerAdapterBase. It logs in through the base
 * Login coroutine and builds request URLs and result texts for source info, data submission and
 * uploads. srcCompForIlibx records the current resource when its configuration has an ilabx entry,
 * and is null otherwise.
 */
using System;
using System.Xml;
using UnityEngine;

namespace NorriVan
{
	/// <summary>
	/// 国家虚拟仿真实验教学课程共享平台（iLab-X）的适配器：登录换取令牌，提交实验数据与报告、附件
	/// </summary>
	public class IlabxAdapter : DataServerAdapterBase, IDataServerGetAccessInfo, IDataServerGetSrcResult, IDataServerSubmitOpData, IDataServerUploadReportText, IDataServerUploadAttachment {
		//资源配置中有 ilabx 节点的当前资源（提交按钮据此显示）
		public GameObject srcCompForIlibx;

		protected override string ServerName { get { return "ilabx"; } }
		/// <summary>
		/// Fixed rather than taken from ServerName, so IlabxtestAdapter, which overrides only
		/// ServerName, keeps this config ID.
		/// </summary>
		protected override string ConfigID { get { return "ilabx"; } }

		public override void InitializeDataServerInfo(Action doneAction = null) {
			StartCoroutine(Login(doneAction));
		}

		public override void LoginExtDataServer() {
			StartCoroutine(Login(null));
		}

		public override void GetSrcInfoForExtDataServer(GameObject _srcObj, XmlNodeList _srcInfosListForExtDataServer) {
			// Overwritten on every call, so it reflects only the resource read most recently.
			srcCompForIlibx = ReadSrcInfo(_srcObj, _srcInfosListForExtDataServer) ? _srcObj : null;
		}

		public string GetRequestUrl4AccessInfo() { return RequestUrlRoot + "/token?code=" + SystemSetting.loginCode; }
		public void ParseAccessInfo(object obj) { ApplyAccessInfo((string)obj); }
		public string GetRequestUrl4GetSrcResult() { return ActionUrl("srcinfo"); }
		public string GetRequestResult4GetSrcResult(int codeNum) { return ResultText(codeNum, "获取实验信息"); }
		public string GetRequestUrl4SubmitOpData(string opDataJson = null) { return ActionUrl("opdata"); }
		public string GetRequestResult4SubmitOpData(int codeNum) { return ResultText(codeNum, "提交实验数据"); }
		public string GetRequestUrl4UploadReportText(string srcID, string fileName, string title, string remarks) { return UploadUrl("report", fileName, title, remarks); }
		public string GetRequestResult4UploadReportText(int codeNum) { return ResultText(codeNum, "上传实验报告"); }
		public string GetRequestUrl4UploadAttachment(string srcID, string fileName, string title, string remarks) { return UploadUrl("attachment", fileName, title, remarks); }
		public string GetRequestResult4UploadAttachment(int codeNum) { return ResultText(codeNum, "上传附件"); }
	}
}
