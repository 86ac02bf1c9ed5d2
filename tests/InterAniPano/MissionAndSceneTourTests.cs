// 011/012 中的任务：交互动画包与全景游览里的任务或学习足迹得到其界面并登录数据服务器（资源在数据服务器替身上，经 [ISVR] 打开），
// 热点解锁任务步骤；场景中制作的全景游览（Pano*Mono）由卡片的 Start 在编辑器中播放
using System.IO;
using System.Linq;
using System.Xml;
using GeneralCtrller;
using NorriVan.CommonStep;
using NorriVan.Course;
using NorriVan.Pano;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.InterAniPano
{
    public class MissionAndSceneTourTests : Server.ServerTest
    {
        /// <summary>
        /// Namespace prefix used to build the component type names in the prefab text.
        /// </summary>
        const string T = "NorriVan.CommonStep.";
        /// <summary>
        /// A prefab fragment with a mission named 任务 and one step group Prepare holding a single
        /// step Power; the pano test's hotspot refers to it by the path
        /// StepGroupContent/Prepare/Power.
        /// </summary>
        const string Mission = "<Component type=\"" + T + "CommonMissionSrc\"><Field name=\"nameOfMission\" value=\"任务\"/></Component>"
            + "<GameObject name=\"StepGroupContent\"><GameObject name=\"Prepare\"><Component type=\"" + T + "CommonStepGroup\"><Field name=\"groupName\" value=\"准备\"/></Component>"
            + "<GameObject name=\"Power\"><Component type=\"" + T + "CommonStep\"><Field name=\"stepName\" value=\"打开电源\"/></Component></GameObject></GameObject></GameObject>";

        /// <summary>Scene with the platform's data-server root on the stand-in and the ISVR adapter (not yet logged in: the source logs it in).</summary>
        private ISVRAdapter Platform()
        {
            Restart(Settings("<ServerStaticUrlRoot>" + server.url + "</ServerStaticUrlRoot>"));
            SystemSetting.Instance.SendMessage("InitializeDataServerAdapter", "isvr");
            Engine.Step(30);
            SystemSetting.Instance.extServerRequestUrlRoot = server.url + "isvr";
            return SystemSetting.Instance.GetComponent<ISVRAdapter>();
        }

        /// <summary>
        /// Writes a file under the served folder, creating its subfolders first.
        /// </summary>
        private void Serve(string rel, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(servedDir, rel)));
            File.WriteAllText(Path.Combine(servedDir, rel), content);
        }

        /// <summary>A platform catalogue entry with an id and an [ISVR] url (a scored source when it has steps).</summary>
        private static TFSrcCell OpenEntry(string id, string url)
        {
            // Builds one catalogue element whose url starts with [ISVR]/ and opens the cell made
            // from it with no callbacks.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<src id=\"" + id + "\" name=\"" + id + "\" url=\"[ISVR]/" + url + "\"/>");
            TFSrcCell src = CourseSrcUtility.instance.MakeSrcCell(doc.DocumentElement);
            GeneralSourceViewAPI.Instance.OpenTFSrcCell(src, null, null);
            return src;
        }

        /// <summary>An interactive-animation body of one group with one empty step, carrying the given components and children.</summary>
        private static string Iani(string name, string inner) => "<Prefab><GameObject name=\"" + name + "\"><Component type=\"NorriVan.InterAni.InterAniSrcBody\"><Field name=\"interAniGroups\"><Item ref=\"" + name + "/InterAniGroups/G\"/></Field></Component>" + inner
            + "<GameObject name=\"InterAniGroups\"><GameObject name=\"G\"><Component type=\"NorriVan.InterAni.InterAniPartGroupBody\"><Field name=\"interAnis\"><Item ref=\"" + name + "/InterAniGroups/G/S\"/></Field></Component>"
            + "<GameObject name=\"S\"><Component type=\"NorriVan.InterAni.InterAniPartBody\"><Field name=\"aniUnit\"/></Component></GameObject></GameObject></GameObject></GameObject></Prefab>";

        [Fact]
        public void AMissionInAnInterAniGetsItsUIAndLogsIn()
        {
            ISVRAdapter adapter = Platform();
            // The body's mission is named 任务 while the config names it 拆装任务, so the name checked
            // below shows that the config wins.
            Serve("Task[iani]/Linux/Task.iani", Iani("Task", Mission));
            Serve("Task[iani]/Task.xml", "<interAniSrc><commonMissionSrc nameOfMission=\"拆装任务\"/><srcInfoForExtDataServer id=\"isvr\" srcID=\"S7\"/></interAniSrc>");
            TFSrcCell src = OpenEntry("task1", "Task[iani]");
            // Opening the source logs the adapter in; the wait also needs the steps viewer, which
            // appears only once the mission has its UI.
            Until(() => adapter.haveLogined && Object.FindObjectOfType<CommonStepsViewer>() != null);
            Transform viewer = Object.FindObjectOfType<CommonStepsViewer>().transform;
            // The viewer sits on the interactive-animation card, so the card built the mission UI.
            Assert.Equal("TFInterAniUICell", viewer.parent.name);
            Assert.Equal("拆装任务", GameObject.Find("Task(Clone)").GetComponent<CommonMissionSrc>().nameOfMission);
            Assert.True(src.IsScoreSource);
            // The config's srcID for id isvr becomes the adapter's source id.
            Assert.Equal("S7", adapter.srcInfo.id);

            // 学习足迹（无步骤）：信息界面
            Serve("Tour.iani", Iani("Tour", "<Component type=\"" + T + "GeneralSrcInfo\"><Field name=\"nameOfSource\" value=\"参观\"/></Component>"));
            // Served as a single file at the root, not as a package folder.
            OpenEntry("tour1", "Tour.iani");
            Until(() => Object.FindObjectOfType<GeneralSrcInfoViewer>() != null);
            Assert.Equal("参观", Object.FindObjectOfType<GeneralSrcInfoViewer>().transform.Find("MissionView/Name").GetComponent<Text>().text);
        }

        [Fact]
        public void ARemoteTourHoldingAMissionUnlocksItsStepFromAHotspot()
        {
            ISVRAdapter adapter = Platform();
            Directory.CreateDirectory(Path.Combine(servedDir, "tour_PanoSrc"));
            File.WriteAllBytes(Path.Combine(servedDir, "tour_PanoSrc", "hall.png"), new Texture2D(3, 2).EncodeToPNG());
            Serve("tour_PanoSrc/lab[cms]/Linux/lab.cms", "<Prefab><GameObject name=\"Lab\">" + Mission + "</GameObject></Prefab>");
            Serve("tour_PanoSrc/lab[cms]/lab.xml", "<commonTriggerSrc><commonMissionSrc nameOfMission=\"全景任务\"/><srcInfoForExtDataServer id=\"isvr\" srcID=\"P1\"/></commonTriggerSrc>");
            // The tour names the mission package lab[cms], which is looked up in tour_PanoSrc
            // beside the tour, as is hall.png; the hotspot's eventPara gives a step path and an
            // actor name separated by "|".
            Serve("tour.pano", "{\"name\":\"远程全景\",\"commonMissionSrcUrl\":\"lab[cms]\",\"mainPanoNodeID\":\"0-0\",\"panoGroups\":[{\"name\":\"组\",\"panoNodes\":[{\"id\":\"0-0\",\"name\":\"大厅\",\"url\":\"hall.png\","
                + "\"extActors\":[{\"actorName\":\"开关\",\"targetEvents\":[{\"eventType\":2,\"eventPara\":\"StepGroupContent/Prepare/Power|开关\"}]}],\"extPanoNodes\":[]}]}]}");
            TFSrcCell src = OpenEntry("tour1", "tour.pano");
            Until(() => adapter.haveLogined && Object.FindObjectOfType<CommonStepsViewer>() != null);
            Transform lab = GameObject.Find("Lab(Clone)").transform;
            Assert.Equal("TFPanoUICell", Object.FindObjectOfType<CommonStepsViewer>().transform.parent.name);
            Assert.Equal("全景任务", lab.GetComponent<CommonMissionSrc>().nameOfMission);
            // The mission body is placed under ScreenPivot.
            Assert.Equal("ScreenPivot", lab.parent.name);
            Assert.True(src.IsScoreSource);
            Assert.Equal("P1", adapter.srcInfo.id);
            Until(() => ((Texture2D)Find("[BaseManager]/PanoSourcePlayer/ScreenPivot/ImageScreen").GetComponent<Renderer>().material.mainTexture)?.width == 3);   // media from tour_PanoSrc/ on the server

            // Power is the step that the hotspot's eventPara names.
            Transform power = lab.Find("StepGroupContent/Prepare/Power");
            Assert.False(power.gameObject.activeSelf);                     // steps start locked
            Until(() => Object.FindObjectOfType<PanoExtEventActor>() != null);
            // Presses the main hand's function button on the hotspot; one frame later the step it
            // names must be unlocked.
            Object.FindObjectOfType<PanoExtEventActor>().DoWnFuncBtnDn(CtrllerManager.instance.myCtrller.mainHand);
            Engine.Step();
            Assert.True(power.gameObject.activeSelf);
        }

        [Fact]
        public void ASceneAuthoredTourPlaysFromItsCardInTheEditor()
        {
            // 作者的全景场景 Assets/Tours/Hallscene.unity（场景包，编辑器中运行）放着游览层级；场景中的卡片（预制体实例）在 Inspector 中把 curPanoSrcMono 指向它
            string png = Path.Combine(persistentDir, "hall.png");
            // The 3 by 2 image makes a texture width of 3 on the screen below show that this file
            // was used.
            File.WriteAllBytes(png, new Texture2D(3, 2).EncodeToPNG());
            string bundle = Path.Combine(persistentDir, "hallscene.bundle");
            // The bundle file is prefab text that names the scene Tours/Hallscene and holds a tour
            // with one group and one node whose url is the PNG.
            File.WriteAllText(bundle, "<Prefab scene=\"Tours/Hallscene\"><GameObject name=\"Scene\"><GameObject name=\"Tour\"><Component type=\"NorriVan.Pano.PanoSrcMono\"><Field name=\"srcName\" value=\"场景全景\"/></Component>"
                + "<GameObject name=\"G\"><Component type=\"NorriVan.Pano.PanoGroupMono\"><Field name=\"groupName\" value=\"组\"/></Component><GameObject name=\"N\"><Component type=\"NorriVan.Pano.PanoNodeMono\"><Field name=\"nodeName\" value=\"点\"/><Field name=\"url\" value=\"" + png + "\"/></Component>"
                + "</GameObject></GameObject></GameObject></GameObject></Prefab>");
            // The editor flag is set before the bundle and scene load, and the finally block
            // resets it and unloads the bundle.
            Engine.isEditor = true;
            AssetBundle ab = AssetBundle.LoadFromFile(bundle);
            try
            {
                SceneManager.LoadScene("Tours/Hallscene");
                Engine.Step();
                // The holder starts inactive, and Unity does not run Awake or Start on objects
                // under an inactive parent, so curPanoSrcMono is set before the card starts.
                GameObject holder = new GameObject("Holder");
                holder.SetActive(false);
                holder.transform.SetParent(Find("[BaseManager]/CanvasesManager/DesktopCanvas").transform);
                Object.Instantiate(Resources.Load<GameObject>("TFPanoUICell"), holder.transform).GetComponent<TFPanoUICell>().curPanoSrcMono = GameObject.Find("Scene/Tour").GetComponent<PanoSrcMono>();
                holder.SetActive(true);
                Until(() => (Find("[BaseManager]/PanoSourcePlayer/ScreenPivot/ImageScreen").GetComponent<Renderer>().material.mainTexture as Texture2D)?.width == 3);
                // The tour's path is expected as Tours/Hall.pano under Application.dataPath.
                Assert.Equal(Path.Combine(Application.dataPath, "Tours/Hall.pano"), PanoUtility.panoSrcPath);
                // The group's name must appear in the name panel inside FuncPanels on the card.
                Assert.Equal("组", holder.transform.GetComponentsInChildren<Text>(true).First(t => t.transform.parent.name == "NamePanel" && t.transform.parent.parent.name == "FuncPanels").text);
            }
            finally { Engine.isEditor = false; ab.Unload(false); }
        }
    }
}
