// 任务流测试的场景：把测试用的 .gtf 场景包及其复写 XML 拷到临时目录，经平台的 GeneralLoad 打开，等面板建好（数据服务器替身也已启动，供提交用）
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using NorriVan.Course;
using NorriVan.TaskFlow;
using NorriVan.Tests.Server;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace NorriVan.Tests.TaskFlow
{
    public abstract class TaskFlowTest : ServerTest
    {
        /// <summary>
        /// Hierarchy path of the task flow cell that GeneralSourceView creates under the desktop
        /// canvas. Viewer is the step viewer beneath it.
        /// </summary>
        protected const string Cell = "[BaseManager]/CanvasesManager/DesktopCanvas/GeneralSourceView/ActiveSrcList/TFGeneralTaskFlowUICell";
        protected const string Viewer = Cell + "/TaskStepViewer";
        protected readonly string flowDir;

        protected TaskFlowTest()
        {
            flowDir = Path.Combine(persistentDir, "flows");
            Directory.CreateDirectory(flowDir);
            // Copies every file from the Data folder beside this source file into flowDir, so each
            // test works on its own copies.
            foreach (string f in Directory.GetFiles(Path.Combine(SourceDir(), "Data"))) File.Copy(f, Path.Combine(flowDir, Path.GetFileName(f)));
        }

        /// <summary>
        /// CallerFilePath is filled in with this source file's path at compile time. The Data
        /// folder is therefore found relative to the source, not to the working directory.
        /// </summary>
        private static string SourceDir([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        /// <summary>打开临时目录中的流程，等到面板建好（或加载失败）</summary>
        protected TFGeneralTaskFlow Open(string name = "Lesson.gtf", string id = null)
        {
            // 与 CourseSrcUtility.GeneralLoad 对 .gtf 所做的相同；给了编号则如课程目录中带 id 的资源条目
            System.Xml.XmlElement item = new System.Xml.XmlDocument().CreateElement("src");
            item.SetAttribute("id", id);
            item.SetAttribute("url", Path.Combine(flowDir, name));
            // Without an id the flow is built from the path followed by "|". With an id it is
            // built from the src element carrying both id and url.
            TFGeneralTaskFlow flow = id == null ? new TFGeneralTaskFlow(Path.Combine(flowDir, name) + "|") : new TFGeneralTaskFlow(item);
            GeneralSourceViewAPI.Instance.OpenTFSrcCell(flow, null, null);
            // Waits on Loaded. The summary above covers both a finished panel and a failed load.
            Until(() => flow.Loaded);
            Engine.StepSeconds(1.5f); // 头部对准初始相机
            return flow;
        }

        protected static TaskFlowSrc Src => UnityEngine.Object.FindObjectOfType<TaskFlowSrc>();

        /// <summary>按路径点击界面物体（同播放器的 click 命令），再走几帧</summary>
        protected static void Click(string path, int frames = 2)
        {
            // A missing object fails the test with its path in the message, not with a null
            // reference further on.
            GameObject go = Find(path);
            Assert.True(go != null, "not found: " + path);
            Click(go, frames);
        }

        protected static void Click(GameObject go, int frames = 2)
        {
            // ExecuteHierarchy sends the click to the nearest pointer-click handler up the parent
            // chain. Clicking a child such as a label therefore still reaches its button.
            ExecuteEvents.ExecuteHierarchy(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            Engine.Step(frames);
        }

        /// <summary>鼠标移到场景物体上，按下再松开左键</summary>
        protected static void ClickObject(string name) => ClickObject(GameObject.Find(name).transform);

        protected static void ClickObject(Transform target)
        {
            // Projects the target into screen space through the head's main camera. It then moves
            // the mouse there, presses and releases, stepping two frames after each action so
            // every input change is seen on its own frames.
            Vector3 screen = GeneralCtrller.CtrllerManager.instance.myCtrller.head.myMainCam.WorldToScreenPoint(target.position);
            Input.SetMousePosition(screen); Engine.Step(2);
            Input.PressMouse(0); Engine.Step(2);
            Input.ReleaseMouse(0); Engine.Step(2);
        }

        protected static string TextAt(string path) => Find(path).GetComponent<UnityEngine.UI.Text>().text;
    }
}
