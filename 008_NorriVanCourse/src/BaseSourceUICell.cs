/*
 * Base for the card of one opened bundle resource. It links itself to its TFSrcCell, wires the
 * show/hide and exit buttons, and tracks whether the resource is showing. Focus goes through
 * GeneralSourceViewAPI, which hides the previously focused card whenever LoadSrc or ShowSrc
 * focuses this one. Exiting either only hides (editor mode) or clears the TFSrcCell's links and
 * destroys the resource body and the card. As IReport it captures a report scroll view into a
 * texture. It then saves a PDF locally or uploads PDF bytes, and it can also submit the resource's
 * operation data to the adapter chosen from SystemSetting.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.Course
{
    /// <summary>
    /// 资源卡片的基类：打开的 bundle 资源在 ActiveSrcList 中的一张卡片，卡片下是该资源的查看器。
    /// 卡片按钮(SrcBtn)显示/隐藏资源，退出按钮(ExitBtn)关闭资源；卡片也是其中报告窗口的 IReport（下载 PDF 报告、提交到数据服务器）
    /// </summary>
    public abstract class BaseSourceUICell : MonoBehaviour, IReport
    {
        /// <summary>
        /// 编辑器的资源编辑场景中的卡片（005 设置）：退出时只隐藏，不销毁
        /// </summary>
        public bool isEditorMode;

        protected Text myText;
        protected Button srcBtn;
        protected TFSrcCell mySrcCell;
        /// <summary>
        /// Callback given at initialization. It runs on every ExitSrc, before the card is
        /// destroyed.
        /// </summary>
        private Action onExitAction;
        /// <summary>
        /// Drives the toggle of the card button: set by LoadSrc and ShowSrc, cleared by every hide
        /// and exit path.
        /// </summary>
        private bool srcShowing;
        /// <summary>
        /// Path of the last PDF written by DownloadSrcReport. UploadReportFile refuses to run while
        /// it is empty or the file is gone.
        /// </summary>
        private string lastReportPath;

        /// <summary>
        /// 记录资源，登记到激活列表，接上卡片的按钮
        /// </summary>
        protected virtual void InitializeBaseSrcUIInfo(TFSrcCell _mySrcCell, Action onExitAction = null)
        {
            mySrcCell = _mySrcCell;
            this.onExitAction = onExitAction;
            // GeneralSourceViewAPI checks MySrcUICell to reuse an open card instead of creating a
            // second one for the same resource.
            mySrcCell.MySrcUICell = this;
            mySrcCell.InActiveSrcList = true;
            mySrcCell.UIRectTranInActiveList = transform as RectTransform;
            // The card needs children named SrcBtn, SrcBtn/Text and ExitBtn.
            srcBtn = transform.Find("SrcBtn").GetComponent<Button>();
            myText = transform.Find("SrcBtn/Text").GetComponent<Text>();
            // 同一卡片再次载入资源时（编辑器模式的卡片），先去掉上一次的监听
            srcBtn.onClick.RemoveAllListeners();
            transform.Find("ExitBtn").GetComponent<Button>().onClick.RemoveAllListeners();
            srcBtn.onClick.AddListener(() =>
            {
                if (srcShowing) HideSrcAndRecord();
                else ShowSrc();
            });
            transform.Find("ExitBtn").GetComponent<Button>().onClick.AddListener(ExitSrc);
        }

        /// <summary>
        /// 开始加载资源，加载中的资源即为焦点资源
        /// </summary>
        protected virtual void LoadSrc()
        {
            // Focusing here hides whichever other card was focused, so only the resource being
            // loaded stays visible.
            mySrcCell.Loading = true;
            GeneralSourceViewAPI.Instance.SetFocusTFSrcCell(mySrcCell);
            srcShowing = true;
        }

        public virtual void ShowSrc()
        {
            GeneralSourceViewAPI.Instance.SetFocusTFSrcCell(mySrcCell);
            // When the body is missing, only the focus and the flag change.
            if (mySrcCell.MyMainBody != null) mySrcCell.MyMainBody.SetActive(true);
            srcShowing = true;
        }

        /// <summary>
        /// 隐藏资源并记下隐藏的状态（各卡片的 HideSrc 不调用基类）：卡片按钮与别的资源获得焦点时用
        /// </summary>
        internal void HideSrcAndRecord()
        {
            HideSrc();
            srcShowing = false;
        }

        public virtual void HideSrc()
        {
            if (mySrcCell.MyMainBody != null) mySrcCell.MyMainBody.SetActive(false);
            srcShowing = false;
        }

        /// <summary>
        /// 关闭资源：隐藏，执行打开时给的退出回调，再销毁卡片
        /// </summary>
        public void ExitSrc()
        {
            // The flag is reset again after HideSrc because overriding HideSrc methods may skip
            // the base one.
            HideSrc();
            srcShowing = false;
            onExitAction?.Invoke();
            // Editor-mode cards stay alive with their TFSrcCell links after the callback has run.
            if (isEditorMode) return;
            DestroyMyself();
        }

        public virtual void DestroyMyself()
        {
            // Focus is dropped first, so the view API no longer holds this resource as focused
            // once the card is gone.
            GeneralSourceViewAPI.Instance.RemoveFocusTFSrcCell(mySrcCell);
            if (mySrcCell != null)
            {
                // Returns the TFSrcCell to its not-loaded state, so the next open creates a fresh
                // card and loads the body again.
                mySrcCell.InActiveSrcList = false;
                mySrcCell.MySrcUICell = null;
                mySrcCell.UIRectTranInActiveList = null;
                if (mySrcCell.MyMainBody != null) Destroy(mySrcCell.MyMainBody);
                mySrcCell.MyMainBody = null;
                mySrcCell.Loaded = false;
                mySrcCell.Loading = false;
            }
            Destroy(gameObject);
        }

        #region IReport
        /// <summary>
        /// 截取报告内容（未给出时取卡片内的报告滚动视图），保存为 persistentDataPath/Report 下的 PDF
        /// </summary>
        public void DownloadSrcReport(ScrollRect contentScrollRect, Action doneAction = null)
        {
            // Without a scroll rect the capture uses CaptureReport's fallbacks. On a capture
            // failure doneAction still runs, so callers go on whether or not a PDF was written.
            CaptureReport(contentScrollRect, tex =>
            {
                string dir = Path.Combine(Application.persistentDataPath, "Report");
                Directory.CreateDirectory(dir);
                lastReportPath = Path.Combine(dir, ReportFileName() + ".pdf");
                PDFUtility.CreatePDF(tex, lastReportPath);
                TipsWinManager.Instance?.ShowTips("报告已保存到：" + lastReportPath, 0f);
                doneAction?.Invoke();
            }, error => doneAction?.Invoke());
        }

        /// <summary>
        /// 把资源的操作数据(JSON)提交到当前的数据服务器适配器
        /// </summary>
        public void SubmitSrcOpData(ScrollRect contentScrollRect, Action doneAction = null, Action<string> errorAction = null)
        {
            DataServerAdapterBase dsa = GetDataServerAdapter(errorAction);
            if (dsa == null) return;
            // Operation data comes from the first ISrcOpData under the resource body. No body or
            // no provider ends with an error tip and no request.
            ISrcOpData opData = mySrcCell.MyMainBody != null ? mySrcCell.MyMainBody.GetComponentInChildren<ISrcOpData>() : null;
            if (opData == null)
            {
                ReportError("该资源没有操作数据", errorAction);
                return;
            }
            // 国家智慧教育平台接收 SrcOpDataTransferForSmartEdu 生成的 POST 参数（trainingId 为资源在该平台登记的编号），其他平台接收 JSON
            SrcOpData srcOpData = opData.GetSrcOpData();
            string data = JsonUtility.ToJson(srcOpData);
            if (dsa is SmartEduAdapter)
            {
                // originId is filled only when it is empty, and only after the JSON was built, so
                // only the POST payload carries the filled value.
                if (string.IsNullOrEmpty(srcOpData.originId) && dsa.srcInfo != null) srcOpData.originId = dsa.srcInfo.id;
                // Reuses a transfer component already on the card, or adds one the first time.
                data = (GetComponent<SrcOpDataTransferForSmartEdu>() ?? gameObject.AddComponent<SrcOpDataTransferForSmartEdu>()).TransformDataToHTTPPostPara(srcOpData, 0);
            }
            dsa.SubmitSrcOpData(data, () =>
            {
                // haveSubmitOpData is set only in the success callback.
                mySrcCell.haveSubmitOpData = true;
                TipsWinManager.Instance?.ShowTips("操作数据已提交", 0f);
                doneAction?.Invoke();
            }, error => ReportError(error, errorAction));
        }

        /// <summary>
        /// 截取报告生成 PDF，作为附件上传到当前的数据服务器适配器
        /// </summary>
        public void SubmitReportBytes(ScrollRect contentScrollRect, Action doneAction = null, Action<string> errorAction = null)
        {
            DataServerAdapterBase dsa = GetDataServerAdapter(errorAction);
            if (dsa == null) return;
            // Runs capture, then PDF bytes, then an upload as an attachment named like a
            // downloaded report and titled with the resource name plus '报告'. Failures in capture
            // or upload go to ReportError.
            CaptureReport(contentScrollRect, tex => PDFUtility.CreatePDFBytesFromImage(tex, bytes =>
                dsa.UploadAttachment(ReportFileName() + ".pdf", mySrcCell.Name + "报告", "", bytes, () =>
                {
                    TipsWinManager.Instance?.ShowTips("报告已提交", 0f);
                    doneAction?.Invoke();
                }, error => ReportError(error, errorAction))), error => ReportError(error, errorAction));
        }

        /// <summary>
        /// 上传最近一次下载的报告文件
        /// </summary>
        public void UploadReportFile()
        {
            if (string.IsNullOrEmpty(lastReportPath) || !File.Exists(lastReportPath))
            {
                TipsWinManager.Instance?.ShowTips("请先下载报告", 0f);
                return;
            }
            DataServerAdapterBase dsa = GetDataServerAdapter(null);
            if (dsa == null) return;
            // Uploads the file as it is saved on disk, so its content reflects the moment of
            // download, not the current report view.
            dsa.UploadAttachment(Path.GetFileName(lastReportPath), mySrcCell.Name + "报告", "", File.ReadAllBytes(lastReportPath),
                () => TipsWinManager.Instance?.ShowTips("报告已上传", 0f), error => ReportError(error, null));
        }

        private void CaptureReport(ScrollRect contentScrollRect, Action<Texture2D> doneAction, Action<string> failedAction)
        {
            // Lookup order: the given scroll rect, then the one an IReportContentScrollViewer
            // child returns, then the first ScrollRect under the card.
            if (contentScrollRect == null)
            {
                IReportContentScrollViewer viewer = GetComponentInChildren<IReportContentScrollViewer>();
                contentScrollRect = viewer != null ? viewer.GetReportScrollRect() : GetComponentInChildren<ScrollRect>();
            }
            if (contentScrollRect == null)
            {
                ReportError("没有可截取的报告内容", failedAction);
                return;
            }
            // The capture coroutine runs on this card, so destroying the card during a capture
            // stops it.
            StartCoroutine(GeneralCapturer.CaptureCoroutine(contentScrollRect, doneAction, error => ReportError("报告截取失败：" + error, failedAction)));
        }

        private string ReportFileName()
        {
            // Resource name, '_' and a timestamp to the second; two saves within the same second
            // write the same file name.
            return mySrcCell.Name + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        private DataServerAdapterBase GetDataServerAdapter(Action<string> errorAction)
        {
            DataServerAdapterBase dsa = null;
            if (SystemSetting.Instance != null)
            {
                // 平台按钮选定的数据平台（extServer）的适配器优先，没有选定时用已有的第一个
                GameObject go = SystemSetting.Instance.gameObject;
                switch (SystemSetting.Instance.extServer)
                {
                    case ExtServer.ilabx: dsa = go.GetComponent<IlabxAdapter>(); break;
                    case ExtServer.ilabxtest: dsa = go.GetComponent<IlabxtestAdapter>(); break;
                    case ExtServer.tfstatic: dsa = go.GetComponent<TFStaticAdapter>(); break;
                    case ExtServer.isvr: dsa = go.GetComponent<ISVRAdapter>(); break;
                    case ExtServer.smartedu: dsa = go.GetComponent<SmartEduAdapter>(); break;
                }
                // Falls back to any DataServerAdapterBase on the SystemSetting object. This also
                // happens when extServer names an adapter whose component is absent.
                if (dsa == null) dsa = go.GetComponent<DataServerAdapterBase>();
            }
            if (dsa == null) ReportError("没有连接数据服务器", errorAction);
            return dsa;
        }

        private static void ReportError(string error, Action<string> errorAction)
        {
            // Every error is shown as a tip and then also passed to the caller's callback, if one
            // was given.
            TipsWinManager.Instance?.ShowTips(error, 0f);
            errorAction?.Invoke(error);
        }
        #endregion
    }
}
