// 011 交互动画：从启动场景经 CourseSrcUtility 打开 .iani 资源包（测试数据在 Data/），步骤浏览器的翻步、动画单元、附加媒体与独立运行检查
using System.IO;
using System.Runtime.CompilerServices;
using NorriVan.Course;
using NorriVan.InterAni;
using StandIn;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.InterAniPano
{
    public class InterAniJobsTests : NorriVan.Tests.Course.CourseTest
    {
        /// <summary>
        /// Paths below are built on View, so every lookup goes through the course view that
        /// CourseTest provides.
        /// </summary>
        const string Cell = View + "/ActiveSrcList/TFInterAniUICell";
        const string Viewer = Cell + "/InterAniStepViewer";
        /// <summary>
        /// The children of Content/CtrlLine are the group rows in order; Open waits until there are
        /// two of them, one for each group of the test package.
        /// </summary>
        const string Lines = Viewer + "/Scroll View/Viewport/Content/CtrlLine";

        /// <summary>
        /// CallerFilePath is filled in at compile time with this source file's path, so Data
        /// resolves to the folder beside this file whatever the working directory is.
        /// </summary>
        static string SourceData([CallerFilePath] string file = "") => Path.Combine(Path.GetDirectoryName(file), "Data");

        /// <summary>Copies the test package (with its override XML) into the data folder and opens it as the platform does.</summary>
        private InterAniStepViewer Open(bool withXml = true)
        {
            // With withXml false only demo.xml is left out, so the package opens without its
            // override file; demo.iani and note.txt are always copied into dataDir.
            foreach (string f in new[] { "demo.iani", "demo.xml", "note.txt" })
                if (withXml || f != "demo.xml") File.Copy(Path.Combine(SourceData(), f), Path.Combine(dataDir, f));
            // Loading goes through CourseSrcUtility.GeneralLoad, the same entry the platform uses,
            // rather than instantiating the bundle directly.
            CourseSrcUtility.instance.GeneralLoad(Path.Combine(dataDir, "demo.iani"));
            // Find(Lines) is checked for null first because the row container exists only once the
            // package has been opened.
            Until(() => Find(Lines) != null && Find(Lines).transform.childCount == 2);
            Engine.Step(10);
            // Ten further frames are stepped after the two group rows appear, before the viewer
            // component is returned.
            return Find(Viewer).GetComponent<InterAniStepViewer>();
        }

        /// <summary>
        /// The package's body is instantiated as DemoInterAni(Clone), and every body path in these
        /// tests is relative to that root.
        /// </summary>
        static GameObject Body(string path) => Find("DemoInterAni(Clone)/" + path);
        /// <summary>Clicks a UI object that shares its name with siblings (rows made from one prefab).</summary>
        static void ClickObj(Transform t)
        {
            // The pointer click is executed on the exact object passed in, and one frame is then
            // stepped so the click's effects are visible to the next assertion.
            UnityEngine.EventSystems.ExecuteEvents.Execute(t.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            Engine.Step();
        }
        static Transform Group(int g) => Find(Lines).transform.GetChild(g);
        /// <summary>
        /// A step's UI row is reached through its body's InterAniPartBody.myRectTran, not through a
        /// UI path, since the step rows share one name.
        /// </summary>
        static Transform StepRow(string step) => Body("InterAniGroups/" + step).GetComponent<InterAniPartBody>().myRectTran;

        [Fact]
        public void OpeningAPackageAppliesTheOverrideXmlAndBuildsTheStepList()
        {
            Open();
            Assert.Equal("拆卸部件", Group(0).Find("GroupBtn/NameText").GetComponent<Text>().text);
            Assert.Equal("装配", Group(1).Find("GroupBtn/NameText").GetComponent<Text>().text);
            Assert.Equal("掀开盖子", StepRow("G1/S1").Find("NameText").GetComponent<Text>().text);
            // Step numbers are shown as group.step, so the second step of the first group reads
            // 1.2.
            Assert.Equal("1.2", StepRow("G1/S2").Find("NumText").GetComponent<Text>().text);
            Assert.Equal("open.mp4", Body("InterAniGroups/G1/S1").GetComponent<GeneralCtrller.ExtVideoContainer>().absoluteUrl);
            Assert.False(StepRow("G1/S1").gameObject.activeSelf);   // groups start folded
            Assert.Null(StepRow("G1/S2").Find("MediaBtn"));         // a step without media has no media button

            // none.iani is never copied into dataDir, so this source points at a missing file and
            // its load ends with a tip starting with 加载失败.
            TFInterAni none = new TFInterAni(Path.Combine(dataDir, "none.iani") + "|");
            GeneralSourceViewAPI.Instance.OpenTFSrcCell(none, null, null);
            Until(() => Tips.StartsWith("加载失败"));
            GeneralSourceViewAPI.Instance.OpenTFSrcCell(none, null, null);   // a course row opened again shows the failed card
            CourseSrcUtility.instance.GeneralLoad(Path.Combine(dataDir, "demo.iani"));   // another card takes the focus and hides it
            // The failed card is hidden by the later load, not removed, so it still counts among
            // the three children of ActiveSrcList.
            Assert.Equal(3, Find(View + "/ActiveSrcList").transform.childCount);
        }

        [Fact]
        public void StepsPlayTheirUnitsFireTheirEventsAndMoveTheCamera()
        {
            // The override XML is left out, so this test runs on the names and settings inside the
            // package itself.
            InterAniStepViewer viewer = Open(false);
            // At 0.4 s long, the clip has ended by the 0.7 s step below, which is when the exit
            // mark is expected.
            Body("InterAniGroups/G1/S1/Clip").GetComponent<Animation>().GetClip("open").length = 0.4f;   // the stand-in's clips have no curves to measure
            // The viewer starts before the first step (reset puts curNum at -1), so the first Next
            // enters step 0.
            Click(Viewer + "/NextBtn");
            Assert.Equal(0, viewer.curNum);
            Assert.True(Body("InterAniGroups/G1/S1/Clip").GetComponent<Animation>().IsPlaying("open"));
            Assert.True(Body("Bolt").activeSelf);
            Assert.False(Body("Cover").activeSelf);
            Assert.True(Body("EnterMark").activeSelf);
            Assert.True(StepRow("G1/S1").gameObject.activeSelf);
            Engine.StepSeconds(0.7f);
            Assert.True(Body("ExitMark").activeSelf);
            // The third argument of Assert.Equal is a precision in decimal places, so the slider
            // must read 1 to three places.
            Assert.Equal(1f, Group(0).GetComponentInChildren<Slider>().value, 3);
            // This makes 1 s after the step began, which is when the camera move is checked.
            Engine.StepSeconds(0.3f);
            Transform head = GeneralCtrller.CtrllerManager.instance.myCtrller.head.transform, cam1 = Body("InterAniGroups/G1/S1/Cam1").transform;
            Assert.True(Vector3.Distance(cam1.position, head.position) < 1f);   // the view moves to the step's preset camera (which the package's own placement also moved)
            Assert.True(Quaternion.Angle(cam1.rotation, head.rotation) < 0.5f);

            // The key is held for one frame and released for another, so PageDown acts as a single
            // Next, from step 0 to step 1.
            Input.PressKey(KeyCode.PageDown); Engine.Step(); Input.ReleaseKey(KeyCode.PageDown); Engine.Step();
            Assert.Equal(1, viewer.curNum);
            Assert.True(Body("InterAniGroups/G1/S2/Sparks").GetComponent<ParticleSystem>().isPlaying);
            // 2.1 s gives the wheel's motion time to bring it to (0,0,3).
            Engine.StepSeconds(2.1f);
            Assert.True(Vector3.Distance(new Vector3(0, 0, 3), Body("Wheel").transform.position) < 0.01f);

            // Next from the last step of the first group enters S3 of the second group.
            Click(Viewer + "/NextBtn");
            Assert.False(StepRow("G1/S1").gameObject.activeSelf);   // leaving a group folds it
            Assert.True(StepRow("G2/S3").gameObject.activeSelf);
            Engine.StepSeconds(1.2f);
            LineRenderer path = Body("InterAniGroups/G2/S3/Path").GetComponent<LineRenderer>();
            Assert.Equal(3, path.positionCount);
            Assert.True(Vector3.Distance(new Vector3(3, 1, 0), path.GetPosition(2)) < 0.01f);
            Assert.Equal(2, Body("InterAniGroups/G2/S3/Follow").GetComponent<LineRenderer>().positionCount);
            Assert.Equal(PlayState.Paused, Body("InterAniGroups/G2/S3/Timeline").GetComponent<PlayableDirector>().state);

            // PageUp goes back into the first group, so the second group's row is folded again
            // until its GroupBtn is clicked below.
            Input.PressKey(KeyCode.PageUp); Engine.Step(); Input.ReleaseKey(KeyCode.PageUp); Engine.Step();
            Assert.Equal(1, viewer.curNum);
            ClickObj(Group(1).Find("GroupBtn"));
            Assert.True(StepRow("G2/S3").gameObject.activeSelf);

            // 复位：当前步骤的单元都停下，离开事件不再触发
            Click(Viewer + "/PreBtn");
            // ExitMark is turned off before the reset, so finding it on afterwards would mean the
            // exit event fired again.
            Body("ExitMark").SetActive(false);
            Click(Viewer + "/ResetBtn");
            Engine.StepSeconds(1f);
            Assert.Equal(-1, viewer.curNum);
            Assert.False(Body("ExitMark").activeSelf);
        }

        [Fact]
        public void AStepsMediaButtonsOpenInThePlatformsMediaWindows()
        {
            // The XML is copied because the step's media, open.mp4 among them, are checked against
            // the override.
            Open();
            Click(Viewer + "/NextBtn");
            Transform row = StepRow("G1/S1");
            Assert.Equal("2", row.Find("MediaBtn/Text").GetComponent<Text>().text);
            // The button group holds one button for each medium of the step, in order: the text
            // first, then the video.
            Transform buttons = row.Find("SrcBtnsGrp(Clone)");
            ClickObj(buttons.GetChild(0));
            Assert.True(Shown(View + "/TextWin"));
            Assert.Equal("拆下盖子的说明", TextOf(View + "/TextWin/Scroll View/Text"));
            Click(View + "/TextWin/CloseBtn");
            ClickObj(buttons.GetChild(1));
            Assert.True(Shown(View + "/VideoWin"));
            Assert.EndsWith("open.mp4", Find(View + "/VideoWin").GetComponent<UnityEngine.Video.VideoPlayer>().url);
            // A second click on MediaBtn hides the button group again.
            ClickObj(row.Find("MediaBtn"));
            Assert.False(buttons.gameObject.activeSelf);
        }

        [Fact]
        public void OutsideThePlatformThePackageAsksToRunInsideItAndQuits()
        {
            File.Copy(Path.Combine(SourceData(), "demo.iani"), Path.Combine(dataDir, "demo.iani"));
            SystemSetting setting = SystemSetting.Instance;
            // With SystemSetting.Instance null while the bundle is instantiated, the package finds
            // no platform around it; the instance is restored before the assertions.
            SystemSetting.Instance = null;
            AssetBundle ab = AssetBundle.LoadFromFile(Path.Combine(dataDir, "demo.iani"));
            // The first GameObject in the bundle is instantiated directly, bypassing
            // CourseSrcUtility the way a standalone run would.
            Object.Instantiate(ab.LoadAllAssets<GameObject>()[0]);
            Engine.Step(2);
            SystemSetting.Instance = setting;
            Assert.True(Shown(Canvas + "/MsgWin/MsgPanel"));
            Assert.Contains("必须基于ImageSpace客户端", TextOf(Canvas + "/MsgWin/MsgPanel/MsgText"));
            // The quit request comes only from the message's OK button, not from showing the
            // message.
            Assert.False(Engine.quitRequested);
            Click(Canvas + "/MsgWin/MsgPanel/OkBtn");
            Assert.True(Engine.quitRequested);
        }
    }
}
