// 替身界面经启动场景用鼠标：布局组把同一模板的克隆各放一处（二维选择题选中间项），下拉框打开列表选项，事件固定参数按类型取重载
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using NorriVan.CommonStep;
using NorriVan.Course;
using NorriVan.TaskFlow;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Controller
{
    /// <summary>
    /// Tests that build course UI from text bundles or task-flow files and then work it with screen
    /// clicks, checking the resulting toggles, labels, data and scores.
    /// </summary>
    public class StandInUITests : SceneTest
    {
        /// <summary>
        /// Prefix of the source list under the desktop canvas. The paths of cells and their viewers
        /// are appended to it.
        /// </summary>
        private const string Cell = "[BaseManager]/CanvasesManager/DesktopCanvas/GeneralSourceView/ActiveSrcList/";

        /// <summary>
        /// xUnit creates a new instance per test, so every test waits here until the system
        /// settings have finished loading.
        /// </summary>
        public StandInUITests() => Until(() => SystemSetting.systemSettingLoaded);

        /// <summary>
        /// CallerFilePath supplies the compile-time path of this source file. Data files beside the
        /// tests can then be found whatever the working directory is.
        /// </summary>
        private static string SourceDir([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        /// <summary>Opens a custom object bundle NAME[cuso]/Linux/NAME.cuso as a course would, until its viewer has built the UI object at ready.</summary>
        private void OpenBundle(string name, string bundle, string ready)
        {
            // GeneralLoad is given the bundle folder, not the .cuso file itself.
            string dir = Path.Combine(persistentDir, "data", name + "[cuso]");
            Directory.CreateDirectory(Path.Combine(dir, "Linux"));
            File.WriteAllText(Path.Combine(dir, "Linux", name + ".cuso"), bundle);
            CourseSrcUtility.instance.GeneralLoad(dir);
            // Waits until the viewer object at ready exists, then steps two more frames before the
            // test presses it.
            Until(() => Find(ready) != null);
            Engine.Step(2);
        }

        [Fact]
        public void LayoutGivesEachChoiceItsPlaceSoTheMiddleOneIsChosenAndGraded()
        {
            // The bundle holds one mission with one step group containing a 2D choosing step. It
            // has three options, and only the second is marked isAnswer. Card is used both to show
            // the trigger and as the response behaviour, and its BoxCollider lets a screen click
            // hit it.
            OpenBundle("Quiz", "<Prefab><GameObject name=\"Quiz\"><Transform position=\"0,0,4\"/><Component type=\"NorriVan.CustomObj.CustomObjSrc\"/><Component type=\"NorriVan.CommonStep.CommonMissionSrc\"/>"
                + "<GameObject name=\"StepGroupContent\"><GameObject name=\"Check\"><Component type=\"NorriVan.CommonStep.CommonStepGroup\"/><GameObject name=\"Quiz\"><Component type=\"NorriVan.CommonStep.Common2DChoosingStep\"><Field name=\"titleStr\" value=\"溶液呈什么颜色？\"/>"
                + "<Field name=\"choosable2DTriggerOptionInfos\"><Item><Field name=\"optionText\" value=\"红色\"/></Item><Item><Field name=\"optionText\" value=\"蓝色\"/><Field name=\"isAnswer\" value=\"true\"/></Item><Item><Field name=\"optionText\" value=\"绿色\"/></Item></Field>"
                + "<Field name=\"actorForShowingTrigger\" ref=\"Quiz/Card\"/><Field name=\"responseBehaviourWhenTrigger\" ref=\"Quiz/Card\"/></Component></GameObject></GameObject></GameObject>"
                + "<GameObject name=\"Card\"><Transform position=\"0,0.5,0\" scale=\"0.4,0.4,0.4\"/><Component type=\"UnityEngine.BoxCollider\"/><Component type=\"NorriVan.CommonStep.CommonChoosable2DTriggerShowingActor\"/><Component type=\"NorriVan.CommonStep.CommonResponseBehaviour\"/></GameObject></GameObject></Prefab>", Cell + "TFCustomObjUICell/CommonStepsViewer(Clone)/MissionView/StartBtn");
            // Starting the mission and waiting 0.4 s lets the step become active before the card
            // is clicked.
            Press(Find(Cell + "TFCustomObjUICell/CommonStepsViewer(Clone)/MissionView/StartBtn"));
            Engine.StepSeconds(0.4f);
            // The card's world position is projected through the controller camera so the click
            // hits its collider and opens the choice window.
            ClickScreen(GeneralCtrller.CtrllerManager.instance.myCtrller.head.myMainCam.WorldToScreenPoint(GameObject.Find("Quiz(Clone)/Card").transform.position));
            Engine.StepSeconds(0.4f);

            Transform win = Object.FindObjectOfType<CommonChoosable2DTrigger>().transform, options = win.Find("TextOptions");
            Assert.Equal(options.GetChild(0).position.y - 36, options.GetChild(1).position.y);   // 每项保持自己 36 的高，依次排下
            // Clicking the middle option turns on only its toggle: the states must read [false,
            // true, false].
            ClickScreen(options.GetChild(1).position);
            Assert.Equal(new[] { false, true, false }, new[] { 0, 1, 2 }.Select(i => options.GetChild(i).GetComponent<Toggle>().isOn).ToArray());
            // The first confirm grades the choice, so the chosen correct option's background turns
            // green.
            ClickScreen(win.Find("ConfirmBtn").position);
            Assert.Equal(Color.green, options.GetChild(1).Find("Background").GetComponent<Image>().color);
            // The second confirm finishes the step. After 0.7 s the mission score for the one
            // correct answer is 100.
            ClickScreen(win.Find("ConfirmBtn").position);
            Engine.StepSeconds(0.7f);
            Assert.Equal(100f, GameObject.Find("Quiz(Clone)").GetComponent<CommonMissionSrc>().Score);
        }

        [Fact]
        public void DropdownOpensItsListAndAClickedItemSetsTheTriggersValue()
        {
            // Kinds.gtf is read from TaskFlow/Data beside the test sources, with "|" appended to
            // the path as passed to the constructor.
            var flow = new TFGeneralTaskFlow(Path.Combine(SourceDir(), "..", "TaskFlow", "Data", "Kinds.gtf") + "|");
            GeneralSourceViewAPI.Instance.OpenTFSrcCell(flow, null, null);
            Until(() => flow.Loaded);
            Engine.StepSeconds(1.5f);
            Press(Find(Cell + "TFGeneralTaskFlowUICell/TaskStepViewer/MissionStatusWin/Result/StartBtn"));
            // The buttons of the other three triggers are pressed before the dropdown is used.
            foreach (string ui in new[] { "BtnTrigger", "SliderTrigger", "ToggleTrigger" }) Press(Find("Kinds/Canvas/" + ui + "/Btn"));
            Engine.Step(2);

            Transform dropdown = Find("Kinds/Canvas/DropTrigger/Dropdown").transform;
            // Clicking a Unity Dropdown builds a "Dropdown List" child whose content holds one
            // item per option plus the hidden template.
            ClickScreen(dropdown.position);
            Transform items = dropdown.Find("Dropdown List/Viewport/Content");
            Assert.Equal(4, items.childCount);   // 模板项（隐藏）与三个选项
            // Unity names each item "Item <index>: <text>", so this is the third option, whose
            // text is "2".
            ClickScreen(items.Find("Item 2: 2").position);
            Engine.Step();
            // One step after the choice, the list is gone and the label shows the chosen text.
            Assert.Null(dropdown.Find("Dropdown List"));
            Assert.Equal("2", dropdown.Find("Label").GetComponent<Text>().text);
            // The trigger's button commits the choice. The Mode datum becomes 2 and the Dropdown
            // step gets its full percent, 1.
            ClickScreen(Find("Kinds/Canvas/DropTrigger/Btn").transform.position);
            Assert.Equal(2, GameObject.Find("Kinds/Datums/Mode").GetComponent<TaskIntDatum>().value);
            Assert.Equal(1f, GameObject.Find("Kinds/TaskGroupContent").GetComponentsInChildren<TFStep>().First(s => s.name == "Dropdown").percentScoreOfStepPercent);
        }

        [Fact]
        public void FixedStringArgumentTakesTheStringOverloadAndFillsThePromptItemById()
        {
            // The builder formats a template holding the ref and answer placeholders and sends the
            // result to Shown's Text.set_text. The Fill actor's click first selects the ref item
            // and then passes a fixed string to StartTransStringData.
            OpenBundle("Prompt", "<Prefab><GameObject name=\"Prompt\"><Component type=\"NorriVan.CustomObj.CustomObjSrc\"/>"
                + "<GameObject name=\"Builder\"><Component type=\"Wormhole.WmhParamListToString\"><Field name=\"outStringForm\" value=\"参考答案「{{ref}}」，学生回答「{{answer}}」\"/>"
                + "<Field name=\"paramItemList\"><Item><Field name=\"paramID\" value=\"answer\"/></Item><Item><Field name=\"paramID\" value=\"ref\"/></Item></Field>"
                + "<Field name=\"drivingEventOnceByAnyDatum\"><Call target=\"Prompt/Shown\" type=\"UnityEngine.UI.Text\" method=\"set_text\"/></Field></Component></GameObject>"
                + "<GameObject name=\"Shown\"><Component type=\"UnityEngine.UI.Text\"/></GameObject>"
                + "<GameObject name=\"Fill\"><Component type=\"GeneralCtrller.GeneralEventActor\"><Field name=\"actorName\" value=\"填参考答案\"/><Field name=\"clickEvent\">"
                + "<Call target=\"Prompt/Builder\" type=\"Wormhole.WmhParamListToString\" method=\"SetActiveParamItem\" arg=\"ref\"/>"
                + "<Call target=\"Prompt/Builder\" type=\"Wormhole.WmhParamListToString\" method=\"StartTransStringData\" arg=\"光合作用需要阳光\"/></Field></Component></GameObject></GameObject></Prefab>", Cell + "TFCustomObjUICell/CustomObjViewer/Content/EventActorBtn(Clone)");
            // Pressing the actor button in the viewer fires the click event. Only ref receives a
            // value, so the answer placeholder is filled with an empty string.
            Press(Find(Cell + "TFCustomObjUICell/CustomObjViewer/Content/EventActorBtn(Clone)"));
            Assert.Equal("参考答案「光合作用需要阳光」，学生回答「」", GameObject.Find("Prompt(Clone)/Shown").GetComponent<Text>().text);
        }
    }
}
