// 007 任务的测试场景：任务在自定义物体资源包中（Data/*.cuso），由平台打开；点击场景物体用鼠标，界面按钮用指针点击；数据服务器替身随场景启动
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GeneralCtrller;
using NorriVan.CommonStep;
using StandIn;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Mission
{
    public abstract class MissionTest : Server.ServerTest
    {
        protected const string Canvas = "[BaseManager]/CanvasesManager/DesktopCanvas";
        protected const string Msg = Canvas + "/MsgWin/MsgPanel";
        protected CommonMissionSrc mission;
        protected Transform viewer;

        /// <summary>
        /// CallerFilePath is filled in at compile time with this source file's path. That lets the
        /// Data folder be found no matter what the working directory is.
        /// </summary>
        private static string SourceDir([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        /// <summary>
        /// Before any test body runs, frames are stepped until the system settings have loaded.
        /// Until fails the test after 20 s.
        /// </summary>
        protected MissionTest() => Until(() => SystemSetting.systemSettingLoaded);

        /// <summary>Opens a mission bundle (Data/NAME.cuso, packed as NAME[cuso]/Linux/NAME.cuso with config NAME.xml) and waits for its mission window.</summary>
        protected CommonMissionSrc OpenMission(string name = "Lab", string config = null, string bundle = null, bool served = false)
        {
            // An inline bundle string takes the place of Data/NAME.cuso. When served is true, the
            // package folder is written under servedDir instead of data/.
            string dir = Package(name, "cuso", bundle ?? File.ReadAllText(Path.Combine(SourceDir(), "Data", name + ".cuso")), config, served ? servedDir : null);
            if (served)
            {
                // 平台资源服务器上的计分资源（资源库条目有编号、地址以 [ISVR] 开头），如课程目录打开它
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // The url begins with [ISVR] and ends in NAME[cuso], which is the folder name that
                // Package writes.
                doc.LoadXml("<src id=\"" + name + "-score\" name=\"" + name + "\" url=\"[ISVR]/" + name + "[cuso]\"/>");
                GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFCustomObj(doc.DocumentElement), null, null);
            }
            else
                Open(dir);
            // The steps viewer component appearing is taken as the sign that the mission window is
            // open. Until caps the wait at 20 s.
            Until(() => Object.FindObjectOfType<CommonStepsViewer>() != null);
            mission = GameObject.Find(name + "(Clone)").GetComponent<CommonMissionSrc>();
            viewer = Object.FindObjectOfType<CommonStepsViewer>().transform;
            // One more frame runs before the mission is returned to the caller.
            Engine.Step();
            return mission;
        }

        /// <summary>Writes a package folder NAME[TAG]/Linux/NAME.TAG with config NAME.xml (under data/ or the given folder) and returns it.</summary>
        protected string Package(string name, string tag, string bundle, string config, string parent = null)
        {
            // Example: name Lab with tag cuso gives persistentDir/data/Lab[cuso], containing
            // Linux/Lab.cuso and Lab.xml.
            string dir = Path.Combine(parent ?? Path.Combine(persistentDir, "data"), name + "[" + tag + "]");
            Directory.CreateDirectory(Path.Combine(dir, "Linux"));
            File.WriteAllText(Path.Combine(dir, "Linux", name + "." + tag), bundle);
            // When config is null, no xml file is written and the bundle keeps its own settings.
            if (config != null) File.WriteAllText(Path.Combine(dir, name + ".xml"), config);
            return dir;
        }

        protected static void Open(string url) => CourseSrcUtility.instance.GeneralLoad(url);
        protected static string Tips => Find(Canvas + "/TipsWin/TipsPanel/Text").GetComponent<Text>().text;

        protected Transform Part(string path) => mission.transform.Find(path);
        /// <summary>
        /// StepGroupContent/ is tried first, then Steps/, so one helper serves both layouts. If
        /// neither path exists, GetComponent is called on null and throws.
        /// </summary>
        protected T Step<T>(string path) where T : Component => (Part("StepGroupContent/" + path) ?? Part("Steps/" + path)).GetComponent<T>();
        protected string ViewerText(string path) => viewer.Find(path).GetComponent<Text>().text;
        protected void Press(string viewerPath) => Press(viewer.Find(viewerPath).gameObject);

        /// <summary>Starts the mission with the window's start button (after the fade-in).</summary>
        protected void StartMission()
        {
            Engine.StepSeconds(0.4f);
            Press("MissionView/StartBtn");
            Engine.StepSeconds(0.4f);
        }

        /// <summary>Mouse to the object, press and release the left button.</summary>
        protected static void ClickAt(Transform t) => ClickScreen(CtrllerManager.instance.myCtrller.head.myMainCam.WorldToScreenPoint(t.position));

        /// <summary>Confirms the message window.</summary>
        protected static void Ok() => Press(Find(Msg + "/OkBtn"));

        /// <summary>Runs frames until the response behaviours (0.5 s) have finished.</summary>
        protected static void Respond() => Engine.StepSeconds(0.7f);

        /// <summary>The report lines under the report content, in order.</summary>
        protected string[] ReportLines() => viewer.Find("ReportScrollView/Viewport/Content").Cast<Transform>()
            .Where(t => t.name.StartsWith("task") || t.name.StartsWith("step") || t.name.StartsWith("data")).Select(t => t.GetComponent<Text>().text).ToArray();
    }
}
