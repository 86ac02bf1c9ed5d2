// 005 编辑器工具与各资源的编辑器路径：关于窗口、编辑模式、资源在编辑器中的预览与作者授权心跳；授权服务器一律拒绝
using System;
using System.IO;
using System.Linq;
using ISVREditor_Utility;
using NorriVan.Course;
using NorriVan.CustomObj;
using NorriVan.CustomScene;
using NorriVan.InterAni;
using NorriVan.Pano;
using NorriVan.SimpleAni;
using NorriVan.Struct;
using NorriVan.TaskFlow;
using StandIn;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Editor
{
    /// <summary>
    /// Drives the editor-side tools: the About window, the source-mode switches, and each viewer
    /// card's preview of a source opened in the editor. Preview and standalone sources send an
    /// author heartbeat to the licence host. A refusal stops play mode and logs an error dialog,
    /// which the cases detect by waiting for Engine.quitRequested and then reading logs and
    /// licence.received. Cases run inside the platform unless they call Engine.Reset first.
    /// </summary>
    public class EditorJobsTests : EditorTest
    {
        /// <summary>
        /// Request paths on the licence host, one for licensing and one for the heartbeat.
        /// </summary>
        private const string Authorize = "/editorauth/authorize", Heartbeat = "/editorauth/heartbeat";
        /// <summary>
        /// Activating this object is what starts the cards' previews in the cases below.
        /// </summary>
        private const string Cells = "[BaseManager]/CanvasesManager/DesktopCanvas/GeneralSourceView/SourceUICells";

        /// <summary>
        /// Counts every refusal line logged so far, not only those since the last request.
        /// </summary>
        private int Refusals => logs.Count(l => l.StartsWith("ImageSpace编辑插件未授权：授权主机拒绝（403）"));

        /// <summary>Asks the licence host again and waits for its (refusing) answer.</summary>
        private void Refused(Action ask)
        {
            int before = Asked(Authorize);
            ask();
            // Waits until at least one more authorize request has been made and the refusal lines
            // cover every new request. For example, with 2 requests before and 3 after, at least 1
            // refusal line has to be logged.
            Until(() => Asked(Authorize) > before && Refusals >= Asked(Authorize) - before);
        }

        [Fact]
        public void AboutMenuOpensIndexShowingRefusedLicenceAndReconnects()
        {
            // The menu item opens the index window titled as unlicensed, and the newest opened
            // window of that type is taken.
            Assert.True(EditorApplication.ExecuteMenuItem("ImageSpaceVR/关于"));
            EditorWindow window = EditorWindow.standInOpenWindows.Last(w => w is ISVREditorIndex);
            Assert.Equal("ImageSpaceVR-未授权", window.titleContent.text);

            // Types the host IP and presses the connect button, then waits for the refusal.
            Refused(() => { window.StandInType("127.0.0.1"); window.StandInClick("连接获得授权"); });
            Engine.Step();
            Assert.Contains("版权所有  示例科技", window.standInLines);
            Assert.Contains("公司官网  [www.vendor.example]", window.standInLines);
            Assert.Contains("授权主机IP：  <127.0.0.1>  [连接获得授权]", window.standInLines);
            // The typed IP is kept as the server IP even though the host refused, and the title
            // stays unlicensed.
            Assert.Equal("127.0.0.1", AuthorizationNetwork.serverIP);
            Assert.False(AuthorizationManager.authorInfo.Authorized);
            Assert.Equal("ImageSpaceVR-未授权", window.titleContent.text);
        }

        [Fact]
        public void RefusedLicenceKeepsEveryModeUnverifiedAndEditorModeReachesTheFirstCell()
        {
            Refused(AuthorizationManager.ReConnect);
            // After the refusal, no module is verified.
            Assert.All(AuthorizationManager.authorInfo.VerifiedModules, Assert.False);
            // 资源编辑场景：卡片在激活的 SourceUICells 下，SourceTypeManager 只看第一个卡片
            GameObject cells = Find(Cells);
            cells.SetActive(true);
            // The flag checked in each round belongs to the first card under the cells.
            BaseSourceUICell first = cells.transform.GetChild(0).GetComponent<BaseSourceUICell>();
            // Each entry pairs a card type with its mode setter and its mode test.
            var modes = new (string cell, Action set, Func<bool> judge)[] {
                ("WelviNixUICell", SourceTypeManager.SetAsStructMode, SourceTypeManager.JudgeIsStructMode),
                ("TFInterAniUICell", SourceTypeManager.SetAsInterAniMode, SourceTypeManager.JudgeIsInterAniMode),
                ("TFSimpleAniUICell", SourceTypeManager.SetAsSimpleAnimaMode, SourceTypeManager.JudgeIsSimpleAnimaMode),
                ("TFGeneralTaskFlowUICell", SourceTypeManager.SetAsTaskFlowMode, SourceTypeManager.JudgeIsTaskFlowMode),
                ("TFCustomObjUICell", SourceTypeManager.SetAsCustomObjMode, SourceTypeManager.JudgeIsCustomObjMode),
                ("TFCustomSceneUICell", SourceTypeManager.SetAsCustomSceneMode, SourceTypeManager.JudgeIsCustomSceneMode),
                ("TFKMapUICell", SourceTypeManager.SetAsKMapMode, SourceTypeManager.JudgeIsKMapMode) };
            for (int i = 0; i < modes.Length; i++)
            {
                // 存下的值指向该模式，未授权时仍不算该模式；设置时存入 None
                PlayerPrefs.SetInt("curSourceType", i + 1);
                Assert.False(modes[i].judge());
                // The first card enters editor mode when its type matches the mode and stays in it
                // for the later rounds. The expectation therefore also holds once isEditorMode is
                // already true.
                Assert.Equal(first.GetType().Name == modes[i].cell || first.isEditorMode, SetAndRead(modes[i].set, first));
                Assert.Equal(SourceType.None, SourceTypeManager.curSourceType);
                Assert.Equal(0, PlayerPrefs.GetInt("curSourceType", -1));
            }
            // The first card ends the loop in editor mode.
            Assert.True(first.isEditorMode);
            PlayerPrefs.SetInt("curSourceType", (int)SourceType.Struct);
            // InitializeMode also clears a stored Struct value to 0 while unlicensed.
            SourceTypeManager.InitializeMode();
            Assert.Equal(0, PlayerPrefs.GetInt("curSourceType", -1));
        }

        private static bool SetAndRead(Action set, BaseSourceUICell cell) { set(); return cell.isEditorMode; }

        [Fact]
        public void ModeSettersWithoutAnActiveCellTakeTheNullPath()
        {
            // 平台的启动场景中 SourceUICells 未激活：找不到卡片
            SourceTypeManager.SetAsInterAniMode();
            // Both setters run while the cards are inactive, and each logs that its card was not
            // found. No card, inactive ones included, enters editor mode.
            SourceTypeManager.SetAsTaskFlowMode();
            Assert.Contains("没有找到uiCellGO", logs);
            Assert.Contains("没有找到TFGeneralTaskFlowUICell物体", logs);
            Assert.All(Find(Cells).GetComponentsInChildren<BaseSourceUICell>(true), c => Assert.False(c.isEditorMode));
        }

        [Fact]
        public void StructPreviewInEditorShowsTheModelAndRefusedHeartbeatStopsPlay()
        {
            GameObject model = new GameObject("Engine");
            GameObject cover = new GameObject("Cover");
            cover.transform.SetParent(model.transform);
            cover.AddComponent<PartBody>().actorName = "盖";
            StructSrcBody body = model.AddComponent<StructSrcBody>();
            GameObject cells = Find(Cells);
            WelviNixUICell cell = cells.transform.Find("WelviNixUICell").GetComponent<WelviNixUICell>();
            // The card previews this body once the cells are activated.
            cell.curStructSrc = body;
            cells.SetActive(true);

            // Quit is requested when the refused heartbeat stops play, and a few more frames let
            // the dialog and the preview settle.
            Until(() => Engine.quitRequested);
            Engine.Step(3);
            // Exactly one heartbeat is sent, and its body is marked tag=struct.
            Assert.Equal(1, Asked(Heartbeat));
            Assert.Contains("tag=struct", licence.received.Last().Text);
            Assert.Contains(logs, l => l.StartsWith("Dialog \"错误\": 授权检测失败: 编辑插件未获授权（403）"));
            // The root row of the struct viewer is labelled Root Part.
            Assert.Equal("Root Part", cell.transform.Find("StructViewer/RootPart/NameText").GetComponent<Text>().text);
        }

        [Fact]
        public void EachCellPreviewsItsSourceAndTheInterAniHeartbeatStopsPlayWhenRefused()
        {
            // 作者在编辑器中打开的资源场景（场景包 Demo/Demoscene 成为当前场景），各卡片的 cur… 字段指向其中的资源
            string dir = Path.Combine(persistentDir, "Demo"), scene = Path.Combine(dir, "Demoscene.xml");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Lamp.cusoinfo"), "<customObjSrc><srcInfoForExtDataServer id=\"isvr\" srcID=\"L1\"/></customObjSrc>");
            const string A = "<Component type=\"UnityEngine.BoxCollider\"/><Component type=\"GeneralCtrller.";
            File.WriteAllText(scene, "<Prefab scene=\"Demo/Demoscene\">"
                + "<GameObject name=\"Lamp\"><Component type=\"NorriVan.CustomObj.CustomObjSrc\"/><GameObject name=\"Switch\">" + A + "GeneralEventActor\"><Field name=\"actorName\" value=\"关灯\"/></Component></GameObject></GameObject>"
                + "<GameObject name=\"CussRootHall\"><Component type=\"NorriVan.CustomScene.CustomSceneSrc\"/><GameObject name=\"Door\">" + A + "GeneralSourceActor\"><Field name=\"actorName\" value=\"去展室\"/></Component></GameObject></GameObject>"
                + "<GameObject name=\"Gear\"><Component type=\"UnityEngine.Playables.PlayableDirector\"><Field name=\"m_Duration\" value=\"4\"/></Component><Component type=\"NorriVan.SimpleAni.SimplePlayableDirectorBody\"><Field name=\"playableDirector\" ref=\"Gear\"/>"
                + "<Field name=\"aniSections\"><Item><Field name=\"aniStateName\" value=\"0-1\"/></Item><Item><Field name=\"aniStateName\" value=\"1-4\"/></Item></Field></Component><Component type=\"NorriVan.SimpleAni.SimpleAniSrc\"><Field name=\"aniBody\" ref=\"Gear\"/></Component></GameObject>"
                + "<GameObject name=\"Task\"><Component type=\"NorriVan.InterAni.InterAniSrcBody\"><Field name=\"interAniGroups\"><Item ref=\"Task/G\"/></Field></Component><GameObject name=\"G\"><Component type=\"NorriVan.InterAni.InterAniPartGroupBody\"><Field name=\"grpName\" value=\"拆卸\"/><Field name=\"interAnis\"><Item ref=\"Task/G/S\"/></Field></Component>"
                + "<GameObject name=\"S\"><Component type=\"NorriVan.InterAni.InterAniPartBody\"><Field name=\"aniName\" value=\"掀开盖子\"/><Field name=\"aniUnit\"/></Component></GameObject></GameObject></GameObject>"
                + "<GameObject name=\"Tours\"><GameObject name=\"Tour\"><Component type=\"NorriVan.Pano.PanoSrcMono\"/><GameObject name=\"G\"><Component type=\"NorriVan.Pano.PanoGroupMono\"/><GameObject name=\"N\"><Component type=\"NorriVan.Pano.PanoNodeMono\"><Field name=\"nodeName\" value=\"门厅\"/></Component></GameObject></GameObject></GameObject></GameObject>"
                + "<GameObject name=\"Lesson\"><Component type=\"NorriVan.TaskFlow.TaskFlowSrc\"/><GameObject name=\"TaskGroupContent\"><GameObject name=\"G\"><Component type=\"NorriVan.TaskFlow.TFTaskGroup\"><Field name=\"nameOfTaskGroup\" value=\"接线\"/></Component>"
                + "<GameObject name=\"T\"><Component type=\"NorriVan.TaskFlow.TFTask\"><Field name=\"nameOfTask\" value=\"接通电源\"/></Component></GameObject></GameObject></GameObject></GameObject></Prefab>");
            // The scene is loaded from the package as a bundle, which is then unloaded with false
            // so the objects already loaded stay in place.
            AssetBundle bundle = AssetBundle.LoadFromFile(scene);
            SceneManager.LoadScene("Demo/Demoscene");
            bundle.Unload(false);
            GameObject cells = Find(Cells);
            // Finds a card component anywhere below the cells, inactive ones included.
            T Cell<T>() where T : Component => cells.GetComponentInChildren<T>(true);
            // These fields are set before the cells are activated, because activation starts the
            // previews.
            Cell<TFCustomObjUICell>().curCustomObjXMLUrl = Path.Combine(dir, "Lamp.cusoinfo");
            Cell<TFCustomObjUICell>().curCustomObjSrc = GameObject.Find("Lamp").GetComponent<CustomObjSrc>();
            Cell<TFCustomSceneUICell>().curCustomSceneSrc = GameObject.Find("CussRootHall").GetComponent<CustomSceneSrc>();
            Cell<TFSimpleAniUICell>().curSimpleAniSrc = GameObject.Find("Gear").GetComponent<SimpleAniSrc>();
            Cell<TFInterAniUICell>().curInterAniGameObject = GameObject.Find("Task");
            Cell<TFPanoUICell>().curPanoSrcMono = GameObject.Find("Tours/Tour").GetComponent<PanoSrcMono>();
            Cell<TFGeneralTaskFlowUICell>().curTaskFlowSrc = GameObject.Find("Lesson").GetComponent<TaskFlowSrc>();
            cells.SetActive(true);

            Until(() => Engine.quitRequested);
            Engine.Step(5);
            // True when any text under the card, inactive ones included, reads the given string.
            bool Shows<T>(string text) where T : Component => Cell<T>().GetComponentsInChildren<Text>(true).Any(t => t.text == text);
            Assert.True(Shows<TFCustomObjUICell>("关灯"));
            Assert.True(Cell<CustomObjViewer>().HaveExtDataServerInfo("isvr"));   // 预览读了 .cusoinfo
            Assert.True(Shows<TFCustomSceneUICell>("去展室"));
            // The two aniSections items, 0-1 and 1-4, give two section rows.
            Assert.Equal(2, Cell<TFSimpleAniUICell>().transform.Find("SimpleAniViewer/Sections").childCount);
            Assert.True(Shows<TFInterAniUICell>("拆卸") && Shows<TFInterAniUICell>("掀开盖子"));
            Assert.True(Shows<TFPanoUICell>("门厅"));
            // The pano viewer resolves its source file to Demo/Demo.pano under the data path.
            Assert.Equal(Path.Combine(Application.dataPath, "Demo/Demo.pano"), PanoUtility.panoSrcPath);
            Assert.True(Shows<TFGeneralTaskFlowUICell>("接线") && Shows<TFGeneralTaskFlowUICell>("接通电源"));
            // 根物体上的交互动画发出作者心跳（平台中的自定义场景与任务流不发），被拒绝即停止播放并弹出对话框
            Assert.Contains("tag=iani", licence.received.Single().Text);
            // The refusal also logs an error dialog naming the 403 refusal.
            Assert.Contains(logs, l => l.StartsWith("Dialog \"错误\": 授权检测失败: 编辑插件未获授权（403）"));
        }

        [Fact]
        public void AFreeStandingSceneWhoseSourceIsNotPickedStillFinishesItsPreview()
        {
            // 两个场景源都不以 CussRoot 开头：取不到场景源，预览照样建完界面，不抛异常
            string dir = Path.Combine(persistentDir, "Two"), scene = Path.Combine(dir, "Twoscene.xml");
            Directory.CreateDirectory(dir);
            // Two scene sources sit in one scene, and the card is pointed at Hall directly.
            File.WriteAllText(scene, "<Prefab scene=\"Two/Twoscene\"><GameObject name=\"Hall\"><Component type=\"NorriVan.CustomScene.CustomSceneSrc\"/></GameObject>"
                + "<GameObject name=\"Room\"><Component type=\"NorriVan.CustomScene.CustomSceneSrc\"/></GameObject></Prefab>");
            AssetBundle bundle = AssetBundle.LoadFromFile(scene);
            SceneManager.LoadScene("Two/Twoscene");
            bundle.Unload(false);
            GameObject cells = Find(Cells);
            cells.GetComponentInChildren<TFCustomSceneUICell>(true).curCustomSceneSrc = GameObject.Find("Hall").GetComponent<CustomSceneSrc>();
            cells.SetActive(true);
            Engine.Step(5);
            // The case passes when no NullReferenceException is logged during the five frames.
            Assert.DoesNotContain(logs, l => l.StartsWith("System.NullReferenceException"));
        }

        /// <summary>
        /// Each source type, added on its own after a reset, is expected to report the given tag;
        /// PanoSrcMono reports cuso.
        /// </summary>
        [Theory]
        [InlineData("NorriVan.CustomScene.CustomSceneSrc", "cuss")]
        [InlineData("NorriVan.Pano.PanoTriggerSrc", "pano")]
        [InlineData("NorriVan.Pano.PanoSrcMono", "cuso")]
        [InlineData("NorriVan.TaskFlow.TaskFlowSrc", "gtf")]
        public void StandaloneSourceInEditorSendsItsHeartbeatAndStopsPlayWhenRefused(string type, string tag)
        {
            // 资源场景独立运行：没有平台的启动场景（SystemSetting）
            Engine.Reset();
            // FindType resolves the type name from the row, and adding the component alone is
            // enough to start the heartbeat.
            new GameObject("Src").AddComponent(PrefabReader.FindType(type));
            Until(() => Engine.quitRequested);
            Assert.Contains("tag=" + tag, licence.received.Single().Text);
            Assert.Contains(logs, l => l.StartsWith("Dialog \"错误\": 授权检测失败:"));
        }

        [Fact]
        public void InsideThePlatformOrNestedSourcesSendNoHeartbeat()
        {
            // Without a reset the platform scene is present, so a top-level scene source sends no
            // heartbeat. The struct body is nested under Holder.
            new GameObject("Scene").AddComponent<NorriVan.CustomScene.CustomSceneSrc>();
            GameObject parent = new GameObject("Holder");
            GameObject model = new GameObject("Model");
            model.transform.SetParent(parent.transform);
            model.AddComponent<StructSrcBody>();
            // Thirty frames give any heartbeat time to be sent, yet none is asked for and play
            // continues.
            Engine.Step(30);
            Assert.Equal(0, Asked(Heartbeat));
            Assert.False(Engine.quitRequested);
        }
    }
}
