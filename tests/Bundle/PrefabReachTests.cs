// 卡片预制件可用鼠标够到：结构的爆炸滑动条可拖动，全景正前方的热点可按下（卡片行在屏幕右上角，不挡正前方）
using System.Linq;
using NorriVan.Pano;
using StandIn;
using UnityEngine;
using Xunit;

namespace NorriVan.Tests.Bundle
{
    /// <summary>
    /// Both tests reach the card's controls only through simulated mouse input, so they fail if the
    /// card row covers or misses the slider handle or the hotspot.
    /// </summary>
    public class PrefabReachTests : BundleTest
    {
        /// <summary>Mouse press at a screen point, a move while held, release.</summary>
        private static void Drag(Vector3 from, Vector3 to)
        {
            // Each phase gets its own frame, so press, move and release reach the input handling
            // separately; three frames pass with the button still held at the target before it is
            // released.
            Input.SetMousePosition(from); Engine.Step();
            Input.PressMouse(0); Engine.Step();
            Input.SetMousePosition(to); Engine.Step(3);
            Input.ReleaseMouse(0); Engine.Step();
        }

        [Fact]
        public void DraggingTheExplodeSliderSpreadsTheParts()
        {
            string part = "<Component type=\"UnityEngine.MeshRenderer\"/><Component type=\"UnityEngine.BoxCollider\"/><Component type=\"NorriVan.Struct.PartBody\"/>";
            Open(Package("Motor", "struct", "<Prefab><GameObject name=\"Motor\"><Transform position=\"0,0,5\"/><Component type=\"NorriVan.Struct.StructSrcBody\"/><Component type=\"NorriVan.Struct.PartBody\"/>"
                + "<GameObject name=\"Shell\"><Transform position=\"1,0,0\"/>" + part + "</GameObject><GameObject name=\"Core\"><Transform position=\"-1,0,0\"/>" + part + "</GameObject></GameObject></Prefab>",
                "<structSrc><part name=\"电机\"><part tranPath=\"Shell\" name=\"外壳\"/><part tranPath=\"Core\" name=\"机芯\"/></part></structSrc>"));
            const string Slider = Cells + "/WelviNixUICell/StructViewer/ExplodeSlider";
            // Waits until both the slider and the instantiated clone exist, then lets 1.5 s pass
            // before the shell's start position is read.
            Until(() => Find(Slider) != null && GameObject.Find("Motor(Clone)") != null);
            Engine.StepSeconds(1.5f);
            Transform shell = GameObject.Find("Motor(Clone)").transform.Find("Shell");
            Vector3 ori = shell.localPosition;
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in that order,
            // so averaging track[2] and track[3] gives the middle of the right edge of the handle
            // area.
            Vector3[] track = new Vector3[4];
            ((RectTransform)Find(Slider + "/Handle Slide Area").transform).GetWorldCorners(track);
            // The drag starts on the handle itself and ends at that right edge, which the next
            // assert expects to push the value to exactly 1.
            Drag(Find(Slider + "/Handle Slide Area/Handle").transform.position, (track[2] + track[3]) / 2);
            Assert.Equal(1f, Find(Slider).GetComponent<UnityEngine.UI.Slider>().value);
            // Shell must end up more than 0.1 from where it was, so the slider has to move the
            // parts and not only its own value.
            Assert.True(Vector3.Distance(ori, shell.localPosition) > 0.1f);
        }

        [Fact]
        public void AHotspotStraightAheadIsPressedWithTheMouse()
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dataDir, "tour_PanoSrc"));
            WritePng("tour_PanoSrc/hall.png");
            // One group holds one node, 0-0, which is also mainPanoNodeID; its single ext actor
            // has both rotation offsets at 0, matching the straight-ahead press below, and its one
            // event carries the text the test waits for.
            Open(Write("tour.pano", "{\"name\":\"全景\",\"mainPanoNodeID\":\"0-0\",\"panoGroups\":[{\"name\":\"一楼\",\"panoNodes\":[{\"id\":\"0-0\",\"name\":\"大厅\",\"url\":\"hall.png\","
                + "\"extActors\":[{\"actorName\":\"说明\",\"rotOffsetX\":0,\"rotOffsetY\":0,\"targetEvents\":[{\"eventType\":0,\"eventPara\":\"这是大厅\"}]}],\"extPanoNodes\":[]}]}]}"));
            const string Intro = Cells + "/TFPanoUICell/PanoNodeIntroViewer/Content";
            Until(() => Object.FindObjectOfType<PanoExtEventActor>() != null && !Find("[BaseManager]/PanoSourcePlayer/FadeScreen").activeSelf);
            Engine.StepSeconds(0.5f);
            // The start and end points are the same, so here the Drag helper makes a plain click
            // with no movement.
            Drag(new Vector3(960, 540, 0), new Vector3(960, 540, 0));
            // Success is read from the intro viewer's Text children, one of which must show the
            // event's text.
            Until(() => Find(Intro).GetComponentsInChildren<UnityEngine.UI.Text>().Any(t => t.text == "这是大厅"));
            Assert.True(Shown(Cells + "/TFPanoUICell/PanoSourceMainViewer"));
        }
    }
}
