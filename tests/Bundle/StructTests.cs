// 014 结构（.struct / [struct]）：部件树（折叠、选中并查看、显隐），根部件名，爆炸与复原、爆炸滑动条、重置，视图层，部件的附加媒体按钮，点击部件的选中高亮
using GeneralCtrller;
using NorriVan.Struct;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Bundle
{
    public class StructTests : BundleTest
    {
        private const string Viewer = Cells + "/WelviNixUICell/StructViewer";
        private const string Tree = Viewer + "/Scroll View/Viewport/Content";

        /// <summary>
        /// Builds a struct package in which Motor holds Shell (layer 12), Core (layer 13) and
        /// Core/Piston, each with renderer, collider and PartBody; the config adds two view-layer
        /// names, nests Piston under Core, and lists a Gone part with a child whose tranPath names
        /// no object in the prefab.
        /// </summary>
        internal string Engine3()
        {
            string part = "<Component type=\"UnityEngine.MeshRenderer\"/><Component type=\"UnityEngine.BoxCollider\"/><Component type=\"NorriVan.Struct.PartBody\"/>";
            string pkg = Package("Motor", "struct", "<Prefab><GameObject name=\"Motor\"><Transform position=\"0,0,5\"/>"
                + "<Component type=\"NorriVan.Struct.StructSrcBody\"><Field name=\"viewLayerName\"><Item value=\"a\"/><Item value=\"b\"/></Field></Component><Component type=\"NorriVan.Struct.PartBody\"/>"
                + "<GameObject name=\"Shell\" layer=\"12\"><Transform position=\"1,0,0\"/>" + part
                + "<Component type=\"GeneralCtrller.ExtTextContainer\"><Field name=\"mediaName\" value=\"外壳说明\"/><Field name=\"textAsset\" asset=\"shell.txt\"/></Component></GameObject>"
                + "<GameObject name=\"Core\" layer=\"13\"><Transform position=\"-1,0,0\"/>" + part + "<GameObject name=\"Piston\"><Transform position=\"0,1,0\"/>" + part + "</GameObject></GameObject>"
                + "</GameObject></Prefab>",
                "<structSrc><viewLayerName><layer name=\"外层\"/><layer name=\"内层\"/></viewLayerName><part name=\"电机\"><part tranPath=\"Shell\" name=\"外壳\"/>"
                + "<part tranPath=\"Core\" name=\"机芯\"><part tranPath=\"Piston\" name=\"活塞\"/></part><part tranPath=\"Gone\" name=\"无\"><part tranPath=\"Child\" name=\"无子\"/></part></part></structSrc>");
            // shell.txt is written into the package's Linux folder after Package returns, which
            // requires pkg to be the package directory; the media check later expects this text.
            System.IO.File.WriteAllText(System.IO.Path.Combine(pkg, "Linux", "shell.txt"), "铝合金外壳");
            return pkg;
        }

        [Fact]
        public void PartTreeExplodeLayersMediaAndSelection()
        {
            Open(Engine3());
            // Exactly two top-level rows, Shell and Core, are expected, so the Gone part, whose
            // transform is absent, adds no row.
            Until(() => Find(Tree) != null && Find(Tree).transform.childCount == 2);
            Assert.Equal("电机", TextOf(Viewer + "/RootPart/NameText"));
            Assert.Equal("外壳", TextOf(Tree + "/Shell/Info/NameText"));
            // Nested parts sit under the parent row's Children node and are named after their
            // transform.
            Assert.Equal("活塞", TextOf(Tree + "/Core/Children/Piston/Info/NameText"));
            Transform motor = GameObject.Find("Motor(Clone)").transform;
            Transform shell = motor.Find("Shell"), piston = motor.Find("Core/Piston");

            // 在场景中点击部件：选中高亮
            Engine.StepSeconds(1.5f);
            Camera cam = CtrllerManager.instance.myCtrller.head.myMainCam;
            // Piston's world position is turned into a screen point through the controller's main
            // camera; clicking there must enable its outline and colour its tree label.
            ClickScreen(cam.WorldToScreenPoint(piston.position));
            Assert.True(piston.GetComponent<EPOOutline.Outlinable>().enabled);
            Assert.Equal(Actor.selectedColor, Find(Tree + "/Core/Children/Piston/Info/NameText").GetComponent<Text>().color);

            // 折叠、显隐
            Click(Tree + "/Core/Info/FoldUnfoldBtn");
            Assert.False(Shown(Tree + "/Core/Children"));
            // The toggle is set in code with no frame stepped, and Shell must hide at once;
            // turning it back on restores Shell for the rest of the test.
            Find(Tree + "/Shell/Info/VisibleToggle").GetComponent<Toggle>().isOn = false;
            Assert.False(shell.gameObject.activeSelf);
            Find(Tree + "/Shell/Info/VisibleToggle").GetComponent<Toggle>().isOn = true;

            // 选中并查看部件：它的附加媒体按钮经 GeneralSourceViewAPI 打开
            Click(Tree + "/Shell/Info/NameText");
            // Selecting Shell from the tree gives it the selected outline and turns Piston's
            // outline off.
            Assert.Equal(Actor.selectedColor, shell.GetComponent<EPOOutline.Outlinable>().FrontParameters.Color);
            Assert.True(shell.GetComponent<EPOOutline.Outlinable>().enabled);
            Assert.False(piston.GetComponent<EPOOutline.Outlinable>().enabled);
            Engine.Step();
            Press(Labelled(Viewer + "/ExtMedia", "外壳说明"));
            Assert.Equal("铝合金外壳", TextOf(View + "/TextWin/Scroll View/Text"));

            // 爆炸、复原、滑动条（起点与爆炸位置之间按比例）、重置
            Vector3 ori = piston.localPosition;
            Click(Viewer + "/ExplodeBtn");
            Engine.StepSeconds(0.6f);
            Vector3 exploded = piston.localPosition;
            Assert.NotEqual(ori, exploded);
            Click(Viewer + "/ExplodeBtn");
            Engine.StepSeconds(0.6f);
            Assert.Equal(ori, piston.localPosition);
            Find(Viewer + "/ExplodeSlider").GetComponent<Slider>().value = 0.5f;
            Assert.True(Vector3.Distance((ori + exploded) / 2, piston.localPosition) < 0.001f);
            Click(Viewer + "/ResetBtn");
            Engine.StepSeconds(0.6f);
            Assert.Equal(ori, piston.localPosition);

            // 视图层：第二层（Unity 层 13）关掉
            Assert.Equal("外层", TextOf(Viewer + "/ViewLayer/LayerToggle/Label"));
            // Child 1 of ViewLayer is the second toggle, and Engine3 put Core on layer 13, so Core
            // is the object expected to go inactive.
            Find(Viewer + "/ViewLayer").transform.GetChild(1).GetComponent<Toggle>().isOn = false;
            Assert.False(motor.Find("Core").gameObject.activeSelf);

        }
    }
}
