// 007 任务的作业：资源包中的任务由平台打开、复写、开始，按顺序规则逐步完成到报告
using System.Linq;
using NorriVan.CommonStep;
using StandIn;
using UnityEngine.UI;
using UnityEngine;
using Xunit;

namespace NorriVan.Tests.Mission
{
    /// <summary>
    /// Every test here opens the bundle named Lab, which is read from the Data folder next to these
    /// sources. An inline config then replaces selected names, times or scores, matched by tranPath
    /// relative to the mission root.
    /// </summary>
    public class MissionJobsTests : MissionTest
    {
        [Fact]
        public void MissionInABundleIsSetUpOverriddenStartedAndPlayedToItsReport()
        {
            // Only the mission name, the Prepare group, its Power step and the Switch datum get
            // config entries. The assertions below show that these config values replace what the
            // bundle had.
            OpenMission("Lab", "<customObjSrc><commonMissionSrc nameOfMission=\"硫酸铜溶液配制\"><stepGroup tranPath=\"StepGroupContent/Prepare\" groupName=\"准备器材\">"
                + "<step tranPath=\"StepGroupContent/Prepare/Power\" stepName=\"接通电源\" expectTime=\"600\"/></stepGroup>"
                + "<datum tranPath=\"Data/Switch\" showName=\"电源开关\"/></commonMissionSrc></customObjSrc>");
            Assert.Equal("硫酸铜溶液配制", ViewerText("MissionView/Name"));
            // The denominator 3 counts every step in the bundle across both groups: Prepare/Power,
            // Prepare/Beaker and Check/Quiz.
            Assert.Equal("0/3", ViewerText("MissionView/Status/ProgressText"));
            Assert.Equal("接通电源", Step<CommonStepBase>("Prepare/Power").stepName);
            Assert.Equal("电源开关", Part("Data/Switch").GetComponent<CommonDatum>().showName);
            // 100 分均分到三个步骤；开始前只有任务页可切换
            Assert.Equal(33.3f, Step<CommonStepBase>("Check/Quiz").GetFullScoreOfStep);
            Assert.False(viewer.Find("Tabs/StepsTab").GetComponent<Toggle>().interactable);

            // 练习/考核模式在开始时锁定；开始后严格顺序：只有第一组第一步激活
            Press("MissionView/Status/IsExamToggle");
            StartMission();
            Assert.True(mission.IsExamine);
            Assert.False(viewer.Find("MissionView/Status/IsExamToggle").GetComponent<Toggle>().interactable);
            Assert.False(viewer.Find("StepsView/Content/Group0/Step0/StatusPanels/TipsBtn").GetComponent<Button>().interactable);   // 考核模式下没有提示
            Assert.True(Step<CommonStepBase>("Prepare/Power").IsActiveStep);
            Assert.False(Step<CommonStepBase>("Prepare/Beaker").IsActiveStep);
            Assert.False(Step<CommonStepBase>("Check/Quiz").IsActiveStep);

            // 点击开关：响应行为点亮灯，数据置为正确值，步骤完成
            ClickAt(Part("Scene/Switch"));
            Respond();
            Assert.True(Part("Scene/Lamp").gameObject.activeSelf);
            Assert.True(Part("Data/Switch").GetComponent<CommonBoolDatum>().value);
            // The mission button is a spawned object found by its global name. Pressing it reopens
            // the window so the progress text can be read. The 0.4 s covers the same fade-in that
            // StartMission waits for, and CloseBtn then hides the window again so later clicks
            // reach scene objects.
            Press(GameObject.Find("CommonMissionBtn(Clone)"));
            Engine.StepSeconds(0.4f);
            Assert.Equal("1/3", ViewerText("MissionView/Status/ProgressText"));
            Press("CloseBtn");
            Engine.StepSeconds(0.4f);

            // 选错物体扣一半，选对后干扰项销毁
            ClickAt(Part("Scene/Cylinder"));
            ClickAt(Part("Scene/Beaker"));
            Respond();
            Assert.True(Part("Scene/Cylinder") == null);
            // Worked number: half of the 33.3 step score is 16.65, and it is shown as 16.6.
            Assert.Equal(16.6f, Step<CommonStepBase>("Prepare/Beaker").GetScore);
            // The Beaker step was the last one in the first group, so strict order activates the
            // first step of the second group next.
            Assert.True(Step<CommonStepBase>("Check/Quiz").IsActiveStep);

            // 二维选择题：点题卡打开窗口，选“蓝色”，确定判分，再确定完成；任务完成后打开报告页
            ClickAt(Part("Scene/QuizCard"));
            Engine.StepSeconds(0.4f);
            Transform quiz = Object.FindObjectOfType<CommonChoosable2DTrigger>().transform;
            // Data/Color ends up as "蓝色" further down, which shows that the first text option is
            // the blue one.
            Press(quiz.Find("TextOptions").GetChild(0).gameObject);
            Press(quiz.Find("ConfirmBtn").gameObject);
            Assert.Equal("硫酸铜溶液呈蓝色", quiz.Find("Analysis/ResultText").GetComponent<Text>().text);
            Press(quiz.Find("ConfirmBtn").gameObject);
            Respond();
            Assert.True(mission.FinishedAll);
            Assert.Equal("蓝色", Part("Data/Color").GetComponent<CommonStringDatum>().value);
            // The unrounded step scores 33.33 + 16.67 + 33.33 give about 83.3. Adding the
            // displayed one-decimal values 33.3 + 16.6 + 33.3 would give 83.2 instead.
            Assert.Equal(83.3f, mission.Score);
            Assert.True(viewer.Find("ReportScrollView").gameObject.activeSelf);
            // ReportLines keeps content children in their sibling order, so this array checks both
            // text and order. Group headers and step lines come first, then one line per datum.
            // The Switch datum was set by the response behaviour and reads as set by the system;
            // the Color datum was set through the quiz.
            Assert.Equal(new[] { "【阶段1】准备器材", "【1.1】接通电源——【33.3(优)】本步操作合理。在要求时间内完成本步。", "【1.2】取烧杯——【16.6(差)】此处操作错误。扣掉一半的步骤分。",
                "【阶段2】检验", "【2.1】判断颜色——【33.3(优)】本步操作合理。", "【电源开关】True（参考：True）；被系统自动设置为：True ；）；", "【颜色】蓝色（参考：蓝色）；颜色被操作为：蓝色 ；）；" }, ReportLines());
            // The completion rate is 100% even though the score is 83.3, because it counts
            // finished steps rather than points.
            Assert.Equal("100%", ViewerText("ReportScrollView/Viewport/Content/SummaryInfo/CompletionRate"));
        }

        /// <summary>
        /// Worked number: the fixed 50 for Power is kept, and the remaining 100 − 50 = 50 is split
        /// over the two other steps, giving 25 each.
        /// </summary>
        [Fact]
        public void OverriddenStepScoreIsKeptAndTheOtherStepsShareTheRest()
        {
            // 配置给“接通电源”50 分：其余两步平分剩下的 50 分
            OpenMission("Lab", "<customObjSrc><commonMissionSrc><stepGroup tranPath=\"StepGroupContent/Prepare\" groupName=\"准备\">"
                + "<step tranPath=\"StepGroupContent/Prepare/Power\" fullScoreOfStep=\"50\"/></stepGroup></commonMissionSrc></customObjSrc>");
            Assert.Equal(50f, Step<CommonStepBase>("Prepare/Power").GetFullScoreOfStep);
            Assert.Equal(25f, Step<CommonStepBase>("Prepare/Beaker").GetFullScoreOfStep);
            Assert.Equal(25f, Step<CommonStepBase>("Check/Quiz").GetFullScoreOfStep);
        }
    }
}
