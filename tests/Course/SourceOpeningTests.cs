// 008 打开资源：http 图片集的相对行、主体已卸载的场景再打开、媒体窗口标题、按 url 打开的主题课名称（解析失败的课程提示文件名）、
// 焦点移走后卡片按钮一次即显示、ISVR 适配器记下的资源编号、命令行上的启动参数不当作资源
using System;
using System.Diagnostics;
using System.IO;
using NorriVan.Course;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace NorriVan.Tests.Course
{
    public class SourceOpeningTests : CourseTest
    {
        /// <summary>
        /// Opened sources get their cards here, for example TFCustomObjUICell for a custom-object
        /// package.
        /// </summary>
        private const string Cells = View + "/ActiveSrcList";

        /// <summary>A custom-object package NAME[cuso]/Linux/NAME.cuso (root NAME with the given children) and its config NAME.xml.</summary>
        private string Cuso(string name, string children, string config)
        {
            // The prefab text's root carries CustomObjSrc and the config sits beside the Linux
            // folder; the folder path that is returned is what GeneralLoad takes.
            Write(name + "[cuso]/Linux/" + name + ".cuso", "<Prefab><GameObject name=\"" + name + "\"><Component type=\"NorriVan.CustomObj.CustomObjSrc\"/>" + children + "</GameObject></Prefab>");
            Write(name + "[cuso]/" + name + ".xml", config);
            return Path.Combine(dataDir, name + "[cuso]");
        }

        /// <summary>
        /// The prefab names its scene and a root called CussRoot plus the name, so a test can tell
        /// by GameObject.Find which scene is loaded.
        /// </summary>
        private string Cuss(string name)
        {
            Write(name + "[cuss]/Linux/" + name + ".cuss", "<Prefab scene=\"" + name + "\"><GameObject name=\"CussRoot" + name + "\"><Component type=\"NorriVan.CustomScene.CustomSceneSrc\"/></GameObject></Prefab>");
            Write(name + "[cuss]/" + name + ".xml", "<customSceneSrc/>");
            return Path.Combine(dataDir, name + "[cuss]");
        }

        [Fact]
        public void HttpPictureSetOpensItsRelativeLines()
        {
            // The list holds names relative to the .pics file, one per line; the server below
            // serves dataDir, so they resolve to server.url + "botany/leaf.png" and the like.
            Write("botany/plant.pics", "leaf.png\nroot.png\n");
            WritePng("botany/leaf.png");
            WritePng("botany/root.png");
            using DataServer server = DataServer.Start(dataDir);
            CourseSrcUtility.instance.GeneralLoad(server.url + "botany/plant.pics");
            // The wait also ends on the failure tip, so a failed load shows up as a wrong page
            // text and not as a time-out; "1/2" means the first of the two listed pictures is
            // shown.
            Until(() => Shown(View + "/ImagesWin") || Tips.StartsWith("资源加载失败"));
            Assert.Equal("1/2", TextOf(View + "/ImagesWin/PageText"));
        }

        [Fact]
        public void SceneUnloadedByAnotherSceneLoadsAgainFromTheSubjectList()
        {
            // Each src becomes a row named after its name attribute, which the clicks below use as
            // paths.
            CourseSrcUtility.instance.GeneralLoad(Write("scenes.subject", "<subject id=\"s\" name=\"场景\"><intro>i</intro><src name=\"大厅\" url=\"" + Cuss("Hall")
                + "\"/><src name=\"展室\" url=\"" + Cuss("Room") + "\"/></subject>"));
            Until(() => Find(Rows + "/展室") != null);
            Click(Rows + "/大厅");
            Until(() => GameObject.Find("CussRootHall") != null);
            // Opening Room replaces Hall as the active scene, so Hall's content is unloaded before
            // the next click.
            Click(Rows + "/展室");
            Until(() => SceneManager.GetActiveScene().name == "Room" && GameObject.Find("CussRootRoom") != null);
            // The wait checks both the active scene name and Hall's root object, so clicking the
            // row must load the scene again and not only mark it active.
            Click(Rows + "/大厅");
            Until(() => SceneManager.GetActiveScene().name == "Hall" && GameObject.Find("CussRootHall") != null);
        }

        [Fact]
        public void MediaWindowIsTitledWithTheConfiguredMediaName()
        {
            // The Pic child has a collider and a picture actor whose asset is leaf.png; the config
            // names that child by tranPath and gives it an actorName and a different mediaName.
            string leaf = Cuso("Leaf", "<GameObject name=\"Pic\"><Component type=\"UnityEngine.BoxCollider\"/><Component type=\"GeneralCtrller.GeneralExtPictureActor\">"
                + "<Field name=\"extPicture\"><Field name=\"picture\" asset=\"leaf.png\"/></Field></Component></GameObject>",
                "<customObjSrc><extPictureActor tranPath=\"Pic\" actorName=\"叶片图\" mediaName=\"叶片\"/></customObjSrc>");
            // The asset reference resolves inside the Linux folder beside Leaf.cuso, so the
            // picture is written there.
            WritePng("Leaf[cuso]/Linux/leaf.png");
            CourseSrcUtility.instance.GeneralLoad(leaf);
            Until(() => Find(Cells + "/TFCustomObjUICell/CustomObjViewer/Content/ExtMediaActorBtn(Clone)") != null);
            Click(Cells + "/TFCustomObjUICell/CustomObjViewer/Content/ExtMediaActorBtn(Clone)");
            // The title must be the configured mediaName, not the actorName.
            Assert.Equal("叶片", TextOf(View + "/ImageWin/TitleText"));
        }

        [Fact]
        public void SubjectOpenedByUrlIsTitledWithItsOwnNameAndABrokenCourseTipsItsFileName()
        {
            // A subject opened on its own has no course around it, so its own name becomes the
            // window title.
            CourseSrcUtility.instance.GeneralLoad(Write("botany.subject", "<subject id=\"b\" name=\"植物学\"><intro>i</intro></subject>"));
            Until(() => Shown(View + "/CourseWin"));
            Assert.Equal("植物学", TextOf(View + "/CourseWin/TitleText"));

            // The XML stops in the middle, so parsing fails; the tip shows the file name without
            // its extension, not the course name in the XML.
            CourseSrcUtility.instance.GeneralLoad(Write("broken.course", "<course id=\"x\" name=\"坏\"><intro>i</intro><content><chapter name=\"c\">"));
            Until(() => Tips.StartsWith("资源加载失败"));
            Assert.Equal("资源加载失败：broken", Tips);
        }

        [Fact]
        public void CardHiddenByAnotherFocusShowsAgainWithOneClick()
        {
            // Loading Box after Lamp leaves Lamp inactive; a single press on the card button at
            // that path must make Lamp active again.
            CourseSrcUtility.instance.GeneralLoad(Cuso("Lamp", "", "<customObjSrc/>"));
            Until(() => GameObject.Find("Lamp(Clone)") != null);
            GameObject lamp = GameObject.Find("Lamp(Clone)");
            CourseSrcUtility.instance.GeneralLoad(Cuso("Box", "", "<customObjSrc/>"));
            Until(() => GameObject.Find("Box(Clone)") != null);
            Assert.False(lamp.activeSelf);
            Click(Cells + "/TFCustomObjUICell/SrcBtn");
            Assert.True(lamp.activeSelf);
        }

        [Fact]
        public void IsvrAdapterRecordsTheSourceByItsOwnName()
        {
            // The config's srcInfoForExtDataServer node is for id smartedu and not isvr, and the
            // request url ends with srcid=Bench, the package's own name.
            ISVRAdapter isvr = SystemSetting.Instance.gameObject.AddComponent<ISVRAdapter>();
            CourseSrcUtility.instance.GeneralLoad(Cuso("Bench", "", "<customObjSrc><srcInfoForExtDataServer id=\"smartedu\" srcID=\"S1\"/></customObjSrc>"));
            Until(() => isvr.srcInfo != null);
            Assert.EndsWith("&srcid=Bench", isvr.GetRequestUrl4SubmitOpData());
        }

        [Fact]
        public void LaunchArgumentOnThePlayersCommandLineIsNotOpenedAsASource()
        {
            // The player runs as its own dotnet process with the launch argument, so the argument
            // reaches it as it would on a real command line.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "NorriVanPlayer.dll"));
            start.ArgumentList.Add("ext=ilabx&src=S5");
            // XDG_CONFIG_HOME is the standard config folder variable; pointing it at the test
            // folder keeps the child's files there.
            start.Environment["XDG_CONFIG_HOME"] = persistentDir;
            using Process player = Process.Start(start);
            // The player reads commands from standard input; closing the stream after them sends
            // end-of-input.
            player.StandardInput.Write("wait 2\nquit\n");
            player.StandardInput.Close();
            // Standard error is drained in the background so the child cannot block on a full
            // error pipe while standard output is being read to the end.
            _ = player.StandardError.ReadToEndAsync();
            string output = player.StandardOutput.ReadToEnd();
            player.WaitForExit();
            // The catalog name in the output shows startup went on normally, and the missing
            // "unsupported type" message shows the argument was not opened as a source.
            Assert.Contains("CourseCatalog.lib", output);
            Assert.DoesNotContain("暂时不支持该类型的资源", output);
        }
    }
}
