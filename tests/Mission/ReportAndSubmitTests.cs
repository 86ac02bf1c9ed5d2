// 007 的报告页：下载为 PDF、经当前适配器（ISVR）提交操作数据，平台按钮先选 SmartEdu 适配器、等它登录后经它提交
using System.IO;
using System.Linq;
using NorriVan.CommonStep;
using StandIn;
using UnityEngine;
using Xunit;

namespace NorriVan.Tests.Mission
{
    /// <summary>
    /// Runs one mission to a zero score, then takes its report page through download and two
    /// submissions. ISVR is selected and logged in before the mission opens, so the plain submit
    /// button goes through ISVR. The mission config carries a smartedu entry, and the platform
    /// button then switches the system to the SmartEdu adapter and submits through it. The server
    /// records every request per platform and path, which lets the test check where each submission
    /// went.
    /// </summary>
    public class ReportAndSubmitTests : MissionTest
    {
        [Fact]
        public void ReportDownloadsAsPdfAndSubmitsThroughTheAdapters()
        {
            // Request roots for both isvr and smartedu point at the test server, so either adapter
            // can log in.
            Restart(Settings("<ServerStaticUrlRoot>" + server.url + "</ServerStaticUrlRoot><ExtServerRequestUrlRoot id=\"isvr\">" + server.url + "isvr</ExtServerRequestUrlRoot><ExtServerRequestUrlRoot id=\"smartedu\">" + server.url + "smartedu</ExtServerRequestUrlRoot>"));
            SystemSetting.Instance.SendMessage("InitializeDataServerAdapter", "isvr");
            Until(() => SystemSetting.Instance.GetComponent<ISVRAdapter>().haveLogined);
            // The smartedu node supplies srcID S1, which later appears as trainingId in the
            // SmartEdu submission.
            OpenMission("Lab", "<customObjSrc><srcInfoForExtDataServer id=\"smartedu\" appID=\"app1\" srcID=\"S1\"/></customObjSrc>", served: true);
            StartMission();

            // 自动完成前两步（各扣全分），选择题不选而确认（确认框中确定），再确定完成
            Step<CommonStepBase>("Prepare/Power").AutoExecuteStep();
            // Each auto-completed step waits for a response before the next step is driven.
            Respond();
            Step<CommonStepBase>("Prepare/Beaker").AutoExecuteStep();
            Respond();
            Step<CommonStepBase>("Check/Quiz").AutoExecuteStep();
            Engine.StepSeconds(0.4f);
            Transform quiz = Object.FindObjectOfType<CommonChoosable2DTrigger>().transform;
            Press(quiz.Find("ConfirmBtn").gameObject);
            // Confirming with no choice raises a confirmation dialog; Ok accepts it and the second
            // press completes the quiz.
            Ok();
            Press(quiz.Find("ConfirmBtn").gameObject);
            Respond();
            Assert.True(mission.FinishedAll);
            // Auto-completed steps and the unanswered quiz all score nothing, so the total is 0.
            Assert.Equal(0f, mission.Score);
            Assert.Equal("0", ViewerText("ReportScrollView/Viewport/Content/SummaryInfo/Score"));
            Assert.Contains("【1.1】打开电源——【0.0(差)】正在自动完成本步骤操作，自动完成步骤不得分。", ReportLines());

            // 下载：报告页截图存为 PDF
            Engine.StepSeconds(0.4f);
            Press("ReportScrollView/Btns/DownloadBtn");
            // Waits for exactly one PDF in the Report folder under the per-test data directory.
            Until(() => Directory.Exists(Path.Combine(persistentDir, "Report")) && Directory.GetFiles(Path.Combine(persistentDir, "Report"), "*.pdf").Length == 1);
            Assert.StartsWith("%PDF", File.ReadAllText(Directory.GetFiles(Path.Combine(persistentDir, "Report"), "*.pdf").Single()).Substring(0, 4));

            // 提交：当前适配器 ISVR 收到任务的操作数据（标题、得分、步骤）
            Until(() => viewer.Find("ReportScrollView/Btns/SubmitBtn").gameObject.activeSelf);
            Press("ReportScrollView/Btns/SubmitBtn");
            Until(() => server.Submitted("isvr", "opdata").Any());
            // Single also proves ISVR received exactly one operation-data request.
            string opData = server.Submitted("isvr", "opdata").Single().Text;
            Assert.Contains("\"title\":\"溶液配制\"", opData);
            Assert.Contains("取烧杯", opData);

            // 平台按钮（配置中有 smartedu 信息、未设外部服务器根）：选 SmartEdu 适配器，等它登录后经它提交
            Until(() => viewer.Find("ReportScrollView/Btns/SubmitToSmartBtn").gameObject.activeSelf);
            Assert.False(viewer.Find("ReportScrollView/Btns/SubmitToILabxBtn").gameObject.activeSelf);
            Press("ReportScrollView/Btns/SubmitToSmartBtn");
            Until(() => server.Submitted("smartedu", "opdata").Any());
            // The SmartEdu body is form-encoded and starts with the trainingId taken from the
            // config.
            Assert.StartsWith("&trainingId=S1&", server.Submitted("smartedu", "opdata").Single().Text);
            // The platform button must not send a second copy through ISVR.
            Assert.Single(server.Submitted("isvr", "opdata"));
            Assert.Equal(ExtServer.SmartEdu, SystemSetting.Instance.extServer);
            Assert.True(SystemSetting.Instance.GetComponent<SmartEduAdapter>().haveLogined);
        }
    }
}
