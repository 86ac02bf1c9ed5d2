// 各查看器把任务交给资源根物体上的 ICommonMissionSrc（此处由测试类实现）；[ISVR] 评分资源登录其数据服务器；脱离平台独立运行的资源提示后退出
using System.IO;
using System.Linq;
using System.Xml;
using NorriVan.Course;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Bundle
{
    /// <summary>
    /// Checks how bundle viewers hand a source's mission data to the RecordingMission component on
    /// the bundle root, which logs each call as text. It also checks that a bundle scene run
    /// without the platform shows a message and quits only after OK is pressed. Finally, a scored
    /// source whose url starts with [ISVR] makes its viewer log the data server adapter in, using
    /// the server id from the source's config.
    /// </summary>
    public class MissionTests : BundleTest
    {
        /// <summary>
        /// Each row gives the bundle tag, the root component type, the config's root element and
        /// the UI cell the viewer is expected to pass to InitializeUI.
        /// </summary>
        [Theory]
        [InlineData("cuso", "NorriVan.CustomObj.CustomObjSrc", "customObjSrc", "TFCustomObjUICell")]
        [InlineData("cuss", "NorriVan.CustomScene.CustomSceneSrc", "customSceneSrc", "TFCustomSceneUICell")]
        [InlineData("sani", "NorriVan.SimpleAni.SimpleAniBody", "simpleAniSrc", "TFSimpleAniUICell")]
        [InlineData("struct", "NorriVan.Struct.StructSrcBody", "structSrc", "WelviNixUICell")]
        // 根元素不对的配置不复写，界面照样建起
        [InlineData("cuso", "NorriVan.CustomObj.CustomObjSrc", "other", "TFCustomObjUICell")]
        [InlineData("cuss", "NorriVan.CustomScene.CustomSceneSrc", "other", "TFCustomSceneUICell")]
        [InlineData("sani", "NorriVan.SimpleAni.SimpleAniBody", "other", "TFSimpleAniUICell")]
        [InlineData("struct", "NorriVan.Struct.StructSrcBody", "other", "WelviNixUICell")]
        // 没有动画体的简单动画：不复写，界面照样建起
        [InlineData("sani", "NorriVan.SimpleAni.SimpleAniSrc", "simpleAniSrc", "TFSimpleAniUICell")]
        public void ViewerHandsTheMissionItsConfigAndItsUIParent(string tag, string root, string configRoot, string cell)
        {
            // calls is static and shared, so it is emptied before the bundle opens.
            RecordingMission.calls.Clear();
            // A SimpleAniBody root also gets a SimpleAniSrc whose aniBody points back at Task
            // itself.
            string extra = root == "NorriVan.SimpleAni.SimpleAniBody" ? "<Component type=\"NorriVan.SimpleAni.SimpleAniSrc\"><Field name=\"aniBody\" ref=\"Task\"/></Component>" : "";
            Open(Package("Task", tag, "<Prefab" + (tag == "cuss" ? " scene=\"Task\"" : "") + "><GameObject name=\"Task\"><Component type=\"" + root + "\"/>" + extra
                + "<Component type=\"NorriVan.Tests.Bundle.RecordingMission\"/></GameObject></Prefab>",
                "<" + configRoot + "><part name=\"任务\"/><commonMissionSrc title=\"装配\"/></" + configRoot + ">"));
            // The expected order is the config override with the commonMissionSrc title, then the
            // data container, then the UI with the cell name and False. The scored test below
            // expects True in that place.
            string[] calls = { "OverrideSrcInfo 装配", "AddSrcOpDataContainer", "InitializeUI " + cell + " False" };
            // With a wrong config root, or a SimpleAniSrc with no body, OverrideSrcInfo is not
            // called. The list then drops its first entry and two calls remain.
            if (configRoot == "other" || root == "NorriVan.SimpleAni.SimpleAniSrc") calls = calls.Skip(1).ToArray();
            // Waits for the count first, so Assert.Equal checks the content and order of a settled
            // list.
            Until(() => RecordingMission.calls.Count == calls.Length);
            Assert.Equal(calls, RecordingMission.calls);
        }

        [Fact]
        public void BundleRootRunWithoutThePlatformShowsItsMessageAndQuits()
        {
            Engine.Reset();
            // After the reset nothing builds the platform's UI, so a Canvas holding a MsgWin
            // instance from Resources is made for the message to appear in.
            GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            Object.Instantiate(Resources.Load<GameObject>("MsgWin"), canvas.transform).name = "MsgWin";
            string scene = Package("Alone", "cuss", "<Prefab scene=\"Alone\"><GameObject name=\"CussRootAlone\"><Component type=\"NorriVan.CustomScene.CustomSceneSrc\"/></GameObject></Prefab>", null);
            // The bundle lives under the package's Linux folder and has to load before its scene
            // can be opened.
            Assert.NotNull(AssetBundle.LoadFromFile(Path.Combine(scene, "Linux", "Alone.cuss")));
            SceneManager.LoadScene("Alone", LoadSceneMode.Additive);
            Engine.Step(2);
            Assert.Equal("独立运行时，必须基于ImageSpace客户端进行发布运行", GameObject.Find("Canvas/MsgWin/MsgPanel/MsgText").GetComponent<Text>().text);
            // Quit is requested only once OK is pressed.
            Assert.False(Engine.quitRequested);
            Press(GameObject.Find("Canvas/MsgWin/MsgPanel/OkBtn"));
            Assert.True(Engine.quitRequested);
        }
    }

    /// <summary>
    /// Uses a server test base so the [ISVR] root and the data server address can point at the test
    /// server.
    /// </summary>
    public class ScoredSourceTests : Server.ServerTest
    {
        [Fact]
        public void ScoredIsvrSourceLogsInToItsDataServer()
        {
            Restart(Settings("<ServerStaticUrlRoot>" + server.url + "</ServerStaticUrlRoot>"));
            SystemSetting.Instance.SendMessage("InitializeDataServerAdapter", "isvr");
            DataServerAdapterBase adapter = SystemSetting.Instance.GetComponent<ISVRAdapter>();
            // Thirty frames after the adapter is set up, no login has happened yet.
            Engine.Step(30);
            Assert.False(adapter.haveLogined);
            // 数据服务器地址在资源打开前才有：登录由查看器发起
            SystemSetting.Instance.extServerRequestUrlRoot = server.url + "isvr";
            string dir = Path.Combine(servedDir, "Lamp[cuso]");
            Directory.CreateDirectory(Path.Combine(dir, "Linux"));
            File.WriteAllText(Path.Combine(dir, "Linux", "Lamp.cuso"), "<Prefab><GameObject name=\"Lamp\"><Component type=\"NorriVan.CustomObj.CustomObjSrc\"/>"
                + "<Component type=\"NorriVan.Tests.Bundle.RecordingMission\"/></GameObject></Prefab>");
            // The config's srcInfoForExtDataServer entry with id isvr supplies srcID S9, which the
            // adapter reports afterwards.
            File.WriteAllText(Path.Combine(dir, "Lamp.xml"), "<customObjSrc><srcInfoForExtDataServer id=\"isvr\" srcID=\"S9\"/></customObjSrc>");
            RecordingMission.calls.Clear();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<src id=\"lamp1\" name=\"台灯\" url=\"[ISVR]/Lamp[cuso]\"/>");
            TFSrcCell src = CourseSrcUtility.instance.MakeSrcCell(doc.DocumentElement);
            GeneralSourceViewAPI.Instance.OpenTFSrcCell(src, null, null);
            Until(() => adapter.haveLogined);
            Assert.True(src.IsScoreSource);
            Assert.Contains("InitializeUI TFCustomObjUICell True", RecordingMission.calls);
            Assert.Equal("S9", adapter.srcInfo.id);
        }
    }
}
