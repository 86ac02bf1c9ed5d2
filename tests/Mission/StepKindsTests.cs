// 007 的步骤种类：场景触发器（选参数、切换状态、按住、旋钮自动执行、工具、其它交互体、虫洞）与窗口步骤（对话、填空、语音作答、三维选择）
using System.Linq;
using GeneralCtrller;
using NorriVan.CommonStep;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Mission
{
    /// <summary>
    /// Most tests open the Kinds bundle, whose steps live under Ops. Several tests change
    /// components after the start to reach edge cases.
    /// </summary>
    public class StepKindsTests : MissionTest
    {
        private CommonStepBase Kind(string name) => Step<CommonStepBase>("Ops/" + name);

        [Fact]
        public void SceneTriggerStepsFinishFromClicksHoldsToolsActorsAndWormholes()
        {
            OpenMission("Kinds");
            StartMission();

            // 选参数：点选项后确认，数据为选项序号
            ClickAt(Part("Scene/High"));
            // Choosing a parameter opens a message window, and Ok confirms it.
            Ok();
            Respond();
            Assert.True(Kind("Para").IsFinished);
            // The High option has index 1, so that is the value written to the datum.
            Assert.Equal(1, Part("Data/Gear").GetComponent<CommonIntDatum>().value);

            // 切换状态：阀门从状态 0 切到 1
            ClickAt(Part("Scene/Valve"));
            Respond();
            Assert.True(Part("Scene/ValveStates/Open").gameObject.activeSelf);
            Assert.False(Part("Scene/ValveStates/Closed").gameObject.activeSelf);

            // 按住 1.6 秒：时长数据 1 在正确区间内，自动完成
            Input.SetMousePosition(CtrllerManager.instance.myCtrller.head.myMainCam.WorldToScreenPoint(Part("Scene/Button").position)); Engine.Step();
            // The 1.6 s hold is longer than the 1.5 s that the late-confirm test gives as the
            // requirement.
            Input.PressMouse(0); Engine.StepSeconds(1.6f);
            Input.ReleaseMouse(0); Engine.Step();
            Respond();
            Assert.Equal(1, Part("Data/Pressing").GetComponent<CommonIntDatum>().value);
            Assert.Equal(Kind("Hold").GetFullScoreOfStep, Kind("Hold").GetScore);

            // 工具：未拿工具先操作，按下与松开各扣 1/4；拿起螺丝刀后再操作完成
            ClickAt(Part("Scene/Screw"));
            ClickAt(Part("Scene/Driver"));
            ClickAt(Part("Scene/Screw"));
            Respond();
            Assert.True(Kind("Tool").IsFinished);
            // After the two quarter deductions, half of the step's full score is left.
            Assert.Equal(4.5f, Kind("Tool").GetScore);

            // 其它交互体驱动：点铃完成；虫洞：仪表的随机数虫洞给出 0.5 的得分率并完成步骤
            ClickAt(Part("Scene/Bell"));
            // The bell click finishes the actor step. The meter click then triggers the wormhole,
            // and both are checked after a single Respond.
            ClickAt(Part("Scene/Meter"));
            Respond();
            Assert.True(Kind("Actor").IsFinished);
            Assert.Equal(4.6f, Kind("Wormhole").GetScore);

            // 旋钮自动执行（步骤页的自动按钮）：转到角度区间中点，数据取正确值，不得分
            Press(GameObject.Find("CommonMissionBtn(Clone)"));
            Engine.StepSeconds(0.4f);
            Press("Tabs/StepsTab");
            // Step3 is the fourth row of group 0, counting from zero. The assertions below show it
            // is the knob step.
            Press("StepsView/Content/Group0/Step3/StatusPanels/AutoBtn");
            // Ok confirms the message window opened by the auto button.
            Ok();
            Respond();
            // The angle is compared to two decimal places.
            Assert.Equal(315f, Part("Scene/Knob").localEulerAngles.z, 2);
            Assert.InRange(Part("Data/Temperature").GetComponent<CommonFloatDatum>().value, 45f, 55f);
            Assert.True(Kind("Knob").IsFinished);
            Assert.Equal(0f, Kind("Knob").GetScore);
        }

        [Fact]
        public void ToolDisplayBodyReturnsOnRightClickAndTheWandOutlivesARestart()
        {
            // This bundle is built inline. Tongs carry a CommonTool whose attachingBodyGameObject
            // field refers to the sibling Body, and that Body is the display body hidden while the
            // tongs are held.
            string bundle = "<Prefab><GameObject name=\"Bench\"><Transform position=\"0,1.5,4\"/><Component type=\"NorriVan.CustomObj.CustomObjSrc\"/><Component type=\"NorriVan.CommonStep.CommonMissionSrc\"/>"
                + "<GameObject name=\"Tongs\"><Transform position=\"0,1,0\" scale=\"0.3,0.3,0.3\"/><Component type=\"UnityEngine.BoxCollider\"/><Component type=\"NorriVan.CommonStep.CommonTool\"><Field name=\"attachingBodyGameObject\" ref=\"Bench/Body\"/></Component></GameObject>"
                + "<GameObject name=\"Body\"><Transform position=\"1,1,0\"/></GameObject></GameObject></Prefab>";
            OpenMission("Bench", bundle: bundle);
            StartMission();

            // 抓取时隐藏显示体，右键释放后显示体回来
            ClickAt(Part("Tongs"));
            Assert.False(Part("Body").gameObject.activeSelf);
            // Mouse button 1 is the right button. Press and release each get one frame, and
            // together they release the held tool.
            Input.PressMouse(1); Engine.Step();
            Input.ReleaseMouse(1); Engine.Step();
            Assert.True(Part("Body").gameObject.activeSelf);

            // 场景重建后再抓取：抓具重新生成并显示
            Restart(Settings(""));
            OpenMission("Bench", bundle: bundle);
            StartMission();
            ClickAt(Part("Tongs"));
            // The wand is looked up by its clone name, which shows it was instantiated again in
            // the rebuilt scene.
            Assert.True(GameObject.Find("CommonToolWand(Clone)") != null);
        }

        [Fact]
        public void HoldConfirmedLateIsJudgedOnTheHoldAlone()
        {
            OpenMission("Kinds");
            StartMission();
            // The hold trigger's output is redirected to a fresh datum that is not part of the
            // mission.
            CommonBoolDatum pressed = new GameObject("Pressed").AddComponent<CommonBoolDatum>();
            Part("Scene/Button").GetComponent<CommonHoldableTriggerForDuration>().triggerDatum = pressed;

            // 只按住 0.5 秒（要求 1.5 秒），松开 2 秒后才在确认框点确定：等待确认的时间不算按住，数据为假，扣本步全分
            Input.SetMousePosition(CtrllerManager.instance.myCtrller.head.myMainCam.WorldToScreenPoint(Part("Scene/Button").position)); Engine.Step();
            Input.PressMouse(0); Engine.StepSeconds(0.5f);
            Input.ReleaseMouse(0); Engine.Step();
            // The 2 s spent waiting after release must not count as holding time.
            Engine.StepSeconds(2f);
            Ok();
            Respond();
            Assert.True(Kind("Hold").IsFinished);
            Assert.Equal(0f, Kind("Hold").GetScore);
        }

        [Fact]
        public void StepsWithoutAResponseBehaviourStillFinish()
        {
            OpenMission("Kinds");
            StartMission();
            // Both response behaviours are cleared. The assertions that follow run without
            // Respond, so the steps have to finish straight from the trigger.
            Part("Scene/Valve").GetComponent<CommonStepTrigger>().responseBehaviourWhenTrigger = null;
            Step<CommonChatStep>("Ops/Chat").responseBehaviourWhenTrigger = null;

            // 场景触发器：点阀门即完成
            ClickAt(Part("Scene/Valve"));
            Assert.True(Kind("Switch").IsFinished);

            // 对话：答完两问，步骤完成，窗口销毁
            ClickAt(Part("Scene/Teacher"));
            Engine.StepSeconds(0.4f);
            Transform chat = Object.FindObjectOfType<CommonChatTrigger>().transform;
            Press(chat.Find("Buttons").Cast<Transform>().First(b => b.GetComponentInChildren<Text>().text == "蓝色").gameObject);
            Engine.Step();
            Press(chat.Find("Buttons").Cast<Transform>().First(b => b.GetComponentInChildren<Text>().text == "含铜离子").gameObject);
            Engine.Step();
            Assert.True(Kind("Chat").IsFinished);
            // Once the dialogue finishes, its window object no longer exists.
            Assert.True(Object.FindObjectOfType<CommonChatTrigger>() == null);
        }

        [Fact]
        public void AWrongInputWithoutAnalysisTextStillCostsTheStepScore()
        {
            OpenMission("Kinds");
            StartMission();
            // The first input item's analysis text is emptied. "6%" is then entered, which differs
            // from the "5%" accepted in the grading test.
            Step<CommonInputFieldStep>("Ops/Input").inputItemInfoList[0].analysisStr = "";
            ClickAt(Part("Scene/Form"));
            Engine.StepSeconds(0.4f);
            Transform form = Object.FindObjectOfType<CommonInputFieldTrigger>().transform;
            // The text is set directly, without typing events, before confirming.
            form.GetComponentInChildren<InputField>().text = "6%";
            Press(form.Find("Bottom/ConfirmBtn").gameObject);
            // The first confirm grades the answer and the second closes the window, just as when
            // an analysis text is present.
            Press(form.Find("Bottom/ConfirmBtn").gameObject);   // 读过（空的）解析后再确定
            Respond();
            Assert.True(Kind("Input").IsFinished);
            Assert.Equal(0f, Kind("Input").GetScore);
        }

        [Fact]
        public void WindowStepsGradeDialogueTextInputSpokenAnswerAnd3DChoice()
        {
            OpenMission("Kinds");
            StartMission();

            // 对话：第一问答对、第二问答错，扣错答的比例
            ClickAt(Part("Scene/Teacher"));
            Engine.StepSeconds(0.4f);
            Transform chat = Object.FindObjectOfType<CommonChatTrigger>().transform;
            // The window opens on the first question, and the answers are picked by their button
            // labels.
            Assert.Equal("溶液是什么颜色？", chat.Find("Chat").GetComponent<Text>().text);
            Press(chat.Find("Buttons").Cast<Transform>().First(b => b.GetComponentInChildren<Text>().text == "蓝色").gameObject);
            Engine.Step();
            Press(chat.Find("Buttons").Cast<Transform>().First(b => b.GetComponentInChildren<Text>().text == "不知道").gameObject);
            Respond();
            Assert.True(Kind("Chat").IsFinished);
            // One right and one wrong answer leave part of the step score, which is 4.6 here.
            Assert.Equal(4.6f, Kind("Chat").GetScore);

            // 填空：输入与标准答案一致，值写入目标数据
            ClickAt(Part("Scene/Form"));
            Engine.StepSeconds(0.4f);
            Transform form = Object.FindObjectOfType<CommonInputFieldTrigger>().transform;
            // The entered text matches the reference answer, so the step gets its full score.
            form.GetComponentInChildren<InputField>().text = "5%";
            Press(form.Find("Bottom/ConfirmBtn").gameObject);
            Respond();
            Assert.Equal("5%", Part("Data/Concentration").GetComponent<CommonStringDatum>().value);
            Assert.Equal(Kind("Input").GetFullScoreOfStep, Kind("Input").GetScore);

            // 语音作答：按住拾音器 1 秒以上打开窗口；识别出的文本与参考答案比较（编辑距离），判定后完成
            Input.SetMousePosition(CtrllerManager.instance.myCtrller.head.myMainCam.WorldToScreenPoint(Part("Scene/Mic").position)); Engine.Step();
            Input.PressMouse(0); Engine.StepSeconds(1.2f);
            Input.ReleaseMouse(0); Engine.Step();
            Assert.NotNull(Object.FindObjectOfType<CommonVoiceJudgeTrigger>());
            // Recognized text is handed straight to the step's result method instead of recording
            // audio. The 7.3 below is the score the step's comparison gives for this text.
            Step<CommonVoiceJudgeStep>("Ops/Voice").ProcessRecognizedResultText_ByWmhAudioFileUrlToStringByAliSenseVoice("溶液是蓝色");
            Engine.Step();
            Respond();
            Assert.True(Kind("Voice").IsFinished);
            Assert.Equal(7.3f, Kind("Voice").GetScore);

            // 三维选择：在头前方生成选项，选“烧杯”，确定判分，再确定完成；数据取所选选项（提示条消失后，它在确定按钮之前）
            Engine.StepSeconds(3.1f);
            ClickAt(Part("Scene/Card3D"));
            // The 0.6 s wait lets the options spawn in front of the head. They are then found by
            // type across the scene and picked by their label.
            Engine.StepSeconds(0.6f);
            CommonChoosable3DTriggerOption[] options = Object.FindObjectsOfType<CommonChoosable3DTriggerOption>();
            ClickAt(options.First(o => o.optionText.text == "烧杯").transform);
            Transform confirm = Object.FindObjectOfType<CommonChoosable3DTriggerConfirm>().transform;
            // The same confirm object is clicked twice with 0.6 s between: first to grade, then to
            // finish.
            ClickAt(confirm);
            Engine.StepSeconds(0.6f);
            ClickAt(confirm);
            Respond();
            Assert.True(Kind("Choice3D").IsFinished);
            Assert.Equal("烧杯", Part("Data/Vessel").GetComponent<CommonStringDatum>().value);
            Assert.Equal(Kind("Choice3D").GetFullScoreOfStep, Kind("Choice3D").GetScore);
        }
    }
}
