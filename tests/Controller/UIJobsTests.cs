// 001 的界面工作：画布按显示方式摆放、空间射线驱动界面、虚拟键盘的联动
using GeneralCtrller;
using HTC.UnityPlugin.Pointer3D;
using NorriVanPlayer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Controller
{
    /// <summary>
    /// Tests for canvas placement by show type, world-space UI driven by a 3D pointer ray, and the
    /// virtual keyboard linked to an input field.
    /// </summary>
    public class UIJobsTests : ControllerTest
    {
        /// <summary>
        /// 记录按下与滚轮事件
        /// </summary>
        private class PointerLog : MonoBehaviour, IPointerDownHandler, IScrollHandler
        {
            /// <summary>
            /// Counts only left-button presses; other buttons are ignored.
            /// </summary>
            public int downs;
            public float scrolled;
            public void OnPointerDown(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) downs++; }
            /// <summary>
            /// Adds up the vertical scroll deltas received, so one 0.3 scroll gives 0.3.
            /// </summary>
            public void OnScroll(PointerEventData eventData) => scrolled += eventData.scrollDelta.y;
        }

        /// <summary>
        /// With preset null the canvas gets no CanvasShowCtrl, which lets the test see how the
        /// manager handles a canvas that has none.
        /// </summary>
        private static GameObject Canvas(string name, UIShowType? preset)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            go.AddComponent<CanvasScaler>();
            if (preset != null) go.AddComponent<CanvasShowCtrl>().myShowType = preset.Value;
            return go;
        }

        /// <summary>
        /// Anchors from (0,0) to (1,1) with zero size delta make the child fill its parent exactly.
        /// </summary>
        private static GameObject UIChild(GameObject parent, string name)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.sizeDelta = Vector2.zero;
            return go;
        }

        [Fact]
        public void CanvasesArePlacedByTheirShowType()
        {
            GameObject world = Canvas("WorldPanel", UIShowType.AtWorldPos);
            GameObject ahead = Canvas("AheadPanel", UIShowType.AheadOfView);
            GameObject plain = Canvas("PlainPanel", null);
            // The plain canvas starts in world space, so its later switch to overlay shows the
            // manager changed it.
            plain.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            // One frame lets the new canvases start up before the manager rescans them.
            Frame();

            // After this call, AtWorldPos becomes world space and AheadOfView becomes screen-space
            // overlay. The plain canvas gains a CanvasShowCtrl set to ScreenSpace, switches to
            // overlay, and takes the main camera as its worldCamera.
            CtrllerManager.instance.InitializeCanvasesMode();
            Frame();
            Assert.Equal(RenderMode.WorldSpace, world.GetComponent<Canvas>().renderMode);
            Assert.Equal(UIShowType.AtWorldPos, world.GetComponent<CanvasShowCtrl>().myShowType);
            Assert.Equal(UIShowType.ScreenSpace, ahead.GetComponent<CanvasShowCtrl>().myShowType);
            Assert.Equal(RenderMode.ScreenSpaceOverlay, ahead.GetComponent<Canvas>().renderMode);
            Assert.Equal(UIShowType.ScreenSpace, plain.GetComponent<CanvasShowCtrl>().myShowType);
            Assert.Equal(RenderMode.ScreenSpaceOverlay, plain.GetComponent<Canvas>().renderMode);
            Assert.Equal(MyCtrller.head.myMainCam, plain.GetComponent<Canvas>().worldCamera);
        }

        [Fact]
        public void SpaceRaycasterPressesClicksAndScrollsWithTheHandButtons()
        {
            // The 400×300 canvas at scale 0.001 is 0.4×0.3 units. It sits 1 unit ahead of the
            // camera and faces the same way, and CanvasRaycastTarget makes it a target for 3D
            // pointer raycasts.
            GameObject canvas = new GameObject("SpaceCanvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            canvas.AddComponent<CanvasRaycastTarget>();
            RectTransform canvasRT = (RectTransform)canvas.transform;
            canvasRT.sizeDelta = new Vector2(400, 300);
            canvasRT.localScale = Vector3.one * 0.001f;
            canvasRT.position = Cam.TransformPoint(new Vector3(0, 0, 1));
            canvasRT.rotation = Cam.rotation;
            GameObject button = UIChild(canvas, "Button");
            button.AddComponent<Image>();
            int clicks = 0;
            button.AddComponent<Button>().onClick.AddListener(() => clicks++);
            PointerLog log = button.AddComponent<PointerLog>();

            // The pointer sits at the camera and aims along its forward axis under the main hand,
            // so its ray meets the button filling the canvas centre.
            GameObject pointer = new GameObject("SpacePointer");
            pointer.transform.SetParent(MyCtrller.mainHand.transform, false);
            pointer.transform.position = Cam.position;
            pointer.transform.rotation = Cam.rotation;
            pointer.AddComponent<SpaceRaycaster>();
            Frame();

            // The mouse is parked near the screen corner before the press. The press still reaches
            // the button, through the pointer ray and the hand's buttons.
            Input.SetMousePosition(new Vector3(5, 5, 0)); Frame();
            Input.PressMouse(0); Frame();
            // The down event arrives on the press frame; the Button's click needs the release that
            // follows.
            Assert.Equal(1, log.downs);
            Input.ReleaseMouse(0); Frame();
            Assert.Equal(1, clicks);

            // A wheel scroll of 0.3 is passed through to OnScroll, checked to three decimal
            // places.
            Input.Scroll(0.3f); Frame();
            Assert.Equal(0.3f, log.scrolled, 3);
        }

        [Fact]
        public void LinkedInputFieldOpensTheVirtualKeyboardWhichFadesOut()
        {
            GameObject desktop = Find("[BaseManager]/CanvasesManager/DesktopCanvas");
            GameObject keyboardObj = UIChild(desktop, "VirtualKeyboard");
            VirtualKeyboardManager keyboard = keyboardObj.AddComponent<VirtualKeyboardManager>();
            GameObject fieldObj = UIChild(desktop, "NameField");
            fieldObj.AddComponent<Image>();
            InputField field = fieldObj.AddComponent<InputField>();
            field.textComponent = UIChild(fieldObj, "Text").AddComponent<Text>();
            // The field carries a linker with no linked field, while KeyboardButton's linker
            // points at the field. Only the button's click is expected to open the keyboard.
            fieldObj.AddComponent<VirtualKeyboardLinker>();
            VirtualKeyboardLinker linker = UIChild(desktop, "KeyboardButton").AddComponent<VirtualKeyboardLinker>();
            linker.linkingInputField = field;
            Frame();
            // The keyboard is faded out first. After 0.4 s it is inactive, so the test starts with
            // it hidden.
            keyboard.FadeOut();
            Seconds(0.4f);
            Assert.False(keyboardObj.activeSelf);

            // PlayerCommands writes to TextWriter.Null, which discards its output. Commands
            // address objects by their hierarchy path.
            PlayerCommands player = new PlayerCommands(System.IO.TextWriter.Null);
            player.Execute("click [BaseManager]/CanvasesManager/DesktopCanvas/NameField");
            Frame();
            Assert.False(keyboardObj.activeSelf);

            // The linked button shows the keyboard at full alpha, gives it the field as focus
            // target and focuses the field.
            player.Execute("click [BaseManager]/CanvasesManager/DesktopCanvas/KeyboardButton");
            Frame();
            Assert.True(keyboardObj.activeSelf);
            Assert.Equal(1, keyboardObj.GetComponent<CanvasGroup>().alpha);
            Assert.Same(field, keyboard.focusInputField);
            Assert.True(field.isFocused);

            // Fading starts within one frame, with alpha below 1. After 0.4 s the keyboard is
            // inactive and no longer holds a focus field.
            linker.FadeOutVirtualKeyboard();
            Frame();
            Assert.True(keyboardObj.GetComponent<CanvasGroup>().alpha < 1);
            Seconds(0.4f);
            Assert.False(keyboardObj.activeSelf);
            Assert.Null(keyboard.focusInputField);
        }
    }
}
