// 015 触发器种类：八种三维触发器（真实鼠标经控制器，及步骤面板的自动完成）、五种界面触发器、数据驱动的物体、报告经适配器（ISVR、SmartEdu、iLab-X）提交
using System.IO;
using System.Linq;
using NorriVan.TaskFlow;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.TaskFlow
{
    /// <summary>
    /// Runs Kinds.gtf, whose first five steps are UI triggers and whose next eight are 3D triggers.
    /// The finished-step count is 5 after the UI part and 13 at the end.
    /// </summary>
    public class TriggerKindsTests : TaskFlowTest
    {
        /// <summary>
        /// Searches steps at any depth under the flow, so step names are expected to be unique
        /// across tasks.
        /// </summary>
        private static TFStep Step(string name) => GameObject.Find("Kinds/TaskGroupContent").GetComponentsInChildren<TFStep>().First(s => s.name == name);
        private static T Datum<T>(string name) where T : TaskDatum => GameObject.Find("Kinds/Datums/" + name).GetComponent<T>();
        private static Transform Obj(string name) => GameObject.Find("Kinds/Scene/" + name).transform;

        /// <summary>鼠标移到场景中的一点（世界坐标），走几帧</summary>
        private static void Move(Vector3 world, int frames = 3)
        {
            // Converts the world point to screen coordinates through the controller's main camera,
            // so the mouse lands on that point wherever the camera is.
            Input.SetMousePosition(GeneralCtrller.CtrllerManager.instance.myCtrller.head.myMainCam.WorldToScreenPoint(world));
            Engine.Step(frames);
        }

        private static void Press(bool down)
        {
            // Button 0 is the left mouse button; each press or release runs 3 frames.
            if (down) Input.PressMouse(0); else Input.ReleaseMouse(0);
            Engine.Step(3);
        }

        private void OpenKinds(string id = null)
        {
            // Passes the optional id on to Open, then starts the mission with 30 frames.
            Open("Kinds.gtf", id);
            Click(Viewer + "/MissionStatusWin/Result/StartBtn", 30);
        }

        private static void Confirm(string trigger, int frames = 3) => Click("Kinds/Canvas/" + trigger + "/Btn", frames);

        /// <summary>逐个确认五个界面触发器，再用自动完成跳过前 n 个三维步骤</summary>
        private void SkipTo(int autoSteps)
        {
            OpenKinds();
            // The UI triggers are confirmed in the order the flow shows them, one after another.
            foreach (string ui in new[] { "BtnTrigger", "SliderTrigger", "ToggleTrigger", "DropTrigger", "InputTrigger" }) Confirm(ui);
            for (int i = 0; i < autoSteps; i++)
            {
                Click(Viewer + "/FunctionBtns/AutoExecuteBtn", 5);
                // After the five UI steps the count is 5, so the i-th auto-execute waits for 6 +
                // i. SkipTo(3) waits for 6, 7 and 8, which leaves the Press step current.
                Until(() => Src.HaveFinishedStepsCount == 6 + i);
            }
        }

        /// <summary>在表盘（中心 (1,0,0)、半径 0.3）上按角度 a（自上方顺时针）逐个移动</summary>
        private static void TurnDial(params int[] angles)
        {
            // Angle a maps to (1 + 0.3 sin a, 0.3 cos a, 0). So a = 0 is the top point (1, 0.3,
            // 0), a = 90 the right point (1.3, 0, 0), and a = 180 the bottom.
            foreach (int a in angles) Move(new Vector3(1 + 0.3f * Mathf.Sin(a * Mathf.Deg2Rad), 0.3f * Mathf.Cos(a * Mathf.Deg2Rad), 0));
        }

        /// <summary>Runs flow F1's button trigger, then submits its report from the mission window and waits until the data server holds its operation data under ext.</summary>
        private void SubmitReportOfF1(string ext)
        {
            OpenKinds("F1");
            Confirm("BtnTrigger");
            Click(Viewer + "/TitleBar/MissionBtn", 30);
            Click(Viewer + "/MissionStatusWin/Result/ReportBtn", 30);
            Click(Viewer + "/ReportWin/SubmitDataBtn");
            // The wait ends on the first opdata submission under ext. Callers then use Single, so
            // exactly one submission is expected.
            Until(() => server.Submitted(ext, "opdata").Any());
        }

        [Fact]
        public void UITriggersWriteTheirDatumAndCorrectAWrongValue()
        {
            // Only the first UI trigger is shown at the start; each confirm hides it and shows the
            // next one.
            OpenKinds();
            Assert.True(Find("Kinds/Canvas/BtnTrigger").activeSelf);
            Assert.False(Find("Kinds/Canvas/SliderTrigger").activeSelf);
            Confirm("BtnTrigger");
            Assert.True(Datum<TaskBoolDatum>("Confirmed").value);
            Assert.False(Find("Kinds/Canvas/BtnTrigger").activeSelf);

            // 滑块拖到 0.9（正确区间 0.4–0.6）：确认时扣全分并自动改为正确值
            Find("Kinds/Canvas/SliderTrigger/Slider").GetComponent<Slider>().value = 0.9f;
            // Setting the slider value in code already writes the datum and its operation record,
            // before the confirm button is pressed.
            Assert.Contains("电压被操作为：0.9 V", Datum<TaskFloatDatum>("Voltage").OperationRecord);
            Confirm("SliderTrigger");
            Assert.InRange(Datum<TaskFloatDatum>("Voltage").value, 0.4f, 0.6f);
            Assert.Equal(0f, Step("Slider").percentScoreOfStepPercent);

            // The toggle writes Fuse as soon as it is clicked. Dropdown index 2 reaches Mode
            // unchanged.
            Click("Kinds/Canvas/ToggleTrigger/Toggle");
            Assert.True(Datum<TaskBoolDatum>("Fuse").value);
            Confirm("ToggleTrigger");
            Find("Kinds/Canvas/DropTrigger/Dropdown").GetComponent<Dropdown>().value = 2;
            Assert.Equal(2, Datum<TaskIntDatum>("Mode").value);
            Confirm("DropTrigger");
            Find("Kinds/Canvas/InputTrigger/Input").GetComponent<InputField>().text = "220";
            Confirm("InputTrigger");
            Assert.Equal("220", Datum<TaskStringDatum>("Answer").value);
            // Only the slider step lost its score; the other four keep the full 1.
            Assert.Equal(new[] { 1f, 0f, 1f, 1f, 1f }, new[] { "Button", "Slider", "Toggle", "Dropdown", "Input" }.Select(s => Step(s).percentScoreOfStepPercent).ToArray());
            // After the UI part, the Red object of the first 3D step exists and five steps are
            // done.
            Assert.True(Find("Kinds/Scene/Red") != null && Src.HaveFinishedStepsCount == 5);
        }

        /// <summary>
        /// Sets datums directly, with no step running. Angle 5 on range 0–10 turns the needle to
        /// 45° on 0–90. Position 2 moves the marker to x = 0.2. Voltage 0.5 sets bar scale, shade
        /// alpha, animator time, light intensity and meter text.
        /// </summary>
        [Fact]
        public void DatumsDriveAnglepositionScaleAlphaAnimatorLightTextAndStatus()
        {
            Open("Kinds.gtf");
            string log = "";
            // 状态事件是委托（不随场景包保存），由代码接上
            GeneralCtrller.EventStatus[] states = Obj("ModeLamps").GetComponent<TaskIntDriveStatus>().eventStatuses = new GeneralCtrller.EventStatus[3];
            for (int i = 0; i < states.Length; i++) { int n = i; states[i] = new GeneralCtrller.EventStatus(); states[i].enterStatusEvent = () => log += "+" + n; states[i].exitStatusEvent = () => log += "-" + n; }
            Datum<TaskFloatDatum>("Angle").SetValue("5");
            Datum<TaskFloatDatum>("Position").SetValue("2");
            Datum<TaskFloatDatum>("Voltage").SetValue("0.5");
            Datum<TaskIntDatum>("Mode").SetValue("1");
            // Two frames after each change let the status drive react before the next value is
            // set.
            Engine.Step(2);
            Datum<TaskIntDatum>("Mode").SetValue("2");
            Engine.Step(2);
            // 超出状态表的值只退出一次当前状态，回到原值时再次进入
            Datum<TaskIntDatum>("Mode").SetValue("5");
            Engine.Step(2);
            Datum<TaskIntDatum>("Mode").SetValue("2");
            Engine.Step(2);
            Assert.Equal(45f, Obj("Needle").localEulerAngles.z, 2);
            Assert.Equal(0.2f, Obj("Marker").localPosition.x, 3);
            Assert.Equal(1f, Obj("Bar").localScale.y, 3);
            Assert.Equal(0.5f, Obj("Shade").GetComponent<Renderer>().material.color.a, 3);
            Assert.Equal(0.5f, Obj("Fan").GetComponent<Animator>().standInStateNormalizedTime, 3);
            Assert.Equal(1f, Obj("Bulb").GetComponent<Light>().intensity, 3);
            Assert.Equal("0.5V", Obj("Meter").GetComponent<TextMesh>().text);
            // 开场几帧里状态表还空着，值 0 已记为当前状态，所以先退出 0
            Assert.Equal("-0+1-1+2-2+2", log);
        }

        [Fact]
        public void ReportSubmitsTheOperationDataThroughTheAdapterToItsServer()
        {
            // Restarts with the static root and the isvr request root both pointing at the test
            // server. The adapter is then added by message.
            Restart(Settings("<ServerStaticUrlRoot>" + server.url + "</ServerStaticUrlRoot><ExtServerRequestUrlRoot id=\"isvr\">" + server.url + "isvr</ExtServerRequestUrlRoot>"));
            SystemSetting.Instance.SendMessage("InitializeDataServerAdapter", "isvr");
            // Submitting waits until the adapter reports a login.
            Until(() => SystemSetting.Instance.GetComponent<ISVRAdapter>().haveLogined);
            SubmitReportOfF1("isvr");
            string opData = server.Submitted("isvr", "opdata").Single().Text;
            // The operation data carries the flow's title and the finished button step.
            Assert.Contains("\"title\":\"触发器\"", opData);
            Assert.Contains("Button", opData);
        }

        [Theory]
        [InlineData("smartedu", "&trainingId=S1&")]
        [InlineData("ilabx", "{\"username\":\"ilabx_")]
        public void ReportSubmitsThroughTheLaunchPlatformsAdapter(string ext, string sent)
        {
            // 启动参数 ext= 只挂该平台的适配器（extServer 随之选定；远程设置载入后生效），流程的登记信息交给它，报告页经它提交
            string config = Path.Combine(NorriVanPlayer.StartScene.DataPath, "StartingConfig.txt");
            // The remote settings file Net.cff, served by the test server, maps the platform id to
            // its request URL.
            File.WriteAllText(Path.Combine(servedDir, "Net.cff"), Settings("<ExtServerRequestUrlRoot id=\"" + ext + "\">" + server.url + ext + "</ExtServerRequestUrlRoot>"));
            try
            {
                // StartingConfig.txt carries the launch parameter. The finally block deletes it,
                // so later tests start without ext.
                File.WriteAllText(config, "?ext=" + ext);
                Restart(Settings("<ServerStaticUrlRoot>" + server.url + "</ServerStaticUrlRoot><NetSystemSetting>Net.cff</NetSystemSetting>"));
                // Waits until the restart has added an adapter of the base type.
                Until(() => SystemSetting.Instance.GetComponent<DataServerAdapterBase>() != null);
            }
            finally { File.Delete(config); }
            Until(() => SystemSetting.Instance.GetComponent<DataServerAdapterBase>().haveLogined);
            SubmitReportOfF1(ext);
            // Only the leading text of the submission is compared. Nothing may reach the isvr
            // endpoint.
            Assert.StartsWith(sent, server.Submitted(ext, "opdata").Single().Text);
            Assert.Empty(server.Submitted("isvr", "opdata"));
        }

        /// <summary>
        /// SkipTo(0) leaves the Select step current. Each 3D trigger is then driven by mouse input
        /// and checked through its datum, score and scene state.
        /// </summary>
        [Fact]
        public void ThreeDTriggersRunByMouseThroughTheController()
        {
            SkipTo(0);
            // 选择：先点干扰项（扣一半），再点正确项
            ClickObject("Kinds/Scene/Blue");
            ClickObject("Kinds/Scene/Red");
            Engine.StepSeconds(0.7f);
            // Compared to one decimal.
            Assert.Equal(0.5f, Step("Select").percentScoreOfStepPercent, 1);
            Assert.True(GameObject.Find("Kinds/Scene/Blue") == null);
            Assert.True(Datum<TaskBoolDatum>("Picked").value);

            // 切换状态
            ClickObject("Kinds/Scene/Knob");
            Engine.StepSeconds(0.7f);
            Assert.True(Obj("Knob").Find("On").gameObject.activeSelf);
            Assert.False(Obj("Knob").Find("Off").gameObject.activeSelf);
            Assert.True(Datum<TaskBoolDatum>("KnobOn").value);

            // 沿路径拖：按住笔，掠过两个路径碰撞体，在最后一个上松开
            Move(Obj("Pen").position); Press(true);
            // Each leg of the drag runs 10 frames so the pen passes over both path colliders.
            Move(new Vector3(2, 1.2f, 0), 10); Move(new Vector3(3, 1.2f, 0), 10);
            Press(false);
            Engine.StepSeconds(0.7f);
            Assert.Equal(1f, Step("Path").percentScoreOfStepPercent);
            Assert.False(Obj("Pen").GetComponent<Renderer>().enabled);

            // 按住一秒以上，松开后在确认框中确定
            Move(Obj("Press").position); Press(true);
            // 1.2 s of holding exceeds the one-second threshold.
            Engine.StepSeconds(1.2f);
            Press(false);
            // The long press ends in a confirm dialog, and OK completes the step.
            Click("[BaseManager]/CanvasesManager/DesktopCanvas/MsgWin/MsgPanel/OkBtn");
            Engine.StepSeconds(0.7f);
            Assert.True(Datum<TaskBoolDatum>("Pressed").value);
            // A positive endTime shows the step's end was recorded.
            Assert.True(Step("Press").srcOpStep.endTime > 0);

            // 转角度：从表盘上方顺时针拖到右方，转 90° → 10
            Move(new Vector3(1, 0.3f, 0)); Press(true);
            // Six moves of 15° go from 15 to 90. 90° on the 0–90 dial maps to 10 on the datum's
            // 0–10 range.
            for (int a = 15; a <= 90; a += 15) Move(new Vector3(1 + 0.3f * Mathf.Sin(a * Mathf.Deg2Rad), 0.3f * Mathf.Cos(a * Mathf.Deg2Rad), 0));
            Press(false);
            Engine.StepSeconds(0.7f);
            Assert.Equal(10f, Datum<TaskFloatDatum>("Angle").value, 1);
            Assert.Equal(90f, Obj("Needle").localEulerAngles.z, 1);

            // 滑位置：向右滑 0.5 → 5
            Move(Obj("Slide").position); Press(true);
            // Moves 0.5 to the right of the slide's start, which gives 5 at 10 per world unit. The
            // marker moves to x = 0.5, the same 1/10 ratio as Position 2 giving 0.2.
            Move(new Vector3(2.75f, 0, 0)); Move(new Vector3(3f, 0, 0));
            Press(false);
            Engine.StepSeconds(0.7f);
            Assert.Equal(5f, Datum<TaskFloatDatum>("Position").value, 1);
            Assert.Equal(0.5f, Obj("Marker").localPosition.x, 2);

            // 拖到目标位置
            Move(Obj("Plug").position); Press(true);
            // Detours through (5, 0, 0), then stops 0.25 in front of the socket on z, over 5
            // frames.
            Move(new Vector3(5, 0, 0)); Move(Obj("Socket").position + new Vector3(0, 0, -0.25f), 5);
            Press(false);
            Engine.StepSeconds(0.7f);
            // The plug ends up as a child of Socket, at the socket's position.
            Assert.Equal(Obj("Socket").position, Obj("Socket/Plug").position);
            Assert.True(Datum<TaskBoolDatum>("Plugged").value);

            // 抓取：点工具拿起，移到放置处点击放下
            ClickObject("Kinds/Scene/Tool");
            Engine.StepSeconds(0.5f);
            // The picked-up tool follows the mouse to a point 0.25 in front of the holder; a click
            // there puts it down.
            Move(Obj("Holder").position + new Vector3(0, 0, -0.25f), 5);
            Press(true); Press(false);
            Engine.StepSeconds(0.7f);
            Assert.True(Datum<TaskBoolDatum>("Held").value);
            Assert.Equal(Obj("Holder").position, Obj("Holder/Tool").position);
            // Five UI steps plus eight 3D steps give 13.
            Assert.Equal(13, Src.HaveFinishedStepsCount);
        }
    
        /// <summary>
        /// Each auto-execute finishes one 3D step for zero points while the count goes from 6 to
        /// 13. The scene and datums are left in the finished state. Angle and position are only
        /// checked within a range.
        /// </summary>
        [Fact]
        public void AutoExecuteRunsEachThreeDTriggerKindToTheEndOfItsStepForNoPoints()
        {
            SkipTo(0);
            string[] steps = { "Select", "Switch", "Path", "Press", "Angle", "Position", "Target", "Grab" };
            for (int i = 0; i < steps.Length; i++)
            {
                Click(Viewer + "/FunctionBtns/AutoExecuteBtn", 5);
                Until(() => Src.HaveFinishedStepsCount == 6 + i);
                Assert.Equal(0f, Step(steps[i]).percentScoreOfStepPercent);
            }
            Assert.True(Obj("Knob").Find("On").gameObject.activeSelf);
            Assert.Equal(Obj("Socket").position, Obj("Socket/Plug").position);
            Assert.Equal(Obj("Holder").position, Obj("Tool").position);
            Assert.Equal(new[] { true, true, true, true, true }, new[] { "Picked", "KnobOn", "Pressed", "Plugged", "Held" }.Select(d => Datum<TaskBoolDatum>(d).value).ToArray());
            Assert.InRange(Datum<TaskFloatDatum>("Angle").value, 9f, 10f);
            Assert.InRange(Datum<TaskFloatDatum>("Position").value, 4f, 6f);
        }

        [Fact]
        public void AShortPressConfirmedInTheDialogCostsTheStepAndIsCorrected()
        {
            // SkipTo(3) auto-finishes Select, Switch and Path, so Press is current.
            SkipTo(3);
            Move(Obj("Press").position); Press(true);
            Engine.StepSeconds(0.3f);
            Press(false);
            // After a 0.3 s press the datum stays false until the dialog is confirmed.
            Assert.False(Datum<TaskBoolDatum>("Pressed").value);
            Click("[BaseManager]/CanvasesManager/DesktopCanvas/MsgWin/MsgPanel/OkBtn");
            Engine.StepSeconds(0.7f);
            Assert.Equal(0f, Step("Press").percentScoreOfStepPercent, 1);
            Assert.True(Datum<TaskBoolDatum>("Pressed").value);
        }

        [Fact]
        public void TurningPastTheAngleLimitThenBackTurnsBackAtOnce()
        {
            // SkipTo(4) leaves the Angle step current.
            SkipTo(4);
            // 顺时针转过 90° 的上限直到 180°，再往回转 45°：表盘立即回到 45° → 5
            Move(new Vector3(1, 0.3f, 0)); Press(true);
            TurnDial(15, 30, 45, 60, 75, 90, 105, 120, 135, 150, 165, 180);
            // The 90° limit holds the datum at 10 while the mouse keeps turning to 180.
            Assert.Equal(10f, Datum<TaskFloatDatum>("Angle").value, 1);
            TurnDial(165, 150, 135);
            // 4.5–5.5 allows for the 15° mouse steps.
            Assert.InRange(Datum<TaskFloatDatum>("Angle").value, 4.5f, 5.5f);
            Press(false);
        }

        [Fact]
        public void ASlideOnAScaledConstraintPlaneKeepsItsLimitsAndDatum()
        {
            string gtf = Path.Combine(flowDir, "Kinds.gtf");
            // Gives SlideQuad a scale of 2,2,1 and keeps its position at x = 2.5.
            File.WriteAllText(gtf, File.ReadAllText(gtf).Replace("<GameObject name=\"SlideQuad\"><Transform position=\"2.5,0,0\"/>", "<GameObject name=\"SlideQuad\"><Transform position=\"2.5,0,0\" scale=\"2,2,1\"/>"));
            // SkipTo(5) leaves the Position step current.
            SkipTo(5);
            // 限位 0–1 按平面的世界长度计：向右滑 0.5 → 5，物体停在 x=3；再向右拖远也停在 1 → 10
            Move(Obj("Slide").position); Press(true);
            Move(new Vector3(2.75f, 0, 0)); Move(new Vector3(3f, 0, 0));
            Assert.Equal(5f, Datum<TaskFloatDatum>("Position").value, 1);
            Assert.Equal(3f, Obj("Slide").position.x, 2);
            Move(new Vector3(4.5f, 0, 0));
            Assert.Equal(10f, Datum<TaskFloatDatum>("Position").value, 1);
            Assert.Equal(3.5f, Obj("Slide").position.x, 2);
            // The slide is dragged back to x = 3 before release, and the step then scores the full
            // 1.
            Move(new Vector3(3f, 0, 0));
            Press(false);
            Engine.StepSeconds(0.7f);
            Assert.Equal(1f, Step("Position").percentScoreOfStepPercent);
        }

        [Fact]
        public void AnXAxisAngleDrivePastNinetyDegreesHoldsItsPose()
        {
            string gtf = Path.Combine(flowDir, "Kinds.gtf");
            // Switches the drive to the X axis with target range 0–180. Angle 7 then maps to 7/10
            // × 180 = 126° about X.
            File.WriteAllText(gtf, File.ReadAllText(gtf).Replace("<Field name=\"refAxis\" value=\"Z\"/><Field name=\"datumMinMax\" value=\"0,10\"/><Field name=\"targetMinMax\" value=\"0,90\"/>", "<Field name=\"refAxis\" value=\"X\"/><Field name=\"datumMinMax\" value=\"0,10\"/><Field name=\"targetMinMax\" value=\"0,180\"/>"));
            Open("Kinds.gtf");
            Datum<TaskFloatDatum>("Angle").SetValue("7");
            // Checked on two successive frames, so the pose must hold, not just be reached once.
            for (int i = 0; i < 2; i++)
            {
                Engine.Step();
                // Rotations are compared with Quaternion.Angle because an X rotation past 90°
                // reads back from localEulerAngles as another triple, for example 126,0,0 as
                // 54,180,180.
                Assert.True(Quaternion.Angle(Quaternion.Euler(126, 0, 0), Obj("Needle").localRotation) < 0.1f, Obj("Needle").localEulerAngles.ToString());
            }
        }
    }
}
