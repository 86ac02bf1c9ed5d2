// 001 的交互物体：Actor 基类、事件触发物体、附加媒体与资源链接、行为组、状态切换器
using System;
using System.Collections.Generic;
using GeneralCtrller;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using Xunit;

namespace NorriVan.Tests.Controller
{
    /// <summary>
    /// Each test builds its actors on cubes at the pivot, drives them by mouse position, clicks or
    /// direct calls, and checks outlines, tips, camera pose or the platform hooks.
    /// </summary>
    public class ActorJobsTests : ControllerTest
    {
        /// <summary>
        /// 步骤（007 的步骤类的替身）：记录被驱动与报错的次数
        /// </summary>
        private class TestStep : MonoBehaviour, IStep
        {
            /// <summary>
            /// active backs both TrigerIsActive and IsActive, so one flag decides whether a click
            /// drives the step or reports an error.
            /// </summary>
            public bool active;
            /// <summary>
            /// driven counts DriveStep calls and errors counts ShowUnactiveError calls; the tests
            /// compare them after clicks.
            /// </summary>
            public int driven, errors;
            public void DriveStep() => driven++;
            public bool TrigerIsActive => active;
            public bool IsActive => active;
            public void ShowUnactiveError() => errors++;
        }

        /// <summary>
        /// A test-local subclass, so that a handed media item can be checked by its exact type.
        /// </summary>
        private class UrlMedia : ExtUrlMedia { }

        /// <summary>
        /// Puts a unit cube at the pivot's position; cubes made this way overlap, so tests keep
        /// only one active when clicking.
        /// </summary>
        private static GameObject ActorCube(string name)
        {
            GameObject cube = Cube(name, Pivot.position, Vector3.one);
            return cube;
        }

        /// <summary>
        /// The camera is parented without keeping world values and then placed in world space, so
        /// it moves with its owner; in these tests the main camera is expected to take its pose.
        /// </summary>
        private static Camera ChildCamera(GameObject owner, Vector3 position, Vector3 euler)
        {
            Camera cam = new GameObject(owner.name + "Cam").AddComponent<Camera>();
            cam.transform.SetParent(owner.transform, false);
            cam.transform.position = position;
            cam.transform.eulerAngles = euler;
            return cam;
        }

        [Fact]
        public void ActorShowsTipsHighlightsControlsCollidersAndReturnsToItsPose()
        {
            GameObject cube = ActorCube("泵体");
            Actor actor = cube.AddComponent<Actor>();
            EPOOutline.Outlinable outline = cube.GetComponent<EPOOutline.Outlinable>();
            // The Outlinable exists right after AddComponent<Actor>, and it is still off after one
            // frame.
            Frame();
            Assert.False(outline.enabled);

            // Hovering over the cube shows its name as the tip and a highlight-colour outline;
            // moving the mouse to (5,5) turns both off.
            Input.SetMousePosition(MyCtrller.head.myMainCam.WorldToScreenPoint(cube.transform.position)); Frame();
            Assert.Equal("泵体", HoverTips.Instance.tipsText.text);
            Assert.True(outline.enabled);
            Assert.Equal(Actor.highlightColor, outline.FrontParameters.Color);
            Input.SetMousePosition(new Vector3(5, 5, 0)); Frame();
            Assert.False(outline.enabled);
            Assert.False(HoverTips.Instance.tipsText.gameObject.activeSelf);

            // The second argument picks the colours: 1 gives the selected front and back colours,
            // 3 gives yellow and 2 gives the error colour; 0.6 s after the last call the outline
            // is expected to be off.
            actor.ShowHighlight(0.5f, 1);
            Assert.Equal(Actor.selectedColor, outline.FrontParameters.Color);
            Assert.Equal(Actor.selectedBackColor, outline.BackParameters.Color);
            actor.ShowHighlight(0, 3);
            Assert.Equal(Actor.yellowHighlightColor, outline.FrontParameters.Color);
            actor.ShowHighlight(0, 2);
            Assert.Equal(Actor.errorHighlightColor, outline.FrontParameters.Color);
            Seconds(0.6f);
            Assert.False(outline.enabled);

            // With its collider off, the actor reports inactive and hovering over it shows no tip.
            actor.SetColliderActive(false);
            Assert.False(actor.IsActive());
            Input.SetMousePosition(MyCtrller.head.myMainCam.WorldToScreenPoint(cube.transform.position)); Frame();
            Assert.False(HoverTips.Instance.tipsText.gameObject.activeSelf);
            actor.SetColliderActive(true);
            Assert.True(actor.IsActive());

            // GoTo needs 0.6 s to reach the place's position and facing, while BackToOri is
            // checked with no time stepped.
            Vector3 origin = cube.transform.position;
            Transform place = new GameObject("Place").transform;
            place.position = new Vector3(3, 1, 2);
            place.eulerAngles = new Vector3(0, 90, 0);
            actor.GoTo(place);
            Seconds(0.6f);
            AssertNear(place.position, cube.transform.position);
            AssertNear(place.forward, cube.transform.forward);
            actor.BackToOri();
            AssertNear(origin, cube.transform.position);

            actor.GoToAndSetParent(place);
            Seconds(0.6f);
            Assert.Equal(place, cube.transform.parent);
            // The scale is changed while the cube is parented; BackToOri(true) unparents it at
            // once, and after 0.4 s the original position and unit scale are back.
            cube.transform.localScale = Vector3.one * 2;
            actor.BackToOri(true);
            Assert.Null(cube.transform.parent);
            Seconds(0.4f);
            AssertNear(origin, cube.transform.position);
            AssertNear(Vector3.one, cube.transform.localScale);

            // GoToAndSetOriPose makes place the new origin, so after the cube is moved to zero,
            // BackToOri returns it to place and not to the first origin.
            actor.GoToAndSetOriPose(place);
            Seconds(0.6f);
            cube.transform.position = Vector3.zero;
            actor.BackToOri();
            AssertNear(place.position, cube.transform.position);
        }

        [Fact]
        public void EventActorClickRunsItsEventAndCameraMoveAndDrivesAnActiveStep()
        {
            GameObject cube = ActorCube("开关");
            Camera triggerCam = ChildCamera(cube, new Vector3(2, 2, -3), new Vector3(20, -30, 0));
            GeneralEventActor actor = cube.AddComponent<GeneralEventActor>();
            int clicks = 0, keyViews = ViewManager.Instance.keyViewList.Count;
            actor.clickEvent = new UnityEvent();
            actor.clickEvent.AddListener(() => clicks++);
            Frame();
            Vector3 camPos = triggerCam.transform.position;

            // One click runs clickEvent once and, over 0.6 s, moves the main camera to
            // triggerCam's position and facing, adding exactly one key view.
            ClickAt(cube.transform.position);
            Seconds(0.6f);
            Assert.Equal(1, clicks);
            AssertNear(camPos, Cam.position);
            AssertNear(triggerCam.transform.forward, Cam.forward);
            Assert.Equal(keyViews + 1, ViewManager.Instance.keyViewList.Count);

            TestStep step = new GameObject("Step").AddComponent<TestStep>();
            step.active = true;
            // With an active target step, the click both runs the event and drives the step,
            // checked with no time stepped.
            actor.SetTargetStep(step.gameObject);
            ClickAt(cube.transform.position);
            Assert.Equal(2, clicks);
            Assert.Equal(1, step.driven);

            // Once the step is inactive, a click runs neither the event nor DriveStep and reports
            // one error instead.
            step.active = false;
            ClickAt(cube.transform.position);
            Seconds(0.6f);
            Assert.Equal(2, clicks);
            Assert.Equal(1, step.driven);
            Assert.Equal(1, step.errors);
        }

        [Fact]
        public void MediaAndSourceActorsHandTheirContentToThePlatformHooks()
        {
            var handed = new List<ExtMedia>();
            var closes = new List<Action>();
            // Both platform hooks are replaced by recorders: media actors hand their ExtMedia and
            // a close callback to LoadExtSourceAction, and the source actor hands its name and url
            // to LoadSourceActionByUrlName.
            CtrllerManager.instance.LoadExtSourceAction = (media, closed) => { handed.Add(media); closes.Add(closed); };
            string[] source = null;
            CtrllerManager.instance.LoadSourceActionByUrlName = (name, url, a, rt, done) => source = new[] { name, url };

            var actors = new List<GameObject>();
            // Each cube starts inactive and is stored in creation order, so the loop below
            // activates one overlapping cube at a time and handed follows that order.
            T Make<T>(string name) where T : Component
            {
                GameObject cube = ActorCube(name);
                cube.SetActive(false);
                actors.Add(cube);
                return cube.AddComponent<T>();
            }
            Make<GeneralExtAudioActor>("音频").extAudio = new ExtAudio { mediaName = "讲解", audio = AudioClip.Create("a", 100, 1, 8000, false) };
            Make<GeneralExtPictureActor>("图片").extPicture = new ExtPicture { mediaName = "结构图", picture = new Texture2D(2, 2) };
            Make<GeneralExtPicturesActor>("图集").extPictures = new ExtPictures { mediaName = "图集", pictures = new[] { new Texture2D(2, 2), new Texture2D(2, 2) } };
            Make<GeneralExtTextActor>("文字").extText = new ExtText { mediaName = "说明", textAsset = new TextAsset("文本") };
            Make<GeneralExtUrlMediaActor>("网址").extUrlMedia = new UrlMedia { mediaName = "网页", absoluteUrl = "http://127.0.0.1/a.html" };
            Make<GeneralExtVideoActor>("视频").extVideo = new ExtVideo { mediaName = "演示", absoluteUrl = "file:///tmp/a.mp4" };
            GeneralSourceActor srcActor = Make<GeneralSourceActor>("资源");
            srcActor.srcUrl = "Course/b.cuss";
            int closed = 0;
            // Only the audio actor, actors[0], gets a close event; calling the first recorded
            // close callback must fire it once.
            actors[0].GetComponent<GeneralExtMediaActor>().closeExtMediaEvent = new UnityEvent();
            actors[0].GetComponent<GeneralExtMediaActor>().closeExtMediaEvent.AddListener(() => closed++);

            foreach (GameObject go in actors)
            {
                // A frame runs after activation and before the click, and the cube is hidden again
                // so that the next cube at the same spot gets the next click.
                go.SetActive(true);
                Frame();
                ClickAt(go.transform.position);
                go.SetActive(false);
            }

            Assert.Equal(new[] { typeof(ExtAudio), typeof(ExtPicture), typeof(ExtPictures), typeof(ExtText), typeof(UrlMedia), typeof(ExtVideo) },
                handed.ConvertAll(m => m.GetType()).ToArray());
            Assert.Equal(new[] { "讲解", "结构图", "图集", "说明", "网页", "演示" }, handed.ConvertAll(m => m.mediaName).ToArray());
            Assert.Equal(2, ((ExtPictures)handed[2]).pictures.Length);
            Assert.Equal("http://127.0.0.1/a.html", ((UrlMedia)handed[4]).absoluteUrl);
            Assert.Equal(new[] { "资源", "Course/b.cuss" }, source);
            closes[0]();
            Assert.Equal(1, closed);

            // 平台尚未设置钩子时只记日志，不出错；步骤未激活时不交出资源
            CtrllerManager.instance.LoadSourceActionByUrlName = null;
            // The new step starts inactive because active defaults to false, so the first click
            // reports one error; after activation a click drives the step even though the hook is
            // unset.
            TestStep step = new GameObject("Step").AddComponent<TestStep>();
            srcActor.SetTargetStep(step.gameObject);
            actors[6].SetActive(true);
            Frame();
            ClickAt(actors[6].transform.position);
            Assert.Equal(1, step.errors);
            step.active = true;
            ClickAt(actors[6].transform.position);
            Assert.Equal(1, step.driven);
        }

        [Fact]
        public void BehaviourGroupsShowHidePlayEventsAndMoveTheCamera()
        {
            GameObject shown = new GameObject("Shown"); shown.SetActive(false);
            GameObject hidden = new GameObject("Hidden");
            PlayableDirector director = new GameObject("Timeline").AddComponent<PlayableDirector>();
            director.duration = 10;
            director.playOnAwake = false;

            GameObject groupObj = new GameObject("Group");
            Camera preCam = ChildCamera(groupObj, new Vector3(-2, 3, -4), new Vector3(30, 20, 0));
            GeneralActorBehaviourGroup group = groupObj.AddComponent<GeneralActorBehaviourGroup>();
            group.willShowTransforms = new[] { shown.transform };
            group.willHideTransforms = new[] { hidden.transform };
            // The unit spans 2 to 5 s of a 10 s director; after one frame, behaviourTime is
            // expected to be 5 - 2 = 3.
            group.timelineUnits = new[] { new BehaviourTimeLineUnit { playableDirector = director, startTime = 2, stopTime = 5 } };
            int triggered = 0, after = 0;
            group.eventTrigger = new UnityEvent(); group.eventTrigger.AddListener(() => triggered++);
            group.eventAfterBehaviour = new UnityEvent(); group.eventAfterBehaviour.AddListener(() => after++);
            Frame();
            Assert.Equal(3, group.behaviourTime);

            // Execute acts without waiting for a frame: the objects switch, the director plays
            // from 2 s and eventTrigger fires once; the camera then needs 0.6 s to reach preCam.
            group.Execute();
            Assert.True(shown.activeSelf);
            Assert.False(hidden.activeSelf);
            Assert.Equal(PlayState.Playing, director.state);
            Assert.Equal(2, director.time, 3);
            Assert.Equal(1, triggered);
            Seconds(0.6f);
            AssertNear(preCam.transform.position, Cam.position);
            // 0.6 + 2 = 2.6 s is still under behaviourTime 3, so no after-event has fired; at 3.1
            // s it has fired once and the director is paused near stopTime 5.
            Seconds(2);
            Assert.Equal(0, after);
            Seconds(0.5f);
            Assert.Equal(1, after);
            Assert.Equal(PlayState.Paused, director.state);
            Assert.Equal(5, director.time, 1);

            // 激活即执行的行为组，摄像机持续跟随预置相机直到 behaviourTime 结束
            GameObject enableObj = new GameObject("EnableGroup");
            // The object stays inactive while its fields are set; activating it hides shown at
            // once, before any frame runs.
            enableObj.SetActive(false);
            Camera followCam = ChildCamera(enableObj, new Vector3(6, 2, 0), new Vector3(0, -90, 0));
            GeneralEnableBehaviourGroup enableGroup = enableObj.AddComponent<GeneralEnableBehaviourGroup>();
            enableGroup.preCamAlignAlways = true;
            enableGroup.willHideTransforms = new[] { shown.transform };
            enableGroup.eventAfterBehaviour = new UnityEvent(); enableGroup.eventAfterBehaviour.AddListener(() => after++);
            enableObj.SetActive(true);
            Assert.False(shown.activeSelf);
            Frame();
            // followCam is moved after the first frame, and one frame later the main camera is at
            // the new spot, so the camera keeps following rather than moving only once.
            followCam.transform.position = new Vector3(7, 2, 0);
            Frame();
            AssertNear(new Vector3(7, 2, 0), Cam.position);
            // This group has no timeline; 0.6 s later its after-event has fired, bringing after to
            // 2.
            Seconds(0.6f);
            Assert.Equal(2, after);
        }

        [Fact]
        public void StatusSwitcherShowsOnlyTheObjectOfItsStatus()
        {
            GameObject root = new GameObject("阀门状态");
            // The root stays inactive while the status objects and curStatusNum are set, so after
            // activation and one frame only index 1 is shown.
            root.SetActive(false);
            GeneralStatusSwitcher switcher = root.AddComponent<GeneralStatusSwitcher>();
            switcher.statusObjs = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                switcher.statusObjs[i] = new GameObject("状态" + i);
                switcher.statusObjs[i].transform.SetParent(root.transform, false);
            }
            switcher.curStatusNum = 1;
            root.SetActive(true);
            Frame();
            Assert.Equal(new[] { false, true, false }, Array.ConvertAll(switcher.statusObjs, o => o.activeSelf));

            switcher.SwitchStatus(2);
            Assert.Equal(2, switcher.curStatusNum);
            Assert.Equal(new[] { false, false, true }, Array.ConvertAll(switcher.statusObjs, o => o.activeSelf));

            // 3 is past the last index of three objects, so the number stays 2 and object 2 stays
            // shown.
            switcher.SwitchStatus(3);
            Assert.Equal(2, switcher.curStatusNum);
            Assert.True(switcher.statusObjs[2].activeSelf);
        }
    }
}
