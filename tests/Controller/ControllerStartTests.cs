// 001/002 的控制器：启动、鼠标输入分发、轨道摄像机，经由启动场景与模拟的鼠标键盘
using GeneralCtrller;
using GeneralCtrller.MouseCtrller;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Controller
{
    /// <summary>
    /// Controller tests that drive the controller built by the start scene. They set mouse and
    /// keyboard state through the simulated Input, then advance the engine so the controller's
    /// per-frame code reads that state. Each assertion is checked only after at least one step.
    /// </summary>
    public class ControllerStartTests : SceneTest
    {
        /// <summary>
        /// This is a property, so it reads the manager's current controller on every access rather
        /// than keeping a copy.
        /// </summary>
        private static Ctrller MyCtrller => CtrllerManager.instance.myCtrller;

        /// <summary>
        /// Input set before this call is visible to components during this one step, which is why
        /// every input change below is followed by Frame().
        /// </summary>
        private static void Frame() => Engine.Step();

        /// <summary>
        /// Builds a clickable cube at the world position of the head's parent, which is where the
        /// later mouse moves aim. The cube's click count is returned through the out array.
        /// </summary>
        private GeneralEventActor MakeActor(string name, out int[] clicks)
        {
            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.name = name;
            Transform pivot = MyCtrller.head.transform.parent;
            cube.transform.position = pivot.position;
            GeneralEventActor actor = cube.AddComponent<GeneralEventActor>();
            actor.actorName = name;
            // An out parameter cannot be captured by a lambda, so the counter is a one-element
            // array. The listener and the caller share that same array, and clicks[0] goes up by
            // one per click event.
            int[] count = new int[1];
            // A fresh UnityEvent replaces whatever the component held, so this listener is the
            // only one counted.
            actor.clickEvent = new UnityEngine.Events.UnityEvent();
            actor.clickEvent.AddListener(() => count[0]++);
            clicks = count;
            // One step lets the new component start up before the test moves the mouse over it.
            Frame();
            return actor;
        }

        private static void MoveMouseTo(Vector3 world)
        {
            // The world point is projected with the controller's own main camera, so the pixel
            // lands on the object as that camera renders it.
            Input.SetMousePosition(MyCtrller.head.myMainCam.WorldToScreenPoint(world));
            Frame();
        }

        private static void Click(int button = 0)
        {
            // The press and the release each get their own frame, so the controller sees a down
            // edge and then a separate up edge.
            Input.PressMouse(button); Frame();
            Input.ReleaseMouse(button); Frame();
        }

        [Fact]
        public void BootstrapLoadsMouseControllerAndPlacesCanvases()
        {
            // Without a loaded controller every other assertion here would fail with a null
            // reference, so this comes first.
            Assert.NotNull(MyCtrller);
            Assert.Equal("MouseCtrller3rdPSAtNormalPC(Clone)", MyCtrller.name);
            Assert.IsType<Simple3ndPSHeadByMouse>(MyCtrller.head);
            Assert.IsType<MouseHand>(MyCtrller.mainHand);
            Assert.IsType<MouseInput>(MyCtrller.mainHand.HandInput);
            Assert.False(MyCtrller.IsFirstPerson);
            // In third person the camera hangs under thirdPersonRoot, which is the same transform
            // ControllerTest.Pivot returns.
            Assert.Equal(MyCtrller.thirdPersonRoot, MyCtrller.head.myMainCam.transform.parent);
            Assert.Equal(ScreenType.Panel, CtrllerManager.instance.screenType);

            // The desktop canvas is expected in screen-space overlay mode while the screen type is
            // Panel.
            GameObject canvas = Find("[BaseManager]/CanvasesManager/DesktopCanvas");
            Assert.Equal(UIShowType.ScreenSpace, canvas.GetComponent<CanvasShowCtrl>().myShowType);
            Assert.Equal(RenderMode.ScreenSpaceOverlay, canvas.GetComponent<Canvas>().renderMode);
        }

        [Fact]
        public void HoverShowsNameAndReleaseClicksTheActor()
        {
            GeneralEventActor actor = MakeActor("阀门", out int[] clicks);
            Text tips = HoverTips.Instance.tipsText;

            // Hovering alone is enough to show the tip, and the tip text is the actor's actorName.
            MoveMouseTo(actor.transform.position);
            Assert.True(tips.gameObject.activeSelf);
            Assert.Equal("阀门", tips.text);

            // One press/release pair must fire clickEvent exactly once, so the count goes from 0
            // to 1.
            Click();
            Assert.Equal(1, clicks[0]);

            // The pixel (5,5) is near the bottom-left corner, away from the cube, so leaving the
            // actor hides the tip again.
            Input.SetMousePosition(new Vector3(5, 5, 0));
            Frame();
            Assert.False(tips.gameObject.activeSelf);
        }

        [Fact]
        public void TwoQuickReleasesMakeADoubleClickAndSlowOnesDoNot()
        {
            GeneralEventActor actor = MakeActor("阀门", out _);
            MoveMouseTo(actor.transform.position);
            GeneralInput input = MyCtrller.mainHand.HandInput;

            // The first click has no earlier release to pair with, so doubleClick stays false. The
            // second click comes only two frames later and is counted as a double click.
            Click();
            Assert.False(input.doubleClick);
            Click();
            Assert.True(input.doubleClick);

            // Waiting 0.5 s between releases must fall outside the double-click window, so the
            // third click is a single click again.
            Engine.StepSeconds(0.5f);
            Click();
            Assert.False(input.doubleClick);
        }

        [Fact]
        public void PressOverUIDoesNotReachTheActor()
        {
            GeneralEventActor actor = MakeActor("阀门", out int[] clicks);
            // This panel is stretched to cover the whole desktop canvas. Its Image makes it a
            // raycast target lying over the cube, so the press lands on the UI and clicks[0] stays
            // 0.
            GameObject panel = new GameObject("Panel", typeof(RectTransform));
            panel.transform.SetParent(Find("[BaseManager]/CanvasesManager/DesktopCanvas").transform, false);
            RectTransform rt = (RectTransform)panel.transform;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.sizeDelta = Vector2.zero;
            panel.AddComponent<Image>();

            MoveMouseTo(actor.transform.position);
            Click();
            Assert.Equal(0, clicks[0]);
        }

        [Fact]
        public void OrbitDragRotatesPansAndWheelZoomsWithinLimits()
        {
            // The pivot is the head's parent and the camera is the head itself. Rotation and
            // panning move the pivot, while zoom moves the camera along the pivot's local z.
            Transform pivot = MyCtrller.head.transform.parent;
            Transform cam = MyCtrller.head.transform;
            Vector3 euler = pivot.eulerAngles;
            Vector3 pos = pivot.position;

            // A left drag of 100 px to the right, from (900,500) to (1000,500), must change the
            // pivot's yaw (compared to one decimal place) without moving it.
            Input.SetMousePosition(new Vector3(900, 500, 0)); Frame();
            Input.PressMouse(0); Frame();
            Input.SetMousePosition(new Vector3(1000, 500, 0)); Frame();
            Input.ReleaseMouse(0); Frame();
            Assert.NotEqual(euler.y, pivot.eulerAngles.y, 1);
            Assert.Equal(pos, pivot.position);

            // A right drag of 100 px downward pans the pivot. The mouse is still at (1000,500)
            // from the previous drag.
            Input.PressMouse(1); Frame();
            Input.SetMousePosition(new Vector3(900, 400, 0)); Frame();
            Input.ReleaseMouse(1); Frame();
            Assert.NotEqual(pos, pivot.position);

            // The camera-to-pivot distance is the absolute local z. Scrolling forward by 0.5 must
            // shorten it.
            float distance = Mathf.Abs(cam.localPosition.z);
            Input.Scroll(0.5f); Frame();
            Assert.True(Mathf.Abs(cam.localPosition.z) < distance);
            // Forty scrolls of 5 far exceed the zoom range. The distance must end clamped at
            // limitL.x, checked to three decimal places.
            for (int i = 0; i < 40; i++) { Input.Scroll(5f); Frame(); }
            Assert.Equal(((Simple3ndPSHeadByMouse)MyCtrller.head).limitL.x, Mathf.Abs(cam.localPosition.z), 3);
        }

        [Fact]
        public void CtrlArrowsPanAndCtrlPlusDolliesThePivot()
        {
            Transform pivot = MyCtrller.head.transform.parent;
            Vector3 pos = pivot.localPosition;
            // Ctrl stays held for both checks and is released only at the end.
            Input.PressKey(KeyCode.LeftControl);
            // Arrow held for two frames. The displacement must have a positive component along the
            // pivot's own right axis, not the world x axis.
            Input.PressKey(KeyCode.RightArrow); Frame(); Frame();
            Input.ReleaseKey(KeyCode.RightArrow); Frame();
            Vector3 right = pivot.localPosition - pos;
            Assert.True(Vector3.Dot(right, pivot.right) > 0);

            pos = pivot.localPosition;
            // With Ctrl held, KeypadPlus must move the pivot forward along pivot.forward.
            Input.PressKey(KeyCode.KeypadPlus); Frame(); Frame();
            Input.ReleaseKey(KeyCode.KeypadPlus);
            Input.ReleaseKey(KeyCode.LeftControl); Frame();
            Assert.True(Vector3.Dot(pivot.localPosition - pos, pivot.forward) > 0);
        }
    }
}
