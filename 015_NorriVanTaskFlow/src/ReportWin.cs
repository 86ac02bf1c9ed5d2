/*
 * Builds and shows the learning report window for one task flow. InitializeReportWinUI must run
 * first: it caches the scroll view, row templates and content rows found by child path, wires the
 * close, download and submit buttons, then closes the window. Each OpenWindow call rebuilds the
 * report through UpdateDymStatusUI. That method reads the task flow taken from the parent
 * TFGeneralTaskFlowUICell, fills the title, and clears earlier generated rows. It then
 * instantiates task, step and data rows under the content parent, moves the summary rows to the
 * end and sets the button states. The buttons stay non-interactable while the flow has no steps.
 */
using GeneralBehaviour;
using GeneralCtrller;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 任务流编程制作报告ui
    /// </summary>
    public class ReportWin : TFStaticWindow, IReportContentScrollViewer
    {
        /// <summary>
        /// Holds the most recently awakened report window; each Awake replaces it with this
        /// instance before the base setup runs.
        /// </summary>
        public static ReportWin Instance;
        /// <summary>
        /// Set on the first UpdateDymStatusUI call and kept afterwards; ShowBtns and
        /// UpdateBtnsStatus read it, so they rely on the report having been opened at least once.
        /// </summary>
        private TaskFlowSrc taskFlowSrc;

        /// <summary>
        /// Handed to the download and submit calls only in Desktop or None interaction mode; other
        /// modes pass null.
        /// </summary>
        private ScrollRect scrollRect;

        // 报告中的文本预制件
        private RectTransform taskTextPrefab;
        /// <summary>
        /// Like taskTextPrefab, found directly under Viewport rather than under Content; clones are
        /// parented to Content, and the task template is also reused for data rows.
        /// </summary>
        private RectTransform stepTextPrefab;

        // 内容栏
        private RectTransform contentParent;
        /// <summary>
        /// Fixed rows inside Content; UpdateDymStatusUI moves the data and summary rows to the end
        /// so generated rows land between them.
        /// </summary>
        private RectTransform stepLabel;
        private RectTransform dataLabel;
        private RectTransform summaryLabel;
        private RectTransform summaryInfo;

        // 标题栏
        public Image logoImg;
        public Text titleText;
        public Text accountText;
        public Text userNameText;
        public Text missionText;

        // 总结栏
        public Text completionRateText;
        public Text scoreText;
        public Text dateText;

        // 下载报告按钮与提交报告按钮
        private Button downloadReportBtn;
        private Button submitDataBtn;

        /// <summary>
        /// Optional; when assigned, it is refreshed right after the report is rebuilt.
        /// </summary>
        public UpdateLayout updateLayout;

        /// <summary>
        /// Returns null until InitializeReportWinUI has cached the component.
        /// </summary>
        public ScrollRect GetReportScrollRect()
        {
            return scrollRect;
        }

        protected override void Awake()
        {
            if (Instance != null)
            {
                Instance = null;
            }
            Instance = this;
            base.Awake();
        }

        private void Start()
        {

        }

        /// <summary>
        /// 初始化报告ui界面
        /// </summary>
        internal void InitializeReportWinUI(bool canSubmitReport = true)
        {
            // 获取滚动组件
            scrollRect = GetComponent<ScrollRect>();

            // The logo comes from the static system setting and is reassigned on every
            // initialization.
            logoImg.sprite = SystemSetting.systemLogo;

            // 获取预制件
            taskTextPrefab = transform.Find("Viewport/TaskText").GetComponent<RectTransform>();
            stepTextPrefab = transform.Find("Viewport/StepText").GetComponent<RectTransform>();

            // 获取内容栏位
            contentParent = transform.Find("Viewport/Content").GetComponent<RectTransform>();
            // All four rows must exist at these paths, because calling GetComponent on a null Find
            // result throws.
            stepLabel = transform.Find("Viewport/Content/StepLabel").GetComponent<RectTransform>();
            dataLabel = transform.Find("Viewport/Content/DataLabel").GetComponent<RectTransform>();
            summaryLabel = transform.Find("Viewport/Content/SummaryLabel").GetComponent<RectTransform>();
            summaryInfo = transform.Find("Viewport/Content/SummaryInfo").GetComponent<RectTransform>();

            // 绑定关闭按钮
            if (closeBtn == null)
            {
                // Bound only when closeBtn was not already set, so repeated initialization does
                // not stack close listeners; closing here passes false, unlike the true used at
                // the end of initialization.
                closeBtn = transform.Find("CloseBtn").GetComponent<Button>();
                closeBtn.onClick.AddListener(() =>
                {
                    // 关闭窗口
                    CloseWindow(false);
                });
            }

            // 绑定下载报告按钮
            downloadReportBtn = transform.Find("DownloadReportBtn").GetComponent<Button>();
            // The completion callback calls ShowBtns(true), which still leaves both buttons
            // disabled when the flow has no steps.
            downloadReportBtn?.onClick.AddListener(() =>
            {
                GetComponentInParent<IReport>().DownloadSrcReport(
                    (CtrllerManager.instance.interactiveType == InteractiveType.Desktop || CtrllerManager.instance.interactiveType == InteractiveType.None) && scrollRect != null ? scrollRect : null,
                    () =>
                    {
                        ShowBtns(true);
                    });
            });

            // 绑定提交实验
            Transform subDataTrans = transform.Find("SubmitDataBtn");
            // The submit button is optional; without it initialization continues and later button
            // updates skip it.
            if (subDataTrans != null)
            {
                submitDataBtn = subDataTrans.GetComponent<Button>();
                if (submitDataBtn != null)
                {
                    // The Button component stays disabled unless canSubmitReport is true and the
                    // SystemSetting object carries an adapter of an accepted kind, in which case a
                    // click listener is added and it is re-enabled.
                    submitDataBtn.enabled = false;
                    if (canSubmitReport && SystemSetting.Instance != null)
                    {
                        var adapter = SystemSetting.Instance.gameObject.GetComponent<DataServerAdapterBase>();
                        if (adapter != null)
                        {
                            // SmartEdu, Ilabx and Ilabxtest adapters qualify only when their
                            // source component field is set; an ISVRAdapter qualifies with no
                            // further check.
                            if ((adapter is SmartEduAdapter && (adapter as SmartEduAdapter).srcCompForSmartEdu != null)
                                || (adapter is IlabxAdapter && (adapter as IlabxAdapter).srcCompForIlibx != null)
                                || (adapter is IlabxtestAdapter && (adapter as IlabxtestAdapter).srcCompForIlibx != null)
                                || adapter is ISVRAdapter)
                            {
                                submitDataBtn?.onClick.AddListener(() =>
                                {
                                    // Submits with no callbacks, so this window does not reset the
                                    // buttons afterwards.
                                    GetComponentInParent<IReport>().SubmitSrcOpData(
                                        (CtrllerManager.instance.interactiveType == InteractiveType.Desktop || CtrllerManager.instance.interactiveType == InteractiveType.None) && scrollRect != null ? scrollRect : null,
                                        null, null);
                                });
                                submitDataBtn.enabled = true;
                            }

                        }
                    }

                }
            }

            // 关闭报告UI但不能隐藏
            CloseWindow(true);
        }

        /// <summary>
        /// Sets both buttons' interactable flag to visible when the flow has steps and to false
        /// otherwise; a button that was not found is skipped.
        /// </summary>
        private void ShowBtns(bool visible)
        {
            if (taskFlowSrc.StepsCount > 0)
            {
                if (downloadReportBtn != null)
                {
                    downloadReportBtn.interactable = visible;
                }
                if (submitDataBtn != null)
                {
                    submitDataBtn.interactable = visible;
                }
            }
            else
            {
                if (downloadReportBtn != null)
                {
                    downloadReportBtn.interactable = false;
                }
                if (submitDataBtn != null)
                {
                    submitDataBtn.interactable = false;
                }
            }
        }

        #region 打开窗口
        /// <summary>
        /// The immediatly argument is not forwarded, so the base always receives false; the report
        /// content is rebuilt on every open.
        /// </summary>
        public override void OpenWindow(bool immediatly = false)
        {
            base.OpenWindow(false);
            UpdateDymStatusUI();
        }
        #endregion


        #region 动态UI过程，生成文本并显示
        void UpdateDymStatusUI()
        {
            if (taskFlowSrc == null)
            {
                // Looked up only once; later opens reuse this cached flow even if the parent
                // cell's curTaskFlowSrc changes.
                taskFlowSrc = GetComponentInParent<TFGeneralTaskFlowUICell>().curTaskFlowSrc;
            }

            #region 标题栏
            titleText.text = taskFlowSrc.nameOfMission + "·学习报告";
            accountText.text = SystemSetting.userAcount;
            userNameText.text = SystemSetting.userName;
            missionText.text = taskFlowSrc.missionDescription;
            #endregion

            #region 清理上一次文字内容
            // Cleanup runs only when Content has more than 8 children, children before index 5 are
            // never examined, and only rows whose names start with task, step or data are removed.
            if (contentParent.childCount > 8)
            {
                for (int i = 5; i < contentParent.childCount; i++)
                {
                    Transform trans = contentParent.GetChild(i);
                    if (trans.name.StartsWith("task"))
                    {
                        // Destroy takes effect at the end of the frame, so the child count and
                        // indices stay stable during this loop and the new rows below are appended
                        // after the old ones until then.
                        Destroy(trans.gameObject);
                        continue;
                    }
                    if (trans.name.StartsWith("step"))
                    {
                        Destroy(trans.gameObject);
                        continue;
                    }
                    if (trans.name.StartsWith("data"))
                    {
                        Destroy(trans.gameObject);
                        continue;
                    }
                }
            }
            #endregion

            #region 创建子任务与步骤指导文本
            for (int i = 0, j = taskFlowSrc.taskList.Count; i < j; i++)
            {
                TFTask task = taskFlowSrc.taskList[i];

                var textTemp = Instantiate(taskTextPrefab, contentParent);
                // The task, step and data name prefixes are what the cleanup above matches on.
                textTemp.name = "task" + i;
                textTemp.GetComponent<Text>().text = "【子任务" + (i + 1) + "】" + task.nameOfTask;

                var taskOrder = i + 1;
                for (int k = 0, n = task.steps.Length; k < n; k++)
                {
                    var textTemp2 = Instantiate(stepTextPrefab, contentParent);
                    // Named with the task index, not the step index, so every step of one task
                    // shares a name; only the step prefix matters for cleanup.
                    textTemp2.name = "step" + i;
                    var textTemp2Text = textTemp2.GetComponent<Text>();
                    // For example, the second step of the first task reads 【1.2】, then the step
                    // name, the dash, and the step's evaluation and scoring model joined with no
                    // separator.
                    textTemp2Text.text = "【" + taskOrder + "." + (k + 1) + "】" + task.steps[k].stepName + "——" + task.steps[k].srcOpStep.evaluation + task.steps[k].srcOpStep.scoringModel;

                    // 操作得分小于60%（参考上课要求）把字变成红色
                    if (task.steps[k].percentScoreOfStepPercent < 0.6f)
                    {
                        textTemp2Text.color = Color.red;
                    }
                }
            }
            #endregion

            #region 创建数据记录文本
            // Moving the label to the end first places the data rows created next after it, below
            // the task and step rows.
            dataLabel.SetAsLastSibling();
            for (int i = 0, j = taskFlowSrc.taskDatasList.Count; i < j; i++)
            {
                TaskDatum taskDatum = taskFlowSrc.taskDatasList[i];

                var textTemp = Instantiate(taskTextPrefab, contentParent);
                textTemp.name = "data" + i;
                textTemp.GetComponent<Text>().text = "【" + taskDatum.showName + "】" + taskDatum.GetValueString() + "（参考：" + taskDatum.GetRightValueString() + "）；" + taskDatum.OperationRecord + "；";
            }
            #endregion

            #region 总结栏
            // Moved after the data rows so the summary always closes the report.
            summaryLabel.SetAsLastSibling();
            summaryInfo.SetAsLastSibling();

            // Integer division truncates: 7 of 9 steps finished gives 700 / 9 = 77, shown as 77%;
            // a flow with no steps shows 0%.
            completionRateText.text = (taskFlowSrc.StepsCount > 0 ? taskFlowSrc.HaveFinishedStepsCount * 100 / taskFlowSrc.StepsCount : 0).ToString() + "%";
            scoreText.text = taskFlowSrc.Score.ToString();
            // The date is taken at the moment the report is built, in the local short format.
            dateText.text = DateTime.Now.ToShortDateString();
            #endregion

            // 确定下载提交按钮状态
            UpdateBtnsStatus();

            // 强制立即刷新窗口内容，以防止没有内容是，窗口不能被关闭
            updateLayout?.Refresh(true);
        }

        /// <summary>
        /// Enables both buttons when the flow has steps and disables them otherwise; missing
        /// buttons are skipped.
        /// </summary>
        void UpdateBtnsStatus()
        {
            if (taskFlowSrc.StepsCount > 0)
            {
                if (downloadReportBtn != null)
                {
                    downloadReportBtn.interactable = true;
                }
                if (submitDataBtn != null)
                {
                    submitDataBtn.interactable = true;
                }
            }
            else
            {
                if (downloadReportBtn != null)
                {
                    downloadReportBtn.interactable = false;
                }
                if (submitDataBtn != null)
                {
                    submitDataBtn.interactable = false;
                }
            }
        }
        #endregion
    }
}
