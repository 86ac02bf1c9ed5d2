// 007 的拖动类步骤（平面内滑动、沿路径拖动、拖到目标位置）用真实的鼠标拖动完成，及其拒绝路径；路径步骤的自动执行沿路径碰撞体走；
// 填空窗口的按住说话按钮（按下录音、松开上传识别、移出取消）
using System.Linq;
using GeneralCtrller;
using NorriVan.CommonStep;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Wormhole;
using Xunit;

namespace NorriVan.Tests.Mission
{
    public class DragAndVoiceButtonTests : MissionTest
    {
        /// <summary>
        /// Steps live under Ops and are looked up by their name.
        /// </summary>
        private CommonStepBase Kind(string name) => Step<CommonStepBase>("Ops/" + name);
        /// <summary>
        /// Projects a world point through the controller head's main camera to screen coordinates
        /// for the mouse.
        /// </summary>
        private static Vector3 Screen(Vector3 world) => CtrllerManager.instance.myCtrller.head.myMainCam.WorldToScreenPoint(world);

        /// <summary>Mouse to the object, press, move through the world points (a few frames each), release.</summary>
        private static void Drag(Transform from, params Vector3[] through)
        {
            Input.SetMousePosition(Screen(from.position)); Engine.Step();
            Input.PressMouse(0); Engine.Step();
            foreach (Vector3 p in through)
            {
                // 30 frames at each point give the drag time to register before the next move.
                Input.SetMousePosition(Screen(p)); Engine.Step(30);
            }
            Input.ReleaseMouse(0); Engine.Step();
        }

        [Fact]
        public void SlidePathAndTargetStepsFinishByMouseDragsAndRefuseWrongDrops()
        {
            OpenMission("Drag");
            StartMission();
            Transform plane = Part("Scene/SlidePlane");

            // 平面内滑动：拖到 0.25（数据 25，不在正确区间）要求确认，取消可重调；再拖到 0.75，数据正确自动完成
            Drag(Part("Scene/Slider"), plane.TransformPoint(new Vector3(0.27f, 0, 0)));
            // The drop point is local x 0.27, and the datum reads 25; the second drag lands at
            // local 0.75 and reads 75, so the datum is 100 times the slider's local x.
            Assert.Equal(25f, Part("Data/Flow").GetComponent<CommonFloatDatum>().value, 2);
            // Cancelling the confirm dialog leaves the step open, so the slider can be dragged
            // again.
            Press(Object.FindObjectOfType<MsgWinManager>().cancelBtn.gameObject);
            Drag(Part("Scene/Slider"), plane.TransformPoint(new Vector3(0.77f, 0, 0)));
            Respond();
            Assert.Equal(0.75f, plane.InverseTransformPoint(Part("Scene/Slider").position).x, 3);
            Assert.Equal(75f, Part("Data/Flow").GetComponent<CommonFloatDatum>().value, 2);
            Assert.True(Kind("Slide").IsFinished);
            Assert.Equal(Kind("Slide").GetFullScoreOfStep, Kind("Slide").GetScore);

            // 沿路径拖动：只掠过 A 就在 B 上松开，扣一半并回原位；依次掠过 A、B、C 并在末端 C 上松开，完成并隐藏
            Transform pen = Part("Scene/Pen");
            Vector3 penStart = pen.position;
            // The drag passes A and stops on B without reaching C, so the pen returns to where it
            // started and the step stays open.
            Drag(pen, Part("Scene/PathA").position, Part("Scene/PathB").position);
            Assert.Equal(penStart, pen.position);
            Assert.False(Kind("Trace").IsFinished);
            Drag(pen, Part("Scene/PathA").position, Part("Scene/PathB").position, Part("Scene/PathC").position);
            Respond();
            Assert.True(Kind("Trace").IsFinished);
            Assert.False(pen.GetComponent<Collider>().enabled);
            Assert.True(Part("Data/Traced").GetComponent<CommonBoolDatum>().value);
            Assert.Equal(Kind("Trace").GetFullScoreOfStep / 2, Kind("Trace").GetScore, 1);

            // 拖到目标：放到干扰位置被拒回原位；放到目标位置吸附并挂到其下；另一物体放到已占用的位置被拒，放到空位完成
            Transform flask = Part("Scene/Flask"), tube = Part("Scene/Tube");
            Vector3 flaskStart = flask.position;
            // The sink is a wrong spot, so the flask returns to where it started.
            Drag(flask, Part("Scene/Sink").position);
            Assert.Equal(flaskStart, flask.position);
            Assert.False(Kind("Place").IsFinished);
            // The flask is dropped on Rack1, which becomes its parent below.
            Drag(flask, Part("Scene/Rack1").position);
            Respond();
            Assert.Equal(Part("Scene/Rack1"), flask.parent);
            Assert.True(Kind("Place").IsFinished);
            Assert.True(Part("Data/Placed").GetComponent<CommonBoolDatum>().value);
            Vector3 tubeStart = tube.position;
            // Rack1 now holds the flask, so the tube is refused with the occupied tip and goes
            // back.
            Drag(tube, Part("Scene/Rack1").position);
            Assert.Equal("此位置已经被占用", Tips);
            Assert.Equal(tubeStart, tube.position);
            Drag(tube, Part("Scene/Rack2").position);
            Respond();
            // On Rack2 the tube takes the rack's exact position, not the point where it was
            // dropped.
            Assert.Equal(Part("Scene/Rack2").position, tube.position);
            Assert.True(Kind("Fill").IsFinished);
            Assert.Equal(Kind("Fill").GetFullScoreOfStep, Kind("Fill").GetScore);

            // 路径步骤的自动执行（步骤页的自动按钮）：探头依次走到路径碰撞体 A、B、C，不得分
            Press(GameObject.Find("CommonMissionBtn(Clone)"));
            Engine.StepSeconds(0.4f);
            Press("Tabs/StepsTab");
            // The auto button of Step2 in Group0 runs the Probe step; Ok confirms the prompt that
            // follows.
            Press("StepsView/Content/Group0/Step2/StatusPanels/AutoBtn");
            Ok();
            Transform probe = Part("Scene/Probe");
            // The probe's position is recorded each frame for 100 frames; each of A, B and C must
            // be reached within 0.001.
            Vector3[] walked = Enumerable.Range(0, 100).Select(_ => { Engine.Step(); return probe.position; }).ToArray();
            Assert.All(new[] { "PathA", "PathB", "PathC" }, p => Assert.Contains(walked, w => Vector3.Distance(w, Part("Scene/" + p).position) < 0.001f));
            Assert.True(Kind("Probe").IsFinished);
            // A step run by the auto button scores nothing.
            Assert.Equal(0f, Kind("Probe").GetScore);
        }

        [Fact]
        public void HoldToTalkButtonFillsTheTextInputAndMovingOffCancelsTheRecording()
        {
            using AIServer ai = AIServer.Start();
            SystemSetting.Instance.serverStaticUrlRoot = server.url;
            Find("[BaseManager]/SoundManager").GetComponent<WmhAudioFileUrlToStringByAliSenseVoice>().SetAuthInfo(ai.Config(AIServer.AsrPath));
            OpenMission("Drag");
            StartMission();
            // Clicking the form opens the fill-in window; the 0.4 s step lets it appear before its
            // button is looked up.
            ClickAt(Part("Scene/Form"));
            Engine.StepSeconds(0.4f);
            Transform form = Object.FindObjectOfType<CommonInputFieldTrigger>().transform;
            Transform voice = form.Find("Items").GetChild(0).Find("Panel/VoiceBtn");
            // A null camera is what RectTransformUtility takes for a screen-space overlay canvas.
            Vector3 onButton = RectTransformUtility.WorldToScreenPoint(null, voice.position);

            // 按下开始录音，按住时移出按钮即取消：录音停止（录到的一段仍上传识别）
            Input.SetMousePosition(onButton); Engine.Step();
            Input.PressMouse(0); Engine.Step();
            Assert.True(Microphone.IsRecording(null));
            // Moving 200 pixels right leaves the button while the mouse is still held down.
            Input.SetMousePosition(onButton + new Vector3(200, 0, 0)); Engine.Step();
            Assert.False(Microphone.IsRecording(null));
            Input.ReleaseMouse(0); Engine.Step();
            Until(() => ai.received.Count == 1);

            // 按住说话 1.5 秒后在按钮上松开：录音上传到资源服务器、识别出的文本填入输入框；确定后写入数据
            Microphone.StandInFeed(AIVoice.Speak("溶液呈蓝色", 16000));
            Input.SetMousePosition(onButton); Engine.Step();
            Input.PressMouse(0); Engine.StepSeconds(1.5f);
            Input.ReleaseMouse(0); Engine.Step();
            InputField field = form.GetComponentInChildren<InputField>();
            Until(() => field.text == "溶液呈蓝色");
            // The cancelled clip and this one are both counted, so two requests in all.
            Assert.Equal(2, ai.received.Count);
            // The text reaches the datum only after the confirm button is pressed.
            Press(form.Find("Bottom/ConfirmBtn").gameObject);
            Respond();
            Assert.Equal("溶液呈蓝色", Part("Data/Said").GetComponent<CommonStringDatum>().value);
            Assert.True(Kind("Note").IsFinished);
        }
    }
}
