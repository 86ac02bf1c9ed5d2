// 007 的计分与顺序规则：提示扣 1/4、撤销（事件、回滚分数与完成数）、严格顺序下操作未到的步骤扣分、超时扣分、锁定与解锁；
// 共享响应行为只在条件触发器都触发后执行、前置步骤、实验数据驱动场景物体
using System.Threading;
using NorriVan.CommonStep;
using StandIn;
using UnityEngine;
using Xunit;

namespace NorriVan.Tests.Mission
{
    /// <summary>
    /// Checks the scoring and ordering rules on a three-step mission (Power, Beaker, Quiz) whose
    /// 100 points split into about 33.3 each. The first test goes through hint, undo, out-of-order
    /// clicks, overtime and locking in one continuous session, so each score it asserts includes
    /// the deductions made before it. The second builds its own prefab in which two triggers share
    /// one response behaviour, step C depends on B, and datums drive a lamp and a needle. Frames,
    /// clicks and Respond calls advance state in the written order.
    /// </summary>
    public class RulesTests : MissionTest
    {
        [Fact]
        public void HintUndoOrderOvertimeAndLockRulesScoreTheSteps()
        {
            // Only Beaker is overridden by the config, with a 1 s expected time for the overtime
            // check.
            OpenMission("Lab", "<customObjSrc><commonMissionSrc><stepGroup tranPath=\"StepGroupContent/Prepare\" groupName=\"准备\">"
                + "<step tranPath=\"StepGroupContent/Prepare/Beaker\" expectTime=\"1\"/></stepGroup></commonMissionSrc></customObjSrc>");
            StartMission();
            CommonStepBase power = Step<CommonStepBase>("Prepare/Power"), beaker = Step<CommonStepBase>("Prepare/Beaker");

            // 提示（步骤页的提示按钮并确认）扣 1/4；严格顺序下先操作未到的步骤扣该步 1/4
            Press(GameObject.Find("CommonMissionBtn(Clone)"));
            Engine.StepSeconds(0.4f);
            Press("Tabs/StepsTab");
            // Group0/Step0 is Power, so the hint deduction lands on Power.
            Press("StepsView/Content/Group0/Step0/StatusPanels/TipsBtn");
            Ok();
            Engine.StepSeconds(0.4f);
            // Beaker is not yet due, so clicking it costs Beaker a quarter without finishing it;
            // Switch then completes Power.
            ClickAt(Part("Scene/Beaker"));
            ClickAt(Part("Scene/Switch"));
            Respond();
            // About 33.3 less a quarter for the hint leaves 25.
            Assert.Equal(25f, power.GetScore);
            Assert.False(beaker.IsFinished);

            // 撤销：撤销事件熄灯，分数与完成数回滚；再次完成后重新计数
            Press(GameObject.Find("CommonMissionBtn(Clone)"));
            Engine.StepSeconds(0.4f);
            Press("Tabs/StepsTab");
            Press("StepsView/Content/Group0/Step0/StatusPanels/UndoBtn");
            Ok();
            Engine.StepSeconds(0.4f);
            Assert.False(Part("Scene/Lamp").gameObject.activeSelf);
            Assert.Equal(0, mission.HaveFinishedStepsCount);
            // Undo also removes the hint deduction, since redoing Power below gives back the full
            // 33.3.
            Assert.Equal(0f, mission.Score);
            ClickAt(Part("Scene/Switch"));
            Respond();
            Assert.Equal(1, mission.HaveFinishedStepsCount);
            Assert.Equal(33.3f, mission.Score);

            // 超时：期望 1 秒，2 秒后完成，偏离比例封顶，扣一半（此前先点它已扣 1/4）
            Thread.Sleep(2100);
            ClickAt(Part("Scene/Beaker"));
            Respond();
            // The earlier quarter and the overtime half both come off Beaker's share, leaving the
            // asserted 8.4.
            Assert.Equal(8.4f, beaker.GetScore);
            // The scoring model text records the overtime reason.
            Assert.Contains("本步操作时间未在期望时段内", beaker.srcOpStep.scoringModel);

            // 锁定后步骤与题卡隐藏；解锁直接打开选择题窗口
            GameObject quiz = Part("StepGroupContent/Check/Quiz").gameObject;
            mission.LockAllSteps();
            Assert.False(quiz.activeSelf);
            // Unlocking the quiz step makes it active and opens its choice window at once.
            mission.UnlockStep(quiz);
            Assert.True(quiz.activeSelf);
            Assert.NotNull(Object.FindObjectOfType<CommonChoosable2DTrigger>());
        }

        /// <summary>
        /// One response behaviour is shared by two condition triggers, C needs B as a pre-step, and
        /// datums drive a lamp's visibility and a needle's angle.
        /// </summary>
        [Fact]
        public void SharedResponseWaitsForItsConditionTriggersPreStepsUnlockAndDataDriveTheScene()
        {
            const string T = "NorriVan.CommonStep.";
            // Builds a clickable trigger at position x whose response is looked up under Flow;
            // datum is optional extra field XML.
            string Trigger(string name, string x, string response, string datum = "") => "<GameObject name=\"" + name + "\"><Transform position=\"" + x + ",1,0\" scale=\"0.3,0.3,0.3\"/><Component type=\"UnityEngine.BoxCollider\"/><Component type=\"" + T
                + "CommonClickableStepTrigger\"><Field name=\"responseBehaviourWhenTrigger\" ref=\"Flow/" + response + "\"/>" + datum + "</Component></GameObject>";
            string Step(string name, string trigger, string extra = "") => "<GameObject name=\"" + name + "\"><Component type=\"" + T + "CommonStep\"><Field name=\"stepName\" value=\"" + name + "\"/><Field name=\"stepTrigger\" ref=\"Flow/" + trigger + "\"/>" + extra + "</Component></GameObject>";
            // TB carries the Valve datum, which is true and drives Lamp at any time; Flask is
            // hidden until the shared response shows it.
            OpenMission("Flow", bundle: "<Prefab><GameObject name=\"Flow\"><Transform position=\"0,1.5,4\"/><Component type=\"NorriVan.CustomObj.CustomObjSrc\"/><Component type=\"" + T + "CommonMissionSrc\"/>"
                + "<GameObject name=\"Steps\">" + Step("A", "TA") + Step("B", "TB") + Step("C", "TC", "<Field name=\"preCommonSteps\"><Item ref=\"Flow/Steps/B\"/></Field>") + "</GameObject>"
                + Trigger("TA", "-1", "Shared") + Trigger("TB", "0", "Shared", "<Field name=\"triggerDatum\" ref=\"Flow/Valve\"/>") + Trigger("TC", "1", "Done")
                + "<GameObject name=\"Shared\"><Component type=\"" + T + "CommonShareResponseBehaviour\"><Field name=\"conditonTriggers\"><Item ref=\"Flow/TA\"/><Item ref=\"Flow/TB\"/></Field><Field name=\"willShowTransforms\"><Item ref=\"Flow/Flask\"/></Field></Component></GameObject>"
                + "<GameObject name=\"Done\"><Component type=\"" + T + "CommonResponseBehaviour\"/></GameObject>"
                + "<GameObject name=\"Flask\" active=\"false\"/><GameObject name=\"Lamp\" active=\"false\"/>"
                + "<GameObject name=\"Valve\"><Component type=\"" + T + "CommonBoolDatum\"><Field name=\"rightValue\" value=\"true\"/></Component><Component type=\"" + T + "CommonBoolDriveActive\"><Field name=\"drivingAnyTime\" value=\"true\"/><Field name=\"myDatum\" ref=\"Flow/Valve\"/><Field name=\"targetGameObject\" ref=\"Flow/Lamp\"/></Component></GameObject>"
                + "<GameObject name=\"Temperature\"><Component type=\"" + T + "CommonFloatDatum\"/></GameObject>"
                + "<GameObject name=\"Needle\"><Component type=\"" + T + "CommonDatumDriveAngle\"><Field name=\"drivingAnyTime\" value=\"true\"/><Field name=\"myDatum\" ref=\"Flow/Temperature\"/><Field name=\"refAxis\" value=\"Z\"/><Field name=\"datumMinMax\" value=\"0,100\"/><Field name=\"targetMinMax\" value=\"0,180\"/></Component></GameObject>"
                + "</GameObject></Prefab>");
            StartMission();

            // 只触发了一个条件触发器：共享响应不执行
            ClickAt(Part("TA"));
            Respond();
            Assert.False(Part("Flask").gameObject.activeSelf);
            // A does not finish on its own trigger, because the shared response has not run yet.
            Assert.False(Step<CommonStepBase>("A").IsFinished);

            // 前置步骤 B 未完成时 C 不可操作（按下、松开各扣 1/4）
            ClickAt(Part("TC"));
            // No Respond follows, as nothing completes while B is unfinished.
            Assert.False(Step<CommonStepBase>("C").IsFinished);

            // 两个都触发后执行：烧瓶显示，B 完成并解锁 C；B 的数据驱动灯亮
            ClickAt(Part("TB"));
            Respond();
            Assert.True(Part("Flask").gameObject.activeSelf);
            Assert.True(Step<CommonStepBase>("B").IsFinished);
            // Lamp turns on after TB fires; its driver reads the Valve datum.
            Assert.True(Part("Lamp").gameObject.activeSelf);
            ClickAt(Part("TC"));
            Respond();
            Assert.True(Step<CommonStepBase>("C").IsFinished);
            // Two quarter deductions from the early press and release halve about 33.3 to 16.7.
            Assert.Equal(16.7f, Step<CommonStepBase>("C").GetScore);

            // 温度数据驱动指针角度（0..100 对应 0..180 度）
            Part("Temperature").GetComponent<CommonFloatDatum>().SetValue("50");
            // One frame lets the angle driver pick up the new value.
            Engine.Step();
            // 50 of the range 0..100 maps to 90 of 0..180.
            Assert.Equal(90f, Part("Needle").localEulerAngles.z, 2);
        }
    }
}
