/*
 * Declares the contracts an external data server adapter can implement; most pair a request URL
 * builder with a mapping from an integer result code to a result string, while access info is
 * parsed from an object instead. The ExtServer enum gives several aliases for each value. The
 * manager maps a server name to an adapter type, reuses an attached component of exactly that type
 * or adds one, and then calls its InitializeDataServerInfo.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace NorriVan
{
    public interface IDataServerGetAccessInfo
    {
        string GetRequestUrl4AccessInfo();
        void ParseAccessInfo(System.Object obj);
    }
    public interface IDataServerGetSrcResult
    {
        string GetRequestUrl4GetSrcResult();
        string GetRequestResult4GetSrcResult(int codeNum);
    }
    public interface IDataServerUploadAttachment
    {
        string GetRequestUrl4UploadAttachment(string srcID, string fileName, string title, string remarks);
        string GetRequestResult4UploadAttachment(int codeNum);
    }
    public interface IDataServerSubmitOpData
    {
        string GetRequestUrl4SubmitOpData(string opDataJson = null);
        string GetRequestResult4SubmitOpData(int codeNum);
    }
    public interface IDataServerSubmitOpStep
    {
        string GetRequestUrl4SubmitOpStep(string opStepJson = null);
        string GetRequestResult4SubmitOpStep(int codeNum);
    }

    public interface IDataServerUploadReportText
    {
        string GetRequestUrl4UploadReportText(string srcID, string fileName, string title, string remarks);
        string GetRequestResult4UploadReportText(int codeNum);
    }

    public interface IGetSrcInfoForExtDataServerFromConfigXML
    {
        bool HaveExtDataServerInfo(string serverID);
        void GetSrcInfoForExtDataServerFromConfigXML();
    }

    /// <summary>
    /// The aliases below reuse the lowercase members' values, so ExtServer.ILAB == ExtServer.ilabx;
    /// ToString on a shared value may return any of the names that share it.
    /// </summary>
    public enum ExtServer
    {
        none = 0,
        ilabx = 1,
        tfstatic = 2,
        isvr = 3,
        smartedu = 4,
        ilabxtest = 5,
        // 007 的写法（CommonStepsViewer / GeneralSrcInfoViewer），与上面同值
        None = none, NONE = none,
        Ilabx = ilabx, ILAB = ilabx,
        Apv = tfstatic, STATIC = tfstatic,
        ISVR = isvr,
        SmartEdu = smartedu, SMART = smartedu,
        Ilabxtest = ilabxtest, ILABTEST = ilabxtest,
    }

    /// <summary>
    /// SystemSetting 物体上的外部数据服务器管理：收到 InitializeDataServerAdapter(名称) 时挂上对应的适配器并初始化（登录）
    /// </summary>
    public class ExtDataServerManager : MonoBehaviour
    {
        /// <summary>
        /// Name matching is case-sensitive, so "ILABX" falls to default, and a null name also
        /// reaches default, which only logs and returns without attaching anything.
        /// </summary>
        public void InitializeDataServerAdapter(string serverName)
        {
            Type adapterType;
            switch (serverName)
            {
                // Both "ilab" and "ilabx" select IlabxAdapter.
                case "ilab":
                case "ilabx": adapterType = typeof(IlabxAdapter); break;
                case "ilabxtest": adapterType = typeof(IlabxtestAdapter); break;
                case "tfstatic": adapterType = typeof(TFStaticAdapter); break;
                case "isvr": adapterType = typeof(ISVRAdapter); break;
                case "smartedu": adapterType = typeof(SmartEduAdapter); break;
                default: Debug.Log("未知的外部数据服务器：" + serverName); return;
            }
            // 同一种适配器只挂一个（按确切类型找，IlabxtestAdapter 派生自 IlabxAdapter）
            DataServerAdapterBase adapter = Array.Find(GetComponents<DataServerAdapterBase>(), a => a.GetType() == adapterType);
            // AddComponent returns a Component, so each listed adapter type must derive from
            // DataServerAdapterBase or this cast throws.
            if (adapter == null) adapter = (DataServerAdapterBase)gameObject.AddComponent(adapterType);
            // This runs on every call, including when an existing adapter is reused, so repeating
            // a name re-initializes the same component.
            adapter.InitializeDataServerInfo();
        }
    }
}
