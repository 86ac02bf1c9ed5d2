// 012 全景：从启动场景经 CourseSrcUtility 打开临时目录中做的 .pano 游览（图片、缩略图、地图、音频、简介、模型包）、单张图、视频与直播流
using System.IO;
using System.Linq;
using GeneralCtrller;
using NorriVan.Pano;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.InterAniPano
{
    /// <summary>
    /// Tests of the pano source: most of them write a tour or media into dataDir, open it through
    /// the course entry points and drive the catalogue, map, intro viewer and hotspots of
    /// PanoSourcePlayer.
    /// </summary>
    public class PanoJobsTests : NorriVan.Tests.Course.CourseTest
    {
        const string Cell = View + "/ActiveSrcList/TFPanoUICell";
        const string Main = Cell + "/PanoSourceMainViewer";
        const string Intro = Cell + "/PanoNodeIntroViewer";
        /// <summary>
        /// ExtActors holds the hotspot objects spawned for the node on show.
        /// </summary>
        const string Actors = "[BaseManager]/PanoSourcePlayer/ExtActorsManager/ExtActors";

        static PanoSourcePlayer Player => PanoSourcePlayer.Instance;
        /// <summary>
        /// The parent of the controller's head is the rig whose pose the tour changes and must
        /// restore on exit.
        /// </summary>
        static Transform Avatar => CtrllerManager.instance.myCtrller.head.transform.parent;

        private string WriteWav(string name)
        {
            // A 44-byte canonical WAV header is followed by 8000 zero data bytes.
            byte[] wav = new byte[44 + 8000];
            System.Text.Encoding.ASCII.GetBytes("RIFF").CopyTo(wav, 0); System.Text.Encoding.ASCII.GetBytes("WAVEfmt ").CopyTo(wav, 8);
            // The fmt chunk is 16 bytes long, with format 1 (PCM) and a single channel.
            System.BitConverter.GetBytes(16).CopyTo(wav, 16); System.BitConverter.GetBytes((short)1).CopyTo(wav, 20); System.BitConverter.GetBytes((short)1).CopyTo(wav, 22);
            // The sample rate is 8000 Hz with 16-bit samples: block align 2 and byte rate 8000 × 2
            // = 16000, so the 8000 data bytes hold 4000 samples, half a second of silence.
            System.BitConverter.GetBytes(8000).CopyTo(wav, 24); System.BitConverter.GetBytes(16000).CopyTo(wav, 28); System.BitConverter.GetBytes((short)2).CopyTo(wav, 32); System.BitConverter.GetBytes((short)16).CopyTo(wav, 34);
            System.Text.Encoding.ASCII.GetBytes("data").CopyTo(wav, 36); System.BitConverter.GetBytes(8000).CopyTo(wav, 40);
            // name is relative to dataDir, for example tour_PanoSrc/hall.wav, and the full path is
            // returned; the clip name seen by the player is hall.
            string path = Path.Combine(dataDir, name);
            File.WriteAllBytes(path, wav);
            return path;
        }

        /// <summary>A tour of one group with two nodes (main node 0-1), a group map and a tour map; media in tour_PanoSrc/.</summary>
        private string WriteTour(string name = "tour")
        {
            // Each tour's media folder is its name plus _PanoSrc/; file names inside the .pano are
            // relative to this folder.
            string m = name + "_PanoSrc/";
            // Creating the nested hall_IntroSrc folder creates the tour's media folder along with
            // it.
            Directory.CreateDirectory(Path.Combine(dataDir, m, "hall_IntroSrc"));
            // The tests check a width of 3 on both the screen texture and the thumbnail, which is
            // the width of the images WritePng writes.
            foreach (string png in new[] { "hall.png", "corridor.png", "t.png", "map.png", "hall_IntroSrc/pic.png" }) WritePng(m + png);
            WriteWav(m + "hall.wav"); WriteWav(m + "g.wav");
            Write(m + "readme.txt", "全景里打开的说明");
            // Nodes and events refer to this file as @hall.intro; a value without the @ is shown
            // as literal text, like 这是大厅 below.
            Write(m + "hall.intro", "<intro><text>大厅介绍</text><img>pic.png</img><link url=\"https://example.org/\">官网</link></intro>");
            // model.ab is written in the text prefab form that the StandIn stack reads; its root
            // Pump appears as Pump(Clone), which Model looks for.
            Write(m + "model.ab", "<Prefab><GameObject name=\"Pump\"><Component type=\"UnityEngine.MeshRenderer\"/></GameObject></Prefab>");
            // ev builds one hotspot event. In the tests below type 0 shows an intro, type 1 opens
            // readme.txt as a platform source and type 3 shows model.ab.
            string ev(int type, string para) => "{\"eventType\":" + type + ",\"eventPara\":\"" + para + "\"}";
            // Node ids are group-node; the main node 0-1 has two event hotspots and no node links,
            // so the tour opens with two actors, while 0-0 has a yaw offset of 30 and one link
            // back to 0-1.
            return Write(name + ".pano", "{\"name\":\"演示全景\",\"intro\":\"欢迎\",\"showIntroAtStart\":true,\"mainPanoNodeID\":\"0-1\",\"panoGroups\":[{\"name\":\"一楼\",\"intro\":\"一楼简介\",\"bgAudioUrl\":\"g.wav\","
                + "\"panoMap\":{\"name\":\"一楼地图\",\"mapImageUrl\":\"map.png\",\"panoMapPoints\":[{\"name\":\"大厅\",\"targetNodeID\":\"0-0\",\"posX\":10,\"posY\":20,\"rot\":0}]},\"panoNodes\":["
                + "{\"id\":\"0-0\",\"name\":\"大厅\",\"intro\":\"@hall.intro\",\"url\":\"hall.png\",\"thumbnail\":\"t.png\",\"bgAudioUrl\":\"hall.wav\",\"viewRotOffsetY\":30,\"viewrotOffsetX\":0,"
                + "\"extActors\":[{\"billboard\":true,\"actorName\":\"说明\",\"rotOffsetX\":0,\"rotOffsetY\":0,\"targetEvents\":[" + ev(0, "这是大厅") + "]}],\"extPanoNodes\":[{\"rotOffsetX\":0,\"rotOffsetY\":-45,\"targetNodeID\":\"0-1\"}]},"
                + "{\"id\":\"0-1\",\"name\":\"走廊\",\"url\":\"corridor.png\",\"extActors\":[{\"actorName\":\"资料\",\"rotOffsetX\":0,\"rotOffsetY\":15,\"targetEvents\":[" + ev(1, "readme.txt") + "," + ev(3, "model.ab") + "]},"
                + "{\"actorName\":\"图文\",\"rotOffsetX\":0,\"rotOffsetY\":-20,\"targetEvents\":[" + ev(0, "@hall.intro") + "]}],\"extPanoNodes\":[]}]}],"
                + "\"panoMap\":{\"name\":\"总图\",\"mapImageUrl\":\"map.png\",\"panoMapPoints\":[{\"name\":\"走廊\",\"targetNodeID\":\"0-1\",\"posX\":0,\"posY\":0,\"rot\":0}]}}");
        }

        /// <summary>A .pano opens by its extension; a single image, video or stream as a source typed pano (as a course entry gives it).</summary>
        private void Open(string url)
        {
            // Anything not ending in .pano is wrapped in a TFPano and opened as a course source,
            // which is how images, videos and rtmp streams are given here.
            if (url.EndsWith(".pano")) NorriVan.Course.CourseSrcUtility.instance.GeneralLoad(url);
            else NorriVan.Course.GeneralSourceViewAPI.Instance.OpenTFSrcCell(new NorriVan.Course.TFPano(url), null, null);
            // A tour counts as open once a catalogue row is lit; a single image or video counts
            // once its screen is active.
            Until(() => CurNode != null || Find("[BaseManager]/PanoSourcePlayer/ScreenPivot/ImageScreen").activeSelf || Find("[BaseManager]/PanoSourcePlayer/ScreenPivot/VideoScreen").activeSelf);
            // The fade screen is waited out as well, since the node switch finishes behind it.
            Until(() => !Find("[BaseManager]/PanoSourcePlayer/FadeScreen").activeSelf);
        }

        /// <summary>The current node: the lit row of the catalogue.</summary>
        static string CurNode => Find(Main + "/NodesViewer/Groups")?.GetComponentsInChildren<Button>(true).Where(b => b.transform.childCount > 0 && b.transform.GetChild(0).name == "Highlight" && b.transform.GetChild(0).gameObject.activeSelf).Select(b => b.transform.Find("NamePanel/Text").GetComponent<Text>().text).FirstOrDefault();
        static GameObject Model => Engine.SceneRoots().FirstOrDefault(r => r.name == "Pump(Clone)");
        /// <summary>
        /// Rows are matched by their displayed name; First throws when no row has that name.
        /// </summary>
        static Transform NodeRow(string name) => Find(Main + "/NodesViewer/Groups").GetComponentsInChildren<Button>(true).First(b => b.transform.Find("NamePanel/Text") != null && b.transform.Find("NamePanel/Text").GetComponent<Text>().text == name).transform;
        static void ClickObj(Component c) { UnityEngine.EventSystems.ExecuteEvents.Execute(c.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler); Engine.Step(); }
        /// <summary>
        /// The alpha of the video screen's material is how the fade in and fade out of videos are
        /// measured.
        /// </summary>
        static float VideoAlpha => Find("[BaseManager]/PanoSourcePlayer/ScreenPivot/VideoScreen").GetComponent<Renderer>().material.color.a;
        /// <summary>
        /// Texts under the intro content are joined with |, so a text plus a link reads 大厅介绍|官网.
        /// </summary>
        static string IntroTexts => string.Join("|", Find(Intro + "/Content").GetComponentsInChildren<Text>().Select(t => t.text));

        /// <summary>The press of the controller's hand on a hotspot (Hand.cs gives its func-button press to the hovered actor).</summary>
        static void ClickHotspot(Transform hotspot)
        {
            // The actor's func-button handler is called directly with the main hand, then two
            // frames are stepped for the node change or event to take effect.
            hotspot.GetComponent<Actor>().DoWnFuncBtnDn(CtrllerManager.instance.myCtrller.mainHand);
            Engine.Step(2);
        }

        [Fact]
        public void ATourOpensWithItsCatalogueMainNodeIntroAndHotspots()
        {
            Open(WriteTour());
            // The main node is 0-1, so the tour opens on 走廊 rather than on the first node listed.
            Assert.Equal("走廊", CurNode);
            Assert.Equal("一楼", TextOf(Main + "/NodesViewer/Groups/PanoGroup(Clone)/FuncPanels/NamePanel/Text"));
            Assert.Equal(2, Find(Main + "/NodesViewer/Groups/PanoGroup(Clone)/Children").transform.childCount);
            Assert.True(NodeRow("走廊").GetChild(0).gameObject.activeSelf);     // the current node is lit
            Assert.Equal(3, NodeRow("大厅").Find("Thumbnail").GetComponent<Image>().sprite.texture.width);   // thumbnail from tour_PanoSrc/
            Assert.Equal("欢迎", IntroTexts);                                   // intro shown at start
            Assert.Equal(3, ((Texture2D)Find("[BaseManager]/PanoSourcePlayer/ScreenPivot/ImageScreen").GetComponent<Renderer>().material.mainTexture).width);
            Transform actors = Find(Actors).transform;
            Assert.Equal(2, actors.childCount);
            // Each hotspot is placed 15 m from the origin, so the position's magnitude is checked
            // against 15.
            Assert.True(Mathf.Abs(actors.GetChild(0).position.magnitude - 15f) < 0.01f);    // hotspots on a 15 m sphere
        }

        [Fact]
        public void NodesAreReachedFromTheCatalogueTheMapAndAHotspot()
        {
            // The rig is given a known pose before the tour opens, so exiting can be checked
            // against that pose.
            Avatar.position = new Vector3(1, 2, 3);
            Avatar.rotation = Quaternion.Euler(0, 40, 0);
            Vector3 position = Avatar.position, scale = Avatar.localScale;
            Open(WriteTour());
            ClickObj(NodeRow("大厅"));
            Until(() => !Find("[BaseManager]/PanoSourcePlayer/FadeScreen").activeSelf);
            Assert.Equal("大厅", CurNode);
            // 大厅 has viewRotOffsetY 30, and the rig's local yaw ends at -30 (DeltaAngle makes 330
            // count as well).
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(Avatar.localEulerAngles.y, -30)) < 0.01f);    // view turned to the node's offset
            Until(() => Player.bgAudioSource.clip != null && Player.bgAudioSource.isPlaying);
            // Opening the node plays its own music, hall.wav, whose clip takes the file's name.
            Assert.Equal("hall", Player.bgAudioSource.clip.name);

            Click(Main + "/MapBtn");                                           // no active group: the tour map
            Assert.Equal("总图", TextOf(Cell + "/MapGuideViewer/NameText"));
            Until(() => Find(Cell + "/MapGuideViewer/MapImage").GetComponent<Image>().sprite != null);
            // The tour map's single point targets 0-1, so clicking it returns to 走廊.
            Click(Cell + "/MapGuideViewer/MapImage/MapPoint(Clone)");
            Until(() => CurNode == "走廊" && !Find("[BaseManager]/PanoSourcePlayer/FadeScreen").activeSelf);

            ClickObj(NodeRow("大厅"));
            Until(() => !Find("[BaseManager]/PanoSourcePlayer/FadeScreen").activeSelf);
            Click(Intro + "/CloseBtn");                                        // the start intro is in front of the view
            Engine.StepSeconds(0.4f);
            // At 大厅 the only link hotspot leads to 0-1, so the first PanoExtNodeActor goes to 走廊.
            Transform toCorridor = Find(Actors).GetComponentsInChildren<PanoExtNodeActor>().First().transform;
            ClickHotspot(toCorridor);
            Assert.Equal("走廊", CurNode);

            Player.ExitPanoSpace();                                            // back to the pose before the tour, not that of a node
            Assert.True(Vector3.Distance(position, Avatar.position) < 0.01f);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 40, 0), Avatar.rotation) < 0.01f);
            Assert.Equal(scale, Avatar.localScale);
        }

        [Fact]
        public void HotspotEventsShowIntrosOpenSourcesAndShowModels()
        {
            Open(WriteTour());
            Engine.StepSeconds(0.5f);
            // The hotspots of node 0-1 keep their declared order: [0] is 资料, with the readme and
            // model events, and [1] is 图文, with @hall.intro.
            PanoExtEventActor[] events = Find(Actors).GetComponentsInChildren<PanoExtEventActor>();
            ClickHotspot(events[1].transform);                                  // @hall.intro: text, image and link
            Engine.StepSeconds(1f);
            Assert.Equal("大厅介绍|官网", IntroTexts);
            // The intro image loads asynchronously, so its sprite is waited for rather than
            // asserted at once.
            Until(() => Find(Intro + "/Content").GetComponentsInChildren<Image>().Any(i => i.sprite != null));
            Click(Intro + "/CloseBtn");
            Engine.StepSeconds(0.4f);
            ClickHotspot(events[0].transform);                                  // opens a platform source, then a model in front
            Until(() => Shown(View + "/TextWin") && Model != null);
            Assert.Equal("全景里打开的说明", TextOf(View + "/TextWin/Scroll View/Text"));
            // The model is placed 15 m along the rig's forward direction.
            Assert.True(Vector3.Distance(Avatar.position + Avatar.forward * 15f, Model.transform.position) < 0.01f);
            Assert.True(Find(Cell + "/PanoABModelViewer").GetComponent<CanvasGroup>().interactable);
            Click(Cell + "/PanoABModelViewer/CloseBtn");
            Engine.Step();
            // Model is found again through the scene roots, so it is null once Pump(Clone) is gone
            // after the close.
            Assert.True(Model == null);

            ClickObj(NodeRow("大厅"));
            Until(() => CurNode == "大厅" && !Find("[BaseManager]/PanoSourcePlayer/FadeScreen").activeSelf);
            // At 大厅 the only event hotspot carries the literal text 这是大厅.
            ClickHotspot(Find(Actors).GetComponentsInChildren<PanoExtEventActor>().First().transform);   // literal intro text
            Until(() => IntroTexts == "这是大厅");
        }

        [Fact]
        public void TheMainViewerTurnsPlaysAndSwitchesAudio()
        {
            Open(WriteTour());
            Transform pivot = Find("[BaseManager]/PanoSourcePlayer/ScreenPivot").transform;
            // Slider value p maps to a yaw of 360 - 360p, so 0.25 gives 270.
            Find(Main + "/ProgressSlider").GetComponent<Slider>().value = 0.25f;     // slider to yaw: 360 - 360p
            Assert.True(Mathf.Abs(pivot.localEulerAngles.y - 270f) < 0.01f);
            Click(Main + "/PlayToggle");                                              // image: auto-rotate at -10°/s
            Engine.StepSeconds(1f);
            // One second at -10°/s takes the yaw from 270 to 260.
            Assert.True(Mathf.Abs(pivot.localEulerAngles.y - 260f) < 0.5f);
            // The slider follows the rotation: a yaw of 260 gives (360 - 260) / 360 = 100/360.
            Assert.True(Mathf.Abs(Find(Main + "/ProgressSlider").GetComponent<Slider>().value - 100f / 360f) < 0.01f);

            // The group's AudioBtn switches the music from the node's to the group's g.wav.
            ClickObj(Find(Main + "/NodesViewer/Groups/PanoGroup(Clone)/FuncPanels/FuncPanel/AudioBtn").GetComponent<Button>());   // the group's music loads
            Until(() => Player.bgAudioSource.clip != null && Player.bgAudioSource.clip.name == "g" && Player.bgAudioSource.isPlaying);
            TFPanoUICell card = Object.FindObjectOfType<TFPanoUICell>();
            card.HideSrc(); card.ShowSrc();                                           // 隐藏再显示：音乐接着播放
            Assert.True(Player.bgAudioSource.isPlaying);
            Click(Main + "/BgAudioToggle");
            Assert.False(Player.bgAudioSource.isPlaying);
            card.HideSrc(); card.ShowSrc();                                           // 暂停后的音乐不被重新播放
            Assert.False(Player.bgAudioSource.isPlaying);
            ClickObj(Find(Main + "/NodesViewer/Groups/PanoGroup(Clone)/FuncPanels/FuncPanel/IntroBtn").GetComponent<Button>());
            Until(() => IntroTexts == "一楼简介");
            // Folding the group hides its node rows, though they stay in the hierarchy for NodeRow
            // to find.
            ClickObj(Find(Main + "/NodesViewer/Groups/PanoGroup(Clone)/FuncPanels/FoldToggle").GetComponent<Toggle>());
            Assert.False(NodeRow("大厅").gameObject.activeSelf);
            Click(Main + "/CatelogBtn");
            Engine.StepSeconds(0.4f);
            // After 0.4 s the catalogue button has faded the nodes viewer fully out.
            Assert.Equal(0f, Find(Main + "/NodesViewer").GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void AnImageAVideoAStreamAndASecondTourOpen()
        {
            Open(WritePng("single.png"));
            Until(() => Find("[BaseManager]/PanoSourcePlayer/ScreenPivot/ImageScreen").GetComponent<Renderer>().material.mainTexture != null);
            Assert.Equal(3, ((Texture2D)Find("[BaseManager]/PanoSourcePlayer/ScreenPivot/ImageScreen").GetComponent<Renderer>().material.mainTexture).width);
            Click(Cell + "/ExitBtn");
            // The image texture is recorded after the exit, so the test can follow it when the
            // next image replaces it.
            Texture first = Find("[BaseManager]/PanoSourcePlayer/ScreenPivot/ImageScreen").GetComponent<Renderer>().material.mainTexture;
            Open(WritePng("other.png"));
            Until(() => Find("[BaseManager]/PanoSourcePlayer/ScreenPivot/ImageScreen").GetComponent<Renderer>().material.mainTexture != first);
            // Unity's == reports a destroyed object as null, which is how the test sees the old
            // texture was freed.
            Engine.Step(); Assert.True(first == null);                        // 换图后上一张下载的贴图已销毁
            Click(Cell + "/ExitBtn");

            // The video file is empty and is played by the MediaPlayer under PanoVideoRenderer.
            string video = Write("v.mp4", "");
            Open(video);
            RenderHeads.Media.AVProVideo.MediaPlayer mp = Find("[BaseManager]/PanoSourcePlayer/PanoVideoRenderer").GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();
            const string Bar = "[BaseManager]/PanoSourcePlayer/PanoVideoRenderer/VideoBar";
            Until(() => mp.Control.IsPlaying());
            Assert.True(Shown(Bar));
            Click(Bar + "/PauseBtn"); Assert.False(mp.Control.IsPlaying());
            Click(Bar + "/PlayBtn"); Assert.True(mp.Control.IsPlaying());
            Click(Bar + "/MuteBtn"); Assert.True(mp.Control.IsMuted());
            Click(Bar + "/StopBtn"); Assert.False(mp.Control.IsPlaying());
            Engine.StepSeconds(1); Assert.Equal(0f, VideoAlpha);                 // 停止后画面淡出
            Click(Cell + "/ExitBtn");

            Open(video);                                                       // 停止后再打开的视频淡入可见
            Until(() => mp.Control.IsPlaying());
            Assert.Equal(1f, VideoAlpha);
            Click(Bar + "/StopBtn"); Engine.StepSeconds(1);
            Click(Cell + "/ExitBtn");

            // The rtmp address is not a file; it goes through the same TFPano path as a local
            // video.
            Open("rtmp://127.0.0.1/live/demo");
            Until(() => mp.Control.IsPlaying());
            Assert.Equal(1f, VideoAlpha);                                      // 直播流同样淡入
            Click(Cell + "/ExitBtn");

            Open(WriteTour("a"));
            Click(Cell + "/ExitBtn");
            Open(WriteTour("b"));                                              // same node ids: the id table starts afresh
            // The wait passes only once the source path is b.pano and the main node 0-1 is lit
            // again.
            Until(() => PanoUtility.panoSrcPath.EndsWith("b.pano") && CurNode == "走廊");
        }

        [Fact]
        public void ASceneAuthoredTourConvertsWithHotspotsWhereTheyStand()
        {
            // The hierarchy Scene/Tour/G/N mirrors a tour authored in a scene: source, group,
            // node, and hotspots placed as the node's children.
            GameObject root = new GameObject("Scene"), src = new GameObject("Tour");
            src.transform.SetParent(root.transform);
            src.AddComponent<PanoSrcMono>().srcName = "场景全景";
            GameObject group = new GameObject("G"); group.transform.SetParent(src.transform); group.AddComponent<PanoGroupMono>().groupName = "组";
            GameObject node = new GameObject("N"); node.transform.SetParent(group.transform);
            PanoNodeMono nm = node.AddComponent<PanoNodeMono>(); nm.nodeName = "点"; nm.url = WritePng("n.png");
            // A local position of (0,5,-10) is above and behind the node's viewpoint.
            GameObject behind = new GameObject("A"); behind.transform.SetParent(node.transform); behind.transform.localPosition = new Vector3(0, 5, -10);
            behind.AddComponent<PanoExtActorMono>().actorName = "后方";
            // The link hotspot stands 3 m to the left, and its yaw offset is checked against -90.
            GameObject door = new GameObject("D"); door.transform.SetParent(node.transform); door.transform.localPosition = new Vector3(-3, 0, 0);
            door.AddComponent<PanoExtPanoNodeMono>();

            PanoSrc ps = CreatePanoSrcFromMonoScript.ParsePanoSrcMonoToPanoSrc(src);
            // The converted node gets a three-part id, 0-0-0, which also becomes the main node.
            Assert.Equal("0-0-0", ps.mainPanoNodeID);
            PanoNode pn = ps.panoGroups[0].panoNodes[0];
            // A node without a thumbnail gets thumbnail.png in dataDir.
            Assert.Equal(Path.Combine(dataDir, "thumbnail.png"), pn.thumbnail);
            Transform t = new GameObject("probe").transform;
            // Applying (rotOffsetX, rotOffsetY) as Euler angles to a point 15 m ahead must give
            // the actor's direction scaled to 15 m.
            t.localEulerAngles = new Vector3(pn.extActors[0].rotOffsetX, pn.extActors[0].rotOffsetY, 0);
            Assert.True(Vector3.Distance(new Vector3(0, 5, -10).normalized * 15, t.TransformPoint(new Vector3(0, 0, 15))) < 0.01f);   // behind and above stays behind and above
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(pn.extPanoNodes[0].rotOffsetY, -90)) < 0.01f);
            // The door has no target set, so its link has a null target id.
            Assert.Null(pn.extPanoNodes[0].targetNodeID);

            // played: the hotspot with no target spawns with no target node
            Write("scene.pano", JsonUtility.ToJson(ps));
            Open(Path.Combine(dataDir, "scene.pano"));
            Assert.Equal("点", CurNode);
            // The spawned link hotspot keeps a null targetNode instead of failing to spawn.
            Assert.Null(Find(Actors).GetComponentInChildren<PanoExtNodeActor>().targetNode);
        }
    }
}
