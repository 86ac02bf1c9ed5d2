// 009 自定义物体（.cuso / [cuso]）：载入、复写配置、每个 Actor 一个按钮，显示、隐藏、关闭，同一卡片换载另一个物体
using System.IO;
using NorriVan.Course;
using NorriVan.CustomObj;
using StandIn;
using UnityEngine;
using Xunit;

namespace NorriVan.Tests.Bundle
{
    public class CustomObjTests : BundleTest
    {
        private const string Viewer = Cells + "/TFCustomObjUICell/CustomObjViewer/Content";

        /// <summary>
        /// In the Lamp package, the bundle gives Switch, Link and Note a collider and an actor
        /// each, and Bulb is what Switch's click event turns off. The config then names the three
        /// actors and gives Link a different srcUrl, so the test can tell that config values win
        /// over bundle fields. note.txt sits in the Linux folder beside the bundle as Note's text
        /// asset.
        /// </summary>
        internal string Lamp()
        {
            string lamp = Package("Lamp", "cuso", "<Prefab><GameObject name=\"Lamp\"><Transform position=\"0,0,3\"/><Component type=\"NorriVan.CustomObj.CustomObjSrc\"/>"
                + "<GameObject name=\"Bulb\"/>"
                + "<GameObject name=\"Switch\"><Component type=\"UnityEngine.BoxCollider\"/><Component type=\"GeneralCtrller.GeneralEventActor\"><Field name=\"clickEvent\"><Call target=\"Lamp/Bulb\" method=\"SetActive\" arg=\"false\"/></Field></Component></GameObject>"
                + "<GameObject name=\"Link\"><Component type=\"UnityEngine.BoxCollider\"/><Component type=\"GeneralCtrller.GeneralSourceActor\"><Field name=\"srcUrl\" value=\"x.txt\"/></Component></GameObject>"
                + "<GameObject name=\"Note\"><Component type=\"UnityEngine.BoxCollider\"/><Component type=\"GeneralCtrller.GeneralExtTextActor\"><Field name=\"extText\"><Field name=\"textAsset\" asset=\"note.txt\"/></Field></Component></GameObject>"
                + "</GameObject></Prefab>",
                "<customObjSrc><eventActor tranPath=\"Switch\" actorName=\"关灯\"/><sourceActor tranPath=\"Link\" actorName=\"说明书\" srcUrl=\"readme.txt\"/>"
                + "<extTextActor tranPath=\"Note\" actorName=\"灯的说明\" mediaName=\"说明\"/></customObjSrc>");
            File.WriteAllText(Path.Combine(lamp, "Linux", "note.txt"), "灯很亮");
            Write("readme.txt", "链接的文本");
            return lamp;
        }

        [Fact]
        public void CustomObjectGetsOneButtonPerActorThatRunsItsEventLinkOrMedia()
        {
            Open(Lamp());
            // Loading finishes over several steps, hence the poll. The buttons must come in the
            // config's actor order.
            Until(() => Labels(Viewer).Count == 3);
            Assert.Equal(new[] { "关灯", "说明书", "灯的说明" }, Labels(Viewer));
            GameObject lamp = GameObject.Find("Lamp(Clone)");

            Press(Labelled(Viewer, "关灯"));
            Assert.False(lamp.transform.Find("Bulb").gameObject.activeSelf);
            Press(Labelled(Viewer, "灯的说明"));
            Assert.Equal("灯很亮", TextOf(View + "/TextWin/Scroll View/Text"));
            // 资源链接相对于包所在目录
            Press(Labelled(Viewer, "说明书"));
            // Showing readme.txt's text and not x.txt's proves that the config's srcUrl replaced
            // the bundle's value.
            Until(() => TextOf(View + "/TextWin/Scroll View/Text") == "链接的文本");

            // SrcBtn toggles the loaded object: the first click hides the Lamp instance and the
            // second shows it again.
            Click(Cells + "/TFCustomObjUICell/SrcBtn");
            Assert.False(lamp.activeSelf);
            Click(Cells + "/TFCustomObjUICell/SrcBtn");
            Assert.True(lamp.activeSelf);

            // 同一卡片换载另一个物体：旧物体与旧按钮都不留
            string box = Package("Box", "cuso", "<Prefab><GameObject name=\"Box\"><Component type=\"NorriVan.CustomObj.CustomObjSrc\"/>"
                + "<GameObject name=\"Lid\"><Component type=\"UnityEngine.BoxCollider\"/><Component type=\"GeneralCtrller.GeneralEventActor\"><Field name=\"actorName\" value=\"打开盖子\"/></Component></GameObject></GameObject></Prefab>", null);
            // Box comes without a config, so its single button takes its name from the actorName
            // field inside the bundle.
            Find(Cells + "/TFCustomObjUICell").GetComponent<TFCustomObjUICell>().LoadSrcUI(new TFCustomObj(box));
            Until(() => Labels(Viewer).Count == 1);
            Assert.Equal("打开盖子", Labels(Viewer)[0]);
            // This relies on UnityEngine.Object's == reporting a destroyed object as null, while
            // the variable still holds the old reference.
            Assert.True(lamp == null);

            Click(Cells + "/TFCustomObjUICell/ExitBtn");
            // Advancing one step lets the teardown started by the exit button finish before the
            // cell and the Box instance are looked up.
            Engine.Step();
            Assert.Null(Find(Cells + "/TFCustomObjUICell"));
            Assert.Null(GameObject.Find("Box(Clone)"));
        }

        [Fact]
        public void MissingBundleTakesTheFailPathAndMissingConfigKeepsTheBundleNames()
        {
            // No folder was written for Nothing[cuso], so the load must end in the failure tip
            // that names the bundle that could not be opened.
            Open(Path.Combine(dataDir, "Nothing[cuso]"));
            Until(() => Tips.StartsWith("加载失败。"));
            Assert.Contains("资源包无法打开", Tips);
            // This closes the cell that the failed load left behind before the next package is
            // opened.
            Click(Cells + "/TFCustomObjUICell/ExitBtn");
            Engine.Step();

            // Bare has no config and, unlike the Lamp actors, no BoxCollider on Lid, yet its
            // button still appears with the bundle's actorName.
            Package("Bare", "cuso", "<Prefab><GameObject name=\"Bare\"><Component type=\"NorriVan.CustomObj.CustomObjSrc\"/>"
                + "<GameObject name=\"Lid\"><Component type=\"GeneralCtrller.GeneralEventActor\"><Field name=\"actorName\" value=\"盖子\"/></Component></GameObject></GameObject></Prefab>", null);
            Open(Path.Combine(dataDir, "Bare[cuso]"));
            Until(() => Labels(Viewer).Count == 1);
            Assert.Equal("盖子", Labels(Viewer)[0]);
        }
    }
}
