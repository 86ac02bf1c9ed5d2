// 007 的学习足迹资源（GeneralSrcInfo、GeneralTrackedActor）与 004_part 的三个类：资源包由平台打开
using System.Linq;
using NorriVan.CommonStep;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Mission
{
    /// <summary>
    /// Runs footprint resources and three part classes end to end, each test building an asset
    /// bundle from inline prefab XML and opening it with an optional config. The test then steps
    /// frames, presses UI and clicks scene objects, and finally checks scores, report text and
    /// object poses. The footprint tests share OpenFootprint, which returns only once the info
    /// viewer exists, so viewer lookups can follow at once. The part test opens a mission and calls
    /// the part classes directly on its objects. Clicks, frame steps and Respond calls change
    /// shared scene state in order, so each assertion relies on the steps above it.
    /// </summary>
    public class FootprintAndPartTests : MissionTest
    {
        /// <summary>
        /// Prefix joined to bare class names in the XML, so "GeneralSrcInfo" becomes
        /// "NorriVan.CommonStep.GeneralSrcInfo".
        /// </summary>
        private const string T = "NorriVan.CommonStep.";

        [Fact]
        public void FootprintSourceTracksScoresReportsAndExits()
        {
            // Builds one clickable tracked child whose targetActor refers back to itself under
            // Tour and whose trackedInfo is 看过 plus its name; x puts Pump at -1 and Tank at 1 so
            // each ClickAt aims at a different point.
            string Tracked(string name, string x) => "<GameObject name=\"" + name + "\"><Transform position=\"" + x + ",1,0\" scale=\"0.3,0.3,0.3\"/><Component type=\"UnityEngine.BoxCollider\"/><Component type=\"GeneralCtrller.GeneralEventActor\"/>"
                + "<Component type=\"" + T + "GeneralTrackedActor\"><Field name=\"targetActor\" ref=\"Tour/" + name + "\"/><Field name=\"trackedInfo\" value=\"看过" + name + "\"/></Component></GameObject>";
            // The config name 参观水厂 replaces the prefab's 参观, and only Pump gets a config entry
            // (step name 看水泵, full score 60); Tank keeps its defaults.
            OpenFootprint("<Prefab><GameObject name=\"Tour\"><Transform position=\"0,1.5,4\"/><Component type=\"NorriVan.CustomObj.CustomObjSrc\"/><Component type=\"" + T + "GeneralSrcInfo\"><Field name=\"nameOfSource\" value=\"参观\"/></Component>"
                + Tracked("Pump", "-1") + Tracked("Tank", "1") + "</GameObject></Prefab>",
                "<customObjSrc><generalSrcInfo nameOfSource=\"参观水厂\"><trackedObjs><trackedObj tranPath=\"Pump\" stepName=\"看水泵\" fullScoreOfStep=\"60\"/></trackedObjs></generalSrcInfo></customObjSrc>");
            // The opened prefab is an instance, hence the "(Clone)" suffix in the lookup.
            GeneralSrcInfo src = GameObject.Find("Tour(Clone)").GetComponent<GeneralSrcInfo>();
            Transform viewer = Object.FindObjectOfType<GeneralSrcInfoViewer>().transform;
            Assert.Equal("参观水厂", viewer.Find("MissionView/Name").GetComponent<Text>().text);
            // The config's full score reaches Pump before anything is clicked.
            Assert.Equal(60f, src.transform.Find("Pump").GetComponent<GeneralTrackedObject>().GetFullScoreOfStep);

            Engine.StepSeconds(0.4f);
            Press(viewer.Find("MissionView/StartBtn").gameObject);
            Engine.StepSeconds(0.4f);
            ClickAt(src.transform.Find("Pump"));
            ClickAt(src.transform.Find("Tank"));
            Engine.StepSeconds(0.4f);
            // Both tracked objects count as steps, so two clicks finish everything.
            Assert.Equal(2, src.HaveFinishedStepsCount);
            Assert.True(src.FinishedAll);
            Assert.Equal(60f, src.transform.Find("Pump").GetComponent<GeneralTrackedObject>().GetScore);
            // Tank has no config entry and scores 50, not Pump's 60.
            Assert.Equal(50f, src.transform.Find("Tank").GetComponent<GeneralTrackedObject>().GetScore);
            Assert.True(viewer.Find("ReportScrollView").gameObject.activeSelf);
            Assert.Equal("100%", viewer.Find("ReportScrollView/Viewport/Content/SummaryInfo/CompletionRate").GetComponent<Text>().text);
            // Report operation lines are children named with an "Op" prefix; Pump's ends with the
            // bracketed step name followed by its trackedInfo.
            Assert.Contains(viewer.Find("ReportScrollView/Viewport/Content").Cast<Transform>(), t => t.name.StartsWith("Op") && t.GetComponent<Text>().text.EndsWith("【看水泵】看过Pump"));

            // 报告文本：学习足迹逐条编号
            string report = src.GetComponent<GeneralSrcOpDataContainer>().GetReportText();
            // Entries are numbered from 1 in click order; Tank has no step name and is listed as
            // 操作 plus its object name.
            Assert.Contains("【1】看水泵", report);
            Assert.Contains("【2】操作Tank", report);

            // 退出：平台关闭当前资源
            Press(GameObject.Find("GeneralSrcInfoBtn(Clone)"));
            Engine.StepSeconds(0.4f);
            // The report view is showing at this point, so the mission tab has to be selected
            // before its exit button can be pressed.
            Press(viewer.Find("Tabs/MissionTab").gameObject);
            Press(viewer.Find("MissionView/ExitBtn").gameObject);
            // One frame is enough for the opened instance to be gone.
            Engine.Step();
            Assert.True(GameObject.Find("Tour(Clone)") == null);
        }

        /// <summary>
        /// A tracked step with an expected time that is finished before Start is pressed must keep
        /// its full score.
        /// </summary>
        [Fact]
        public void TimedStepDoneBeforeStartLosesNoTimeScore()
        {
            // Only Pump exists, with expectTime 20, and the config is an empty customObjSrc, so
            // its full score is the default.
            OpenFootprint("<Prefab><GameObject name=\"Tour\"><Transform position=\"0,1.5,4\"/><Component type=\"NorriVan.CustomObj.CustomObjSrc\"/><Component type=\"" + T + "GeneralSrcInfo\"/>"
                + "<GameObject name=\"Pump\"><Transform position=\"-1,1,0\" scale=\"0.3,0.3,0.3\"/><Component type=\"UnityEngine.BoxCollider\"/><Component type=\"GeneralCtrller.GeneralEventActor\"/>"
                + "<Component type=\"" + T + "GeneralTrackedActor\"><Field name=\"targetActor\" ref=\"Tour/Pump\"/><Field name=\"expectTime\" value=\"20\"/></Component></GameObject></GameObject></Prefab>", "<customObjSrc/>");
            GeneralTrackedObject pump = GameObject.Find("Tour(Clone)/Pump").GetComponent<GeneralTrackedObject>();

            // 还没有计时起点（未点开始）就完成限时步骤：不按超时扣分
            ClickAt(pump.transform);
            Engine.StepSeconds(0.4f);
            Assert.True(pump.IsFinished);
            // No deduction: the step finished without a timing start point.
            Assert.Equal(pump.GetFullScoreOfStep, pump.GetScore);
        }

        /// <summary>
        /// Covers the part classes: result cube placement from datums, path points driven by a
        /// parameter, and offset scoring on the confirm step.
        /// </summary>
        [Fact]
        public void PartClassesMoveTheirObjectsAndScoreFromTheMissionData()
        {
            string Go(string name, string inner = "") => "<GameObject name=\"" + name + "\">" + inner + "</GameObject>";
            string Datum(string name, string type) => Go(name, "<Component type=\"" + T + type + "\"/>");
            // Six float datums DatumFloat_0..5, eighteen path points Path (0)..(17), an int datum
            // used as the axis selector, and a step TrigerStep_3_1 triggered by Confirm that
            // responds through Done.
            OpenMission("Sample2", bundle: "<Prefab><GameObject name=\"Sample2\"><Transform position=\"0,1.5,4\"/><Component type=\"NorriVan.CustomObj.CustomObjSrc\"/><Component type=\"" + T + "CommonMissionSrc\"/>"
                + Go("ShowResult", Go("Cube")) + Datum("TrigerStep_1_3_Trigger", "CommonIntDatum") + string.Concat(Enumerable.Range(0, 6).Select(i => Datum("DatumFloat_" + i, "CommonFloatDatum")))
                + Go("LineMeshBody", string.Concat(Enumerable.Range(0, 18).Select(i => Go("Path (" + i + ")"))))
                + Go("TrigerStep_3_1", "<Component type=\"" + T + "CommonStep\"><Field name=\"stepTrigger\" ref=\"Sample2/Confirm\"/></Component>")
                + Go("Confirm", "<Transform position=\"0,1,0\" scale=\"0.3,0.3,0.3\"/><Component type=\"UnityEngine.BoxCollider\"/><Component type=\"" + T + "CommonClickableStepTrigger\"><Field name=\"responseBehaviourWhenTrigger\" ref=\"Sample2/Done\"/></Component>")
                + Go("Done", "<Component type=\"" + T + "CommonResponseBehaviour\"/>") + "</GameObject></Prefab>");
            StartMission();

            // 结果方块按输入的浮点数据（/100）放在整型数据选定的轴上
            Part("DatumFloat_0").GetComponent<CommonFloatDatum>().SetValue("250");
            // A fresh instance on each call; it reads the current datum values, so setting a datum
            // and then calling this is all that is needed.
            new CalResultFromDatum().SetCubePose();
            // 250 / 100 = 2.5, placed on y while the int datum still holds its initial value.
            Assert.Equal(new Vector3(0, 2.5f, 0), Part("ShowResult/Cube").localPosition);
            Part("TrigerStep_1_3_Trigger").GetComponent<CommonIntDatum>().SetValue("1");
            new CalResultFromDatum().SetCubePose();
            // Setting the int datum to 1 moves the same 2.5 onto x.
            Assert.Equal(new Vector3(2.5f, 0, 0), Part("ShowResult/Cube").localPosition);

            // 参数改变只推动路径末端三个点（1:2:4）；第 16 点偏离原点 3 mm 左右，按偏离扣分后完成步骤
            CommonMissionCussSample2 sample = new CommonMissionCussSample2();
            sample.Initialize();
            // Baseline z values, read after Initialize and before the parameter changes.
            float z16 = Part("LineMeshBody/Path (16)").localPosition.z, z17 = Part("LineMeshBody/Path (17)").localPosition.z;
            Part("DatumFloat_3").GetComponent<CommonFloatDatum>().SetValue("3");
            sample.UpdateDriversByMultiParams();
            Vector3 p16 = Part("LineMeshBody/Path (16)").localPosition;
            // A parameter of 3 moves Path (16) by 0.003 and Path (17) by 0.006, twice as far.
            Assert.Equal(z16 + 0.003f, p16.z, 5);
            Assert.Equal(z17 + 0.006f, Part("LineMeshBody/Path (17)").localPosition.z, 5);
            // The offset is computed before Confirm is clicked, because the step score checked
            // below depends on it.
            new CommonMissionCussSample2Result().CalResultOffset();
            ClickAt(Part("Confirm"));
            Respond();
            CommonStepBase step = Part("TrigerStep_3_1").GetComponent<CommonStepBase>();
            Assert.True(step.IsFinished);
            // Distance of Path (16) from the origin in the x-z plane, less 0.002, over 0.003,
            // clamped to 0..1; for example a distance of 0.0035 gives 0.5.
            float ratio = Mathf.Clamp01((Mathf.Sqrt(p16.x * p16.x + p16.z * p16.z) - 0.002f) / 0.003f);
            // The deduction is 100 × ratio rounded to a tenth, so a ratio of 0.3333 gives 333 / 10
            // = 33.3 and a score of 66.7, compared to one decimal place.
            Assert.Equal(100f - Mathf.RoundToInt(100 * ratio * 10) / 10f, step.GetScore, 1);
        }

        /// <summary>
        /// Packages the bundle under the name Tour with kind "cuso" and the given config, opens it,
        /// and waits (at most 20 s) for the viewer.
        /// </summary>
        private void OpenFootprint(string bundle, string config)
        {
            Open(Package("Tour", "cuso", bundle, config));
            Until(() => Object.FindObjectOfType<GeneralSrcInfoViewer>() != null);
            // One more frame after the viewer appears, before the tests read its text.
            Engine.Step();
        }
    }
}
