// 005 编辑器工具与各资源的编辑器路径：关于窗口、编辑模式、资源在编辑器中的预览与作者授权心跳；授权服务器一律拒绝
using System;
using System.Linq;
using ISVREditor_Utility;
using NorriVan.Course;
using NorriVan.Struct;
using StandIn;
using UnityEditor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Editor
{
    public class EditorJobsTests : EditorTest
    {
        private const string Authorize = "/editorauth/authorize", Heartbeat = "/editorauth/heartbeat";
        private const string Cells = "[BaseManager]/CanvasesManager/DesktopCanvas/GeneralSourceView/SourceUICells";

        private int Refusals => logs.Count(l => l.StartsWith("ImageSpace编辑插件未授权：授权主机拒绝（403）"));

        /// <summary>Asks the licence host again and waits for its (refusing) answer.</summary>
        private void Refused(Action ask)
        {
            int before = Asked(Authorize);
            ask();
            Until(() => Asked(Authorize) > before && Refusals >= Asked(Authorize) - before);
        }

        [Fact]
        public void AboutMenuOpensIndexShowingRefusedLicenceAndReconnects()
        {
            Assert.True(EditorApplication.ExecuteMenuItem("ImageSpaceVR/关于"));
            EditorWindow window = EditorWindow.standInOpenWindows.Last(w => w is ISVREditorIndex);
            Assert.Equal("ImageSpaceVR-未授权", window.titleContent.text);

            Refused(() => { window.StandInType("127.0.0.1"); window.StandInClick("连接获得授权"); });
            Engine.Step();
            Assert.Contains("版权所有  示例科技", window.standInLines);
            Assert.Contains("公司官网  [www.vendor.example]", window.standInLines);
            Assert.Contains("授权主机IP：  <127.0.0.1>  [连接获得授权]", window.standInLines);
            Assert.Equal("127.0.0.1", AuthorizationNetwork.serverIP);
            Assert.False(AuthorizationManager.authorInfo.Authorized);
            Assert.Equal("ImageSpaceVR-未授权", window.titleContent.text);
        }

        [Fact]
        public void RefusedLicenceKeepsEveryModeUnverifiedAndEditorModeReachesTheFirstCell()
        {
            Refused(AuthorizationManager.ReConnect);
            Assert.All(AuthorizationManager.authorInfo.VerifiedModules, Assert.False);
            // 资源编辑场景：卡片在激活的 SourceUICells 下，SourceTypeManager 只看第一个卡片
            GameObject cells = Find(Cells);
            cells.SetActive(true);
            BaseSourceUICell first = cells.transform.GetChild(0).GetComponent<BaseSourceUICell>();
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
                Assert.Equal(first.GetType().Name == modes[i].cell || first.isEditorMode, SetAndRead(modes[i].set, first));
                Assert.Equal(SourceType.None, SourceTypeManager.curSourceType);
                Assert.Equal(0, PlayerPrefs.GetInt("curSourceType", -1));
            }
            Assert.True(first.isEditorMode);
            PlayerPrefs.SetInt("curSourceType", (int)SourceType.Struct);
            SourceTypeManager.InitializeMode();
            Assert.Equal(0, PlayerPrefs.GetInt("curSourceType", -1));
        }

        private static bool SetAndRead(Action set, BaseSourceUICell cell) { set(); return cell.isEditorMode; }

        [Fact]
        public void ModeSettersWithoutAnActiveCellTakeTheNullPath()
        {
            // 平台的启动场景中 SourceUICells 未激活：找不到卡片
            SourceTypeManager.SetAsInterAniMode();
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
            cell.curStructSrc = body;
            cells.SetActive(true);

            Until(() => Engine.quitRequested);
            Engine.Step(3);
            Assert.Equal(1, Asked(Heartbeat));
            Assert.Contains("tag=struct", licence.received.Last().Text);
            Assert.Contains(logs, l => l.StartsWith("Dialog \"错误\": 授权检测失败: 编辑插件未获授权（403）"));
            Assert.Equal("Root Part", cell.transform.Find("StructViewer/RootPart/NameText").GetComponent<Text>().text);
        }

        [Theory]
        [InlineData("NorriVan.CustomScene.CustomSceneSrc", "cuss")]
        [InlineData("NorriVan.Pano.PanoTriggerSrc", "pano")]
        [InlineData("NorriVan.Pano.PanoSrcMono", "cuso")]
        [InlineData("NorriVan.TaskFlow.TaskFlowSrc", "gtf")]
        public void StandaloneSourceInEditorSendsItsHeartbeatAndStopsPlayWhenRefused(string type, string tag)
        {
            // 资源场景独立运行：没有平台的启动场景（SystemSetting）
            Engine.Reset();
            new GameObject("Src").AddComponent(PrefabReader.FindType(type));
            Until(() => Engine.quitRequested);
            Assert.Contains("tag=" + tag, licence.received.Single().Text);
            Assert.Contains(logs, l => l.StartsWith("Dialog \"错误\": 授权检测失败:"));
        }

        [Fact]
        public void InsideThePlatformOrNestedSourcesSendNoHeartbeat()
        {
            new GameObject("Scene").AddComponent<NorriVan.CustomScene.CustomSceneSrc>();
            GameObject parent = new GameObject("Holder");
            GameObject model = new GameObject("Model");
            model.transform.SetParent(parent.transform);
            model.AddComponent<StructSrcBody>();
            Engine.Step(30);
            Assert.Equal(0, Asked(Heartbeat));
            Assert.False(Engine.quitRequested);
        }
    }
}
