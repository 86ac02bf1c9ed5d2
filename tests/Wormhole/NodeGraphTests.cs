// 016 的数据虫洞图：提示词拼装、数值来源（随机数、当前时间、累计时间、时分秒）与把数值呈现到场景里的显示（Disp*）
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using Wormhole;
using Xunit;

namespace NorriVan.Tests.Wormhole
{
    public class NodeGraphTests : WormholeTest
    {
        /// <summary>One event wired to the same method of several targets.</summary>
        private static UnityEvent ToAll(string method, params UnityEngine.Object[] targets)
        {
            // Builds one UnityEvent with a persistent listener for the given method on each
            // target, so a single invocation passes the same value to every target.
            var e = new UnityEvent();
            foreach (var t in targets) e.AddPersistentListener(t, method, null);
            return e;
        }

        [Fact]
        public void PromptBuilderFillsItemsByIdAndIndexAndFeedsTheChat()
        {
            Sink once = NewSink("Once"), answer = NewSink("Answer");
            var chat = Node<WmhQStringToAStringByAli>(AIServer.ChatPath, c => c.drivingEventByLastDatum = To(answer, "Text"));
            var prompt = Node<WmhParamListToString>(null, p =>
            {
                // Each {{paramID}} placeholder in the template is filled from the ParamItem with
                // that id. A slot with no value yet stays empty.
                p.outStringForm = "参考答案「{{ref}}」，学生回答「{{answer}}」，请给出得分";
                p.paramItemList = new List<ParamItem> { new ParamItem { paramID = "ref" }, new ParamItem { paramID = "answer" } };
                p.drivingEventOnceByAnyDatum = To(once, "Text");
                p.drivingEventByLastDatum = To(chat, "StartTransData");
            });
            // Selects the item by id, so the next string fills answer. The once-event then shows
            // the text with ref still blank.
            prompt.SetActiveParamItem("answer");
            prompt.StartTransStringData("光合作用需要水");
            Assert.Equal(new[] { "参考答案「」，学生回答「光合作用需要水」，请给出得分" }, once.texts);
            // Selects item 0 (ref). Once both items are filled, the last-datum event passes the
            // text to the chat node, which is expected to score it 75.
            prompt.SetActiveParamItem(0);
            prompt.StartTransStringData("光合作用需要阳光");
            Until(() => answer.texts.Count == 1);
            Assert.StartsWith("得分：75；", answer.texts[0]);

            // 下一轮从空白开始：第一个空条目是 ref，EndTransData 用已有的值结束
            prompt.SetActiveParamItem();
            // An int datum is written into the template as its decimal text, here 3. The
            // once-event fires again for this new round.
            prompt.StartTransIntData(3);
            Assert.Equal("参考答案「3」，学生回答「」，请给出得分", once.texts.Last());
            // EndTransData sends the text with answer still empty. The reply scores 0 and reports
            // a difference of one character against ref "3".
            prompt.EndTransData();
            Until(() => answer.texts.Count == 2);
            Assert.Equal("得分：0；解析：回答「」与参考答案「3」相差1个字。", answer.texts[1]);
        }

        [Fact]
        public void NumberSourcesDriveTheirEvents()
        {
            Sink first = NewSink("First"), random = NewSink("Random");
            var rnd = Node<WmhRandomFloat>(null, r =>
            {
                // Range 2..3 with a 0.5 s interval. Over 1.2 s the test expects one first-value
                // event and two always-events, each within range.
                r.minValueInclusive = 2; r.maxValueInclusive = 3; r.interval = 0.5f;
                r.drivingEventByFirst = To(first, "Number"); r.drivingEventAlways = To(random, "Number");
            });
            rnd.StartTransData();
            Engine.StepSeconds(1.2f);
            Assert.InRange(first.numbers.Single(), 2f, 3f);
            Assert.Equal(2, random.numbers.Count);
            Assert.All(random.numbers, v => Assert.InRange(v, 2f, 3f));

            Sink clock = NewSink("Clock");
            // startAtBeginning makes the clock node emit after a single frame without
            // StartTransData. The hour goes to Whole and the seconds as a float go to Number.
            Node<WmhTimeNowToNumbers>(null, n => { n.startAtBeginning = true; n.drivingEventByHour = To(clock, "Whole"); n.drivingEventBySecondFloat = To(clock, "Number"); });
            Engine.Step();
            Assert.Equal(DateTime.Now.Hour, clock.ints.Last());
            Assert.InRange(clock.numbers.Last(), 0f, 59f);

            Sink total = NewSink("Total");
            var elapsed = Node<WmhTimeToTotalTime>(null, t => { t.drivingEventByTotalIntSeconds = To(total, "Whole"); t.drivingEventByTotalFloatSeconds = To(total, "Number"); });
            elapsed.StartTransData();
            Engine.StepSeconds(2.5f);
            // After 2.5 s the whole-seconds event carries 2, and the float total lies between 2.4
            // and 2.6 to allow for frame steps.
            Assert.Equal(2, total.ints.Last());
            Assert.InRange(total.numbers.Last(), 2.4f, 2.6f);

            Sink hms = NewSink("Hms");
            var split = Node<WmhTimeValueToNumbers>(null, t =>
            {
                t.drivingEventByHour = To(hms, "Whole"); t.drivingEventByMinute = To(hms, "Whole"); t.drivingEventBySecond = To(hms, "Whole");
                t.drivingEventByMinuteFloat = To(hms, "Number");
            });
            // 3725.8 s splits into 3600 (1 hour) + 120 (2 minutes) + 5.8 s. The whole events fire
            // in the order hour, minute, second, giving 1, 2, 5. The test expects the minute float
            // as 2.
            split.StartTransData(3725.8f);
            Assert.Equal(new[] { 1, 2, 5 }, hms.ints);
            Assert.Equal(new[] { 2f }, hms.numbers);
        }

        [Fact]
        public void DisplaysShowANumberInTheSceneAndResetRestoresIt()
        {
            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.name = "Mover";
            cube.transform.localScale = Vector3.one;
            // A fresh Standard material gives the cube a known starting colour. The test expects
            // Reset to set the colour to white.
            cube.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            Rigidbody body = cube.AddComponent<Rigidbody>();
            Light lamp = new GameObject("Lamp").AddComponent<Light>();
            lamp.intensity = 2;
            var shows = new GameObject("Shows");
            var color = shows.AddComponent<DispFloatToColor>();
            color.targetRenderers = new Renderer[] { cube.GetComponent<Renderer>() };
            color.gradient = new Gradient { colorKeys = new[] { new GradientColorKey(Color.black, 0), new GradientColorKey(Color.red, 1) } };
            var force = shows.AddComponent<DispFloatToForce>();
            force.targetRigidboy = body; force.floatToForceScale = 10; force.forceAxis = AxisXYZ.Y; force.forceMode = ForceMode.VelocityChange;
            var torque = shows.AddComponent<DispFloatToTorque>();
            torque.targetRigidboy = body; torque.floatToTorqueScale = 4; torque.torqueAxis = AxisXYZ.X; torque.forceMode = ForceMode.VelocityChange;
            shows.AddComponent<DispFloatToLightIntensity>().targetLight = lamp;
            var position = shows.AddComponent<DispFloatToLocalPosition>();
            // The position display finds its target by name, so the cube must already be named
            // Mover.
            position.targetTransformName = "Mover"; position.targetAxis = Axis.Y;
            var scale = shows.AddComponent<DispFloatToLocalScale>();
            scale.targetTransform = cube.transform; scale.targetAxis = Axis.XZ; scale.floatIsDelta = true;
            var angles = new GameObject("Turner").AddComponent<DispFloatToLocalEulerAngles>();
            // No target transform is set, and the test reads the rotation from the Turner object
            // itself.
            angles.targetAxis = Axis.Z;
            var all = ToAll("Show", color, force, torque, shows.GetComponent<DispFloatToLightIntensity>(), position, scale, angles);
            // Minimum and maximum are both 0.5, so the first-value event passes exactly 0.5 to
            // every display through the shared event.
            Node<WmhRandomFloat>(null, r => { r.minValueInclusive = r.maxValueInclusive = 0.5f; r.drivingEventByFirst = all; }).StartTransData();

            // The gradient runs from black at 0 to red at 1, so 0.5 gives (0.5, 0, 0, 1).
            Assert.Equal(new Color(0.5f, 0, 0, 1), cube.GetComponent<Renderer>().material.color);
            // 0.5 × 10 on Y as a velocity change gives (0, 5, 0). For torque, 0.5 × 4 on X gives
            // an angular velocity of (2, 0, 0).
            Assert.Equal(new Vector3(0, 5, 0), body.velocity);
            Assert.Equal(new Vector3(2, 0, 0), body.angularVelocity);
            Assert.Equal(0.5f, lamp.intensity);
            Assert.Equal(0.5f, cube.transform.localPosition.y);
            // floatIsDelta adds 0.5 to X and Z of the unit scale, giving 1.5, while Y stays 1.
            Assert.Equal(new Vector3(1.5f, 1, 1.5f), cube.transform.localScale);
            Assert.Equal(0.5f, angles.transform.localEulerAngles.z, 3);

            // Only these four displays are reset. The light returns to its earlier intensity of 2,
            // and the position and scale return to zero and one.
            foreach (DisplayBase d in new DisplayBase[] { color, shows.GetComponent<DispFloatToLightIntensity>(), position, scale }) d.Reset();
            Assert.Equal(Color.white, cube.GetComponent<Renderer>().material.color);
            Assert.Equal(2f, lamp.intensity);
            Assert.Equal(Vector3.zero, cube.transform.localPosition);
            Assert.Equal(Vector3.one, cube.transform.localScale);
        }

        [Fact]
        public void DisplaysDriveEventsAndTheTimeline()
        {
            Sink sink = NewSink();
            var shows = new GameObject("Shows");
            var delay = shows.AddComponent<DispFloatToDelayEvent>();
            delay.drivingEvent = To(sink, "Call");
            var seg = shows.AddComponent<DispFloatToSegEvent>();
            // Segments include their start and exclude their end. A value of 1 therefore falls
            // only in the second segment, which goes to Seg2.
            seg.segToEventsDictionary = new[]
            {
                new FloatSegEvent { dicKeyIncludeStart = 0, dicKeyExcludeEnd = 1, targetEvent = To(sink, "Call") },
                new FloatSegEvent { dicKeyIncludeStart = 1, dicKeyExcludeEnd = 2, targetEvent = To(NewSink("Seg2"), "Call") },
            };
            var dic = shows.AddComponent<DispIntToDicIntEvent>();
            Sink two = NewSink("Two");
            dic.intToEventsDictionary = new[] { new DicIntEvent { dicKey = 1, targetEvent = To(sink, "Call") }, new DicIntEvent { dicKey = 2, targetEvent = To(two, "Call") } };
            PlayableDirector director = new GameObject("Timeline").AddComponent<PlayableDirector>();
            director.duration = 3;
            var timeline = shows.AddComponent<DispFloatToTimeline>();
            // valueRatio scales the shown value into timeline time. For example, 0.5 × 4 = 2.0
            // seconds on a 3-second director.
            timeline.playableDirector = director; timeline.valueRatio = 4;
            // One frame lets the displays and the director start before any value is shown.
            Engine.Step();

            // 时分秒虫洞：小时（2）到整数事件显示，秒数（1）到区段事件，分钟（0.0）延时显示后触发、到时间线定位
            var split = Node<WmhTimeValueToNumbers>(null, t =>
            {
                t.drivingEventByHour = To(dic, "Show");
                t.drivingEventBySecondFloat = To(seg, "Show");
                t.drivingEventByMinuteFloat = ToAll("Show", delay, timeline);
            });
            // 7201 s is 2 hours, 0 minutes and 1 second. Hour 2 reaches dictionary key 2, second 1
            // reaches Seg2, and minute 0.0 goes to the delay and the timeline.
            split.StartTransData(7201);
            Assert.Equal(1, two.calls);
            Assert.Equal(1, GameObject.Find("Seg2").GetComponent<Sink>().calls);
            // Nothing has reached sink yet. Key 1 and segment 0..1 were not hit, and the delay has
            // not fired in this frame.
            Assert.Equal(0, sink.calls);
            Engine.Step(2);
            Assert.Equal(1, sink.calls);   // 0 秒的延时：下一帧触发
            Assert.Equal(0.0, director.time);

            timeline.Show(0.5f);
            Engine.Step(10);
            Assert.Equal(2.0, director.time, 3);   // 定位后停在该处

            timeline.SetTimeOfStarting(1);
            timeline.SetTimeOfEnding(1.5f);
            // Show with no value plays from the start time set above and pauses at the end time.
            // After one second the state is Paused with the time between 1.5 and 1.6.
            timeline.Show();
            Engine.StepSeconds(1f);
            Assert.Equal(PlayState.Paused, director.state);
            Assert.InRange(director.time, 1.5, 1.6);
        }
    }
}
