// 015 任务流：打开 .gtf、复写、步骤面板、任务状态窗、运行流程、提示/自动完成、触发器、选择题、数据与驱动、报告、评分
using System.IO;
using System.Linq;
using NorriVan.Course;
using NorriVan.TaskFlow;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.TaskFlow
{
    public class TaskFlowJobsTests : TaskFlowTest
    {
        private const string Content = Viewer + "/Scroll View/Viewport/Content";
        private const string Win = Viewer + "/MissionStatusWin";

        /// <summary>
        /// Finds the task by name among all TFTask components under the lesson's task group root,
        /// then takes its direct child step by name. First throws if no task has that name.
        /// </summary>
        private static TFStep Step(string task, string step) => GameObject.Find("Lesson/TaskGroupContent").transform.GetComponentsInChildren<TFTask>()
            .First(t => t.name == task).transform.Find(step).GetComponent<TFStep>();

        /// <summary>
        /// Tests read window visibility from the CanvasGroup alpha: 1 counts as shown and 0 as
        /// hidden.
        /// </summary>
        private static float Alpha(string path) => Find(path).GetComponent<CanvasGroup>().alpha;

        /// <summary>
        /// Clicks the mission window's start button and runs 30 frames. After that the tests expect
        /// the window hidden and the first step current.
        /// </summary>
        private void Start()
        {
            Click(Win + "/Result/StartBtn", 30);
        }

        /// <summary>第一个任务：点开关（3D 点击触发器），再按界面按钮（UI 按钮触发器）</summary>
        private void PlayTask1()
        {
            ClickObject("Switch");
            // Waits 0.7 s before pressing the UI button of the second step, the same pause the
            // tests use after every 3D trigger.
            Engine.StepSeconds(0.7f);
            Click("Lesson/Canvas/PowerTrigger/Btn", 5);
        }

        /// <summary>2D 选择题：勾选第 option 个选项，确定两次</summary>
        private void Answer2D(int option)
        {
            string win = Viewer + "/2DChoosingWinPrefab(Clone)";
            // The option is picked by its child index under TextOptions, so option 0 is the first
            // one. The choice tests treat 0 as the right answer and 1 as a wrong one.
            Click(Find(win + "/TextOptions").transform.GetChild(option).gameObject);
            Click(win + "/ConfirmBtn");
            // The second confirm runs 10 frames. The window is still found afterwards, because the
            // choice test reads its option colours once this method returns.
            Click(win + "/ConfirmBtn", 10);
        }

        /// <summary>3D 选择题：用鼠标点选第 option 个选项，再点两次确定</summary>
        private void Answer3D(int option)
        {
            Transform panel = GameObject.Find("Choose3DTriggerPrefab(Clone)").transform;
            Engine.StepSeconds(3.1f); // 扣分提示窗挡住屏幕下方，等它消失
            // Options and Confirm are children of the spawned 3D panel. They are clicked as scene
            // objects, not as UI.
            ClickObject(panel.Find("Options").GetChild(option));
            ClickObject(panel.Find("Confirm"));
            // A second 3.1 s wait separates the two confirms.
            Engine.StepSeconds(3.1f);
            ClickObject(panel.Find("Confirm"));
        }

        /// <summary>
        /// Reopening the same flow's cell must not add a second UI cell. Opening another .gtf must
        /// replace the running TaskFlowSrc rather than add one.
        /// </summary>
        [Fact]
        public void GtfOpensItsSceneBundleAndBuildsTheStepPanelReopenedOrReplaced()
        {
            // Open() returns the flow, and its main body is expected to be the object the base
            // class exposes as Src.
            TFGeneralTaskFlow flow = Open();
            Assert.False(flow.LoadedFail);
            Assert.Equal(Src.gameObject, flow.MyMainBody);
            Assert.Equal(new[] { "Group0", "Group1" }, Find(Content).transform.Cast<Transform>().Select(t => t.name).ToArray());
            GeneralSourceViewAPI.Instance.OpenTFSrcCell(flow, null, null);
            Engine.Step(5);
            Assert.Single(Object.FindObjectsOfType<TFGeneralTaskFlowUICell>());

            // Other.gtf is Lesson.gtf with the mission name text swapped. No Other.xml sits beside
            // it, so the name is read straight from the .gtf.
            File.WriteAllText(Path.Combine(flowDir, "Other.gtf"), File.ReadAllText(Path.Combine(flowDir, "Lesson.gtf")).Replace("照明电路", "另一个流程"));
            Open("Other.gtf");
            Assert.Single(Object.FindObjectsOfType<TaskFlowSrc>());
            Assert.Equal("另一个流程", Src.nameOfMission);
        }

        /// <summary>
        /// The XML beside a .gtf renames the mission, groups, steps and tips. With no XML, or with
        /// an XML of another root element, the .gtf name 照明电路 stays on the title bar.
        /// </summary>
        [Fact]
        public void FlowXmlOverridesNamesAndAMissingXmlStillBuildsThePanel()
        {
            Open();
            Assert.Equal("照明电路实验", TextAt(Viewer + "/TitleBar/MissionText"));
            Assert.Equal("第一组：接线", TextAt(Content + "/Group0/Title/Name"));
            Assert.Equal("合上墙上开关", TextAt(Content + "/Group0/Task0/TaskContent/StepList/Step0/StepDesc"));
            // The tips text is checked on the step component's tipsContent field, not on the
            // panel.
            Assert.Equal("开关在右侧", Step("Task1", "Step1").tipsContent);
            Assert.Equal("答题", TextAt(Content + "/Group1/Title/Name"));

            File.Copy(Path.Combine(flowDir, "Lesson.gtf"), Path.Combine(flowDir, "NoXml.gtf"));
            Open("NoXml.gtf");
            // The parent of Cell holds the opened panels. The last child is read as the panel of
            // the flow just opened.
            Transform cells = Find(Cell).transform.parent;
            Assert.Equal("照明电路", cells.GetChild(cells.childCount - 1).Find("TaskStepViewer/TitleBar/MissionText").GetComponent<Text>().text);

            // 根元素不对的配置不复写，面板照样建起
            File.Copy(Path.Combine(flowDir, "Lesson.gtf"), Path.Combine(flowDir, "OtherRoot.gtf"));
            File.WriteAllText(Path.Combine(flowDir, "OtherRoot.xml"), "<other nameOfMission=\"别的\"/>");
            Open("OtherRoot.gtf");
            Assert.Equal("照明电路", cells.GetChild(cells.childCount - 1).Find("TaskStepViewer/TitleBar/MissionText").GetComponent<Text>().text);
        }

        /// <summary>
        /// Walks the whole lesson: two steps in Task1, a 2D question, a 3D question, and then the
        /// finished state of the mission window.
        /// </summary>
        [Fact]
        public void FlowRunsTasksAndStepsInOrderWithPresetCamerasAndFinishesTheMission()
        {
            Open();
            Assert.Equal(1f, Alpha(Win));
            // Auto-execute stays disabled until the mission is started.
            Assert.False(Find(Viewer + "/FunctionBtns/AutoExecuteBtn").GetComponent<Button>().interactable);
            Start();
            Assert.Equal(0f, Alpha(Win));
            Assert.True(GameObject.Find("Lesson/Scene/Lamp/Glass").activeSelf);
            Transform head = GeneralCtrller.CtrllerManager.instance.myCtrller.head.myMainCam.transform;
            // The controller's main camera must sit at the step's preset position within 0.05. The
            // position is printed on failure.
            Assert.True(Vector3.Distance(new Vector3(0, 1.5f, -3), head.position) < 0.05f, head.position.ToString());
            // The current step's row is tinted a half-transparent cyan.
            Assert.Equal(new Color(0f, 0.88f, 0.88f, 0.5f), Find(Content + "/Group0/Task0/TaskContent/StepList/Step0").GetComponent<Image>().color);

            PlayTask1();
            Assert.True(GameObject.Find("Lesson/Scene/Lamp/Light").activeSelf);
            // The switch click and the power button each finish one step of Task1.
            Assert.Equal(2, Src.HaveFinishedStepsCount);
            Assert.NotNull(Find(Viewer + "/2DChoosingWinPrefab(Clone)"));
            Answer2D(0);
            Assert.NotNull(GameObject.Find("Choose3DTriggerPrefab(Clone)"));
            Answer3D(0);
            // One more second passes before FinishedAll is read.
            Engine.StepSeconds(1f);
            Assert.True(Src.FinishedAll);
            Assert.Equal(1f, Alpha(Win));
            // Once finished, the start button reads 继续任务 and the progress shows all four steps.
            Assert.Equal("继续任务", TextAt(Win + "/Result/StartBtn/Text"));
            Assert.Equal("4/4", TextAt(Win + "/Result/Progress/Slider/Handle Slide Area/Handle/Text"));
        }

        /// <summary>
        /// The task's tips button toggles its content, and the group button hides its tasks. The
        /// practice toggle on the mission window switches to examine mode, where the content opens
        /// but the step list and media buttons stay hidden.
        /// </summary>
        [Fact]
        public void StepPanelFoldsShowsMediaAndHidesStepsInExamineMode()
        {
            Open();
            string task = Content + "/Group0/Task0";
            Assert.False(Find(task + "/TaskContent").activeSelf);
            Click(task + "/TitleBar/TipsBtn");
            Assert.True(Find(task + "/TaskContent").activeSelf);
            Assert.Equal("电路说明", TextAt(task + "/TaskContent/MediaBtns/SrcBtn(Clone)/Text"));
            Click(task + "/TaskContent/MediaBtns/SrcBtn(Clone)");
            Assert.True(GeneralSourceViewAPI.Instance.textWin.activeSelf);
            Assert.Contains("开关", GeneralSourceViewAPI.Instance.textContentText.text);
            Click(Content + "/Group0/Title/GroupBtn");
            Assert.False(Find(task).activeSelf);
            // The second group click restores the task before the mode is switched.
            Click(Content + "/Group0/Title/GroupBtn");

            // Examine mode is chosen on the mission window before the run starts.
            Click(Win + "/Result/ISPracticeToggle");
            Start();
            Assert.True(Find(task + "/TaskContent").activeSelf);
            Assert.False(Find(task + "/TaskContent/StepList").activeSelf);
            Assert.False(Find(task + "/TaskContent/MediaBtns").activeSelf);
        }

        /// <summary>
        /// Covers progress counting and hiding on continue. Also checks that the report button does
        /// nothing while the mission window is hidden.
        /// </summary>
        [Fact]
        public void MissionWindowStartsContinuesAndOpensTheReport()
        {
            Open();
            Assert.Equal("照明电路实验", TextAt(Win + "/TitleBar/Text"));
            Assert.Equal("0/4", TextAt(Win + "/Result/Progress/Slider/Handle Slide Area/Handle/Text"));
            Start();
            ClickObject("Switch");
            Engine.StepSeconds(0.7f);
            // The title bar's mission button brings the window back, showing 1/4 after the first
            // step.
            Click(Viewer + "/TitleBar/MissionBtn", 30);
            Assert.Equal(1f, Alpha(Win));
            Assert.Equal("1/4", TextAt(Win + "/Result/Progress/Slider/Handle Slide Area/Handle/Text"));
            Click(Win + "/Result/StartBtn", 30);
            Assert.Equal(0f, Alpha(Win));
            // Continuing shows the power trigger of Task1's second step.
            Assert.True(Find("Lesson/Canvas/PowerTrigger").activeSelf);
            // While the window is hidden, its report button leaves the report at alpha 0. The same
            // click opens the report only after the window is shown again.
            Click(Win + "/Result/ReportBtn", 30);
            Assert.Equal(0f, Alpha(Viewer + "/ReportWin"));
            Click(Viewer + "/TitleBar/MissionBtn", 30);
            Click(Win + "/Result/ReportBtn", 30);
            Assert.Equal(1f, Alpha(Viewer + "/ReportWin"));
            Click(Viewer + "/ReportWin/CloseBtn", 30);
            Assert.Equal(0f, Alpha(Viewer + "/ReportWin"));
        }

        /// <summary>
        /// Using tips on step 1 leaves 0.75 of its score. A click meant for step 1 while step 2 is
        /// current is logged on step 2's scoring model. Auto-execute then sets step 2 to 0, rates
        /// it (差) and moves on to the 2D question.
        /// </summary>
        [Fact]
        public void TipsCostAQuarterAutoExecuteAllAndAnOutOfStepUseAQuarter()
        {
            Open();
            Start();
            // 提交按钮只对需手动切换的步骤开放；本流程的步骤都由触发器自行完成
            Assert.False(Find(Viewer + "/FunctionBtns/SubmitBtn").GetComponent<Button>().interactable);
            Click(Viewer + "/FunctionBtns/TipsBtn");
            // Tips highlight the switch by enabling its Outlinable component.
            Assert.True(GameObject.Find("Switch").GetComponent<EPOOutline.Outlinable>().enabled);
            ClickObject("Switch");
            Engine.StepSeconds(0.7f);
            TFStep step1 = Step("Task1", "Step1");
            // 1 minus a quarter gives 0.75, compared to two decimals.
            Assert.Equal(0.75f, step1.percentScoreOfStepPercent, 2);
            // 开关只属第一步：到第二步再点，扣的是当前的第二步
            ClickObject("Switch");
            TFStep step2 = Step("Task1", "Step2");
            Assert.Contains("当前步骤不应该做此操作", step2.srcOpStep.scoringModel);
            Assert.DoesNotContain("当前步骤不应该做此操作", step1.srcOpStep.scoringModel);

            // Auto-execute gets 5 frames to finish the current step.
            Click(Viewer + "/FunctionBtns/AutoExecuteBtn", 5);
            Assert.Equal(0f, step2.percentScoreOfStepPercent);
            Assert.Contains("(差)", step2.srcOpStep.evaluation);
            Assert.True(Find(Viewer + "/2DChoosingWinPrefab(Clone)") != null);
        }

        /// <summary>
        /// Wrong answers score 0 on both questions. The 2D window marks the chosen option red and
        /// the right one green. The bulb datum still records the operation and still lights the
        /// lamp.
        /// </summary>
        [Fact]
        public void ChoiceQuestionsGradeWrongAndMissedAnswersAndDriveTheirDatum()
        {
            Open();
            Start();
            PlayTask1();
            Answer2D(1);
            Assert.Equal(0f, Step("Task2", "Step1").percentScoreOfStepPercent);
            Assert.Equal(Color.red, Find(Viewer + "/2DChoosingWinPrefab(Clone)/TextOptions").transform.GetChild(1).Find("Background").GetComponent<Image>().color);
            Assert.Equal(Color.green, Find(Viewer + "/2DChoosingWinPrefab(Clone)/TextOptions").transform.GetChild(0).Find("Background").GetComponent<Image>().color);
            Answer3D(1);
            TFStep step = Step("Task2", "Step2");
            Assert.Equal(0f, step.percentScoreOfStepPercent);
            TaskDatum bulb = GameObject.Find("Lesson/Datums/Bulb").GetComponent<TaskDatum>();
            Assert.Contains("电池", bulb.OperationRecord);
            Assert.True(GameObject.Find("Lesson/Scene/Lamp/Light").activeSelf);
        }

        /// <summary>
        /// 100 points over three tasks give 33.3 per task, and a two-step task gives 16.7 per step.
        /// The four correct steps at 16.7 each add up to the 66.7 shown in the report and the score
        /// panel.
        /// </summary>
        [Fact]
        public void ReportListsStepsDataCompletionScoreAndDownloadsAPdf()
        {
            Open();
            Start();
            PlayTask1();
            Answer2D(0);
            Answer3D(0);
            Engine.StepSeconds(1f);
            Click(Win + "/Result/ReportBtn", 30);
            string content = Viewer + "/ReportWin/Viewport/Content";
            Assert.Equal("照明电路实验·学习报告", TextAt(content + "/TitleBar/Title"));
            Assert.Equal("100%", TextAt(content + "/SummaryInfo/CompletionRate"));
            Assert.Equal("66.7", TextAt(content + "/SummaryInfo/Score"));
            Assert.Contains("【1.1】合上墙上开关——【16.7(优)】", Find(content).GetComponentsInChildren<Text>().Select(t => t.text).First(t => t.StartsWith("【1.1】")));
            // A datum line shows its value next to its reference value.
            Assert.Contains(Find(content).GetComponentsInChildren<Text>(), t => t.text.StartsWith("【灯】True（参考：True）"));
            Assert.Equal("66.7", TextAt(Viewer + "/SimpleInfoViewer/ScorePanel/Text"));
            // Opening the report a second time must not append its lines again.
            int lines = Find(content).transform.childCount;
            Click(Win + "/Result/ReportBtn", 30);
            Assert.Equal(lines, Find(content).transform.childCount);

            Click(Viewer + "/ReportWin/DownloadReportBtn");
            // Polls until the Report folder under the persistent data path holds exactly one PDF.
            Until(() => Directory.Exists(Path.Combine(persistentDir, "Report")) && Directory.GetFiles(Path.Combine(persistentDir, "Report"), "*.pdf").Length == 1);
        }

        /// <summary>
        /// Adds fullScoreOfTask 40 to the task named 接通电源 and fullScoreOfStep 75 to its first step.
        /// The other two tasks share the remaining 60 as 30 each. Step 1 gets 75% of 40 = 30 and
        /// step 2 the remaining 10. A two-step task of 30 gives 15 per step.
        /// </summary>
        [Fact]
        public void HundredPointsAreSharedOverTasksAndStepsWithPresetScores()
        {
            string gtf = Path.Combine(flowDir, "Lesson.gtf");
            File.WriteAllText(gtf, File.ReadAllText(gtf).Replace("<Field name=\"nameOfTask\" value=\"接通电源\"/>", "<Field name=\"nameOfTask\" value=\"接通电源\"/><Field name=\"fullScoreOfTask\" value=\"40\"/>")
                .Replace("<Field name=\"stepName\" value=\"合上开关\"/>", "<Field name=\"stepName\" value=\"合上开关\"/><Field name=\"fullScoreOfStep\" value=\"75\"/>"));
            Open();
            TFTask[] tasks = Src.GetComponentsInChildren<TFTask>();
            Assert.Equal(new[] { 40f, 30f, 30f }, tasks.Select(t => t.fullScoreOfTask).ToArray());
            Assert.Equal(30f, Step("Task1", "Step1").fullScoreOfStep, 3);
            Assert.Equal(10f, Step("Task1", "Step2").fullScoreOfStep, 3);
            Assert.Equal(15f, Step("Task2", "Step1").fullScoreOfStep, 3);
        }

        [Fact]
        public void AFlowRunWithoutThePlatformAsksToQuit()
        {
            // With the SystemSetting instance cleared, the reader runs as if no platform is
            // present.
            SystemSetting.Instance = null;
            PrefabReader.Read(Path.Combine(flowDir, "Lesson.gtf"), true);
            Engine.Step(3);
            Assert.Equal("独立运行时，必须基于ImageSpace客户端进行发布运行", TextAt("[BaseManager]/CanvasesManager/DesktopCanvas/MsgWin/MsgPanel/MsgText"));
            Click("[BaseManager]/CanvasesManager/DesktopCanvas/MsgWin/MsgPanel/OkBtn");
            // Pressing OK on the message is what requests the quit.
            Assert.True(Engine.quitRequested);
        }
    }
}
