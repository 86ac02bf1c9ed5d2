using System;
using UnityEngine.Networking;

namespace NorriVan
{
    public interface IDataServerGetAccessInfo
    {
        /// <summary>
        /// Returns the address to request access info from; the response goes to ParseAccessInfo as
        /// an untyped object.
        /// </summary>
        string GetRequestUrl4AccessInfo();
        void ParseAccessInfo(System.Object obj);
    }
    public interface IDataServerGetSrcResult
    {
        string GetRequestUrl4GetSrcResult();
        /// <summary>
        /// Maps a numeric result code from the server to a message string; the codes themselves
        /// come from each server implementation.
        /// </summary>
        string GetRequestResult4GetSrcResult(int codeNum);
    }
    public interface IDataServerUploadAttachment
    {
        string GetRequestUrl4UploadAttachment(string srcID, string fileName, string title, string remarks);
        string GetRequestResult4UploadAttachment(int codeNum);
    }
    public interface IDataServerSubmitOpData
    {
        /// <summary>
        /// opDataJson may be omitted, in which case the implementer builds the URL without a
        /// caller-supplied payload.
        /// </summary>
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
    /// Values are explicit, so persisted or configured numbers stay stable if members are
    /// reordered; none = 0 is the default for an unset field.
    /// </summary>
    public enum ExtServer
    {
        none = 0,
        ilabx = 1,
        tfstatic = 2,
        isvr = 3,
        smartedu = 4,
        ilabxtest = 5,
    }
}
