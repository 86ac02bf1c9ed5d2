/*
 * Sets up and runs the interaction controller for the mode picked in the inspector. Awake maps
 * interactiveType to a controller prefab name, a default UI placement, a screen type and stereo
 * flags, then loads and initializes the Ctrller and converts the scene's canvases to that
 * placement. The canvases it configures are kept in a list that Update repositions ahead of the
 * view. Desktop stereo modes do this every frame; headset modes do it only on the menu button or
 * when JudgeOffsetAhead returns true. Update then drives the controller and toggles first or third
 * person on Ctrl+Shift+W.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Xml;

namespace GeneralCtrller
{
    public class CtrllerManager : MonoBehaviour
    {
        /// <summary>
        /// Set to this manager in Awake; the hotkey in Update calls through it.
        /// </summary>
        public static CtrllerManager instance;

        /// <summary>
        /// Created or found in Awake. SetCanvasPos and the per-frame logic read it once it is set.
        /// </summary>
        public Ctrller myCtrller { get; protected set; }

        [Tooltip("交互方式选择")]
        public InteractiveType interactiveType;

        /// <summary>
        /// Besides choosing the UI placement for headset modes, this gates Update: canvases are
        /// repositioned only when it is AheadOfView, whatever the mode. InitializeCanvasesMode also
        /// reads it.
        /// </summary>
        public UIShowType vrUIShowTypeAtFirst = UIShowType.AheadOfView;

        public HandMessageType handMessageType = HandMessageType.CallInterface;

        /// <summary>
        /// Placement that Awake picks per mode; it is given to canvases without a CanvasShowCtrl
        /// and to most canvases that already have one.
        /// </summary>
        private UIShowType globalUIShowType;
        /// <summary>
        /// isQuadStereo and horScreenCnt are read only by SetCanvasesSize, to choose how canvases
        /// are sized.
        /// </summary>
        private bool isQuadStereo;
        private bool handIsMouse = true;
        private int horScreenCnt = 1;

        /// <summary>
        /// Canvases that Update repositions. Only InitializeCanvasesMode fills it, and it never
        /// adds a duplicate.
        /// </summary>
        private List<CanvasShowCtrl> allCanvasShowCtrllers = new List<CanvasShowCtrl>();

        /// <summary>
        /// Awake sets this per mode, but the Space mode keeps the inspector value. VRPNScreen
        /// changes how InitializeCanvasesMode treats canvases that already have a CanvasShowCtrl.
        /// </summary>
        public ScreenType screenType;

        public Action<string, string, string, RectTransform, Action> LoadSourceActionByUrlName;
        public Action<XmlNode, RectTransform, Action> LoadSourceActionByXmlNode;

        public Action<ExtMedia, Action> LoadExtSourceAction;
        private void Awake()
        {
            if (instance != null)
            {
                instance = null;
            }
            instance = this;

            // Becomes the name of the controller prefab loaded from Resources below, so each
            // mode's string must match a prefab name.
            string transName = "";

            switch (interactiveType)
            {
                case InteractiveType.MouseCtrller3rdPSAtNormalPC:
                    {
                        transName += "MouseCtrller3rdPSAtNormalPC";
                        globalUIShowType = UIShowType.ScreenSpace;
                        screenType = ScreenType.Panel;
                    }
                    break;

                // Quad-buffer modes put UI ahead of the view and set isQuadStereo. Side-by-side
                // modes leave isQuadStereo false and set horScreenCnt to 1, 2 or 3 instead.
                case InteractiveType.SpaceMouseCtrllerAt1PassQuadBuffer:
                    {
                        transName += "SpaceMouseCtrllerAt1PassQuadBuffer";
                        globalUIShowType = UIShowType.AheadOfView;
                        screenType = ScreenType.QuadBufferStereoScreen;
                        isQuadStereo = true;
                    }
                    break;
                // With horScreenCnt at 2 in a quad-buffer mode, SetCanvasesSize leaves these
                // canvases at their own size, because it only resizes quad-buffer canvases when
                // the count is 1.
                case InteractiveType.SpaceMouseCtrllerAt2PassQuadBuffer:
                    {
                        transName += "SpaceMouseCtrllerAt2PassQuadBuffer";
                        globalUIShowType = UIShowType.AheadOfView;
                        screenType = ScreenType.QuadBufferStereoScreen;
                        horScreenCnt = 2;
                        isQuadStereo = true;
                    }
                    break;
                case InteractiveType.SpaceMouseCtrllerAt3PassQuadBuffer:
                    {
                        transName += "SpaceMouseCtrllerAt3PassQuadBuffer";
                        globalUIShowType = UIShowType.AheadOfView;
                        screenType = ScreenType.QuadBufferStereoScreen;
                        horScreenCnt = 2;
                        isQuadStereo = true;
                    }
                    break;
                case InteractiveType.SpaceTrackCtrllerAt1PassQuadBuffer:
                    {
                        transName += "SpaceTrackCtrllerAt1PassQuadBuffer";
                        globalUIShowType = UIShowType.AheadOfView;
                        screenType = ScreenType.QuadBufferStereoScreen;
                        isQuadStereo = true;
                    }
                    break;
                case InteractiveType.SpaceTrackCtrllerAt2PassQuadBuffer:
                    {
                        transName += "SpaceTrackCtrllerAt2PassQuadBuffer";
                        globalUIShowType = UIShowType.AheadOfView;
                        screenType = ScreenType.QuadBufferStereoScreen;
                        isQuadStereo = true;
                    }
                    break;
                case InteractiveType.SpaceTrackCtrllerAt3PassQuadBuffer:
                    {
                        transName += "SpaceTrackCtrllerAt3PassQuadBuffer";
                        globalUIShowType = UIShowType.AheadOfView;
                        screenType = ScreenType.QuadBufferStereoScreen;
                        isQuadStereo = true;
                    }
                    break;
                case InteractiveType.SpaceMouseCtrllerAtScreen1SideBySide:
                    {
                        transName += "SpaceMouseCtrllerAtScreen1SideBySide";
                        globalUIShowType = UIShowType.AheadOfView;
                        screenType = ScreenType.SideBySideStereoScreen;
                        horScreenCnt = 1;
                    }
                    break;
                case InteractiveType.SpaceMouseCtrllerAtScreen3SideBySide:
                    {
                        transName += "SpaceMouseCtrllerAtScreen3SideBySide";
                        globalUIShowType = UIShowType.AheadOfView;
                        screenType = ScreenType.SideBySideStereoScreen;
                        horScreenCnt = 3;
                    }
                    break;
                case InteractiveType.SpaceTrackCtrllerAtScreen1SideBySide:
                    {
                        transName += "SpaceTrackCtrllerAtScreen1SideBySide";
                        globalUIShowType = UIShowType.AheadOfView;
                        screenType = ScreenType.SideBySideStereoScreen;
                        horScreenCnt = 1;
                    }
                    break;
                case InteractiveType.SpaceTrackCtrllerAtScreen3SideBySide:
                    {
                        transName += "SpaceTrackCtrllerAtScreen3SideBySide";
                        globalUIShowType = UIShowType.AheadOfView;
                        screenType = ScreenType.SideBySideStereoScreen;
                        horScreenCnt = 3;
                    }
                    break;
                case InteractiveType.SpaceMouseCtrllerAtScreen2SideBySide:
                    {
                        transName += "SpaceMouseCtrllerAtScreen2SideBySide";
                        globalUIShowType = UIShowType.AheadOfView;
                        screenType = ScreenType.SideBySideStereoScreen;
                        horScreenCnt = 2;
                    }
                    break;
                case InteractiveType.SpaceTrackCtrllerAtScreen2SideBySide:
                    {
                        transName += "SpaceTrackCtrllerAtScreen2SideBySide";
                        globalUIShowType = UIShowType.AheadOfView;
                        screenType = ScreenType.SideBySideStereoScreen;
                        horScreenCnt = 2;
                    }
                    break;
                // Headset modes take their placement from vrUIShowTypeAtFirst. The shared
                // CanvasShowCtrl.scaleFactor drops to 0.6 when that placement is AheadOfView.
                case InteractiveType.VR:
                    {

                        transName += "VRCtrller";
                        globalUIShowType = vrUIShowTypeAtFirst;
                        screenType = ScreenType.VRHeadSet;

                        if (vrUIShowTypeAtFirst == UIShowType.AheadOfView)
                        {
                            CanvasShowCtrl.scaleFactor = 0.6f;
                        }

                    }
                    break;
                case InteractiveType.RhinoXEdge:
                    {
                        transName += "RhinoXEdgeCtrller";

                        globalUIShowType = vrUIShowTypeAtFirst;
                        screenType = ScreenType.VRHeadSet;

                        // RhinoXEdge sets the 0.6 scale whatever the placement.
                        CanvasShowCtrl.scaleFactor = 0.6f;

                    }
                    break;
                case InteractiveType.PicoVR:
                    {
                        transName += "PicoVRCtrller";

                        globalUIShowType = vrUIShowTypeAtFirst;
                        screenType = ScreenType.VRHeadSet;

                        if (vrUIShowTypeAtFirst == UIShowType.AheadOfView)
                        {
                            CanvasShowCtrl.scaleFactor = 0.6f;
                        }

                    }
                    break;
                case InteractiveType.RhinoMR:
                    {
                        transName += "RhinoMRCtrller";

                        globalUIShowType = vrUIShowTypeAtFirst;
                        screenType = ScreenType.VRHeadSet;

                        if (vrUIShowTypeAtFirst == UIShowType.AheadOfView)
                        {
                            CanvasShowCtrl.scaleFactor = 0.6f;
                        }
                    }
                    break;
                case InteractiveType.ViveVR:
                    {
                        transName += "ViveVRCtrller";
                        globalUIShowType = vrUIShowTypeAtFirst;
                        screenType = ScreenType.VRHeadSet;

                        if (vrUIShowTypeAtFirst == UIShowType.AheadOfView)
                        {
                            CanvasShowCtrl.scaleFactor = 0.6f;
                        }

                    }
                    break;
                // Space sets only the placement; it keeps the inspector screenType and the default
                // stereo flags.
                case InteractiveType.Space:
                    {
                        transName += "SpaceCtrller";

                        globalUIShowType = UIShowType.AheadOfView;
                    }
                    break;
                case InteractiveType.TouchCtrller3rdPSAtPad:
                    {
                        transName += "TouchCtrller3rdPSAtPad";
                        screenType = ScreenType.Panel;
                        globalUIShowType = UIShowType.ScreenSpace;
                    }
                    break;
                case InteractiveType.VoxelCtrller:
                    {
                        transName += "VoxelCtrller";

                        // Voxel always uses world-position UI, yet its scaleFactor check still
                        // looks at vrUIShowTypeAtFirst.
                        globalUIShowType = UIShowType.AtWorldPos;
                        screenType = ScreenType.VRPNScreen;

                        if (vrUIShowTypeAtFirst == UIShowType.AheadOfView)
                        {
                            CanvasShowCtrl.scaleFactor = 0.6f;
                        }
                    }
                    break;
            }

            Transform myCtrllerTran;
            // Voxel uses an existing child named "VoxelCtrller" instead of a prefab. Every other
            // mode instantiates the Resources prefab named transName under this object. A missing
            // child or prefab makes Awake stop with an exception before Initialize.
            if (interactiveType == InteractiveType.VoxelCtrller)
            {
                myCtrllerTran = transform.Find("VoxelCtrller");
            }
            else
            {
                myCtrllerTran = Instantiate(Resources.Load<Transform>(transName), transform);
            }

            myCtrller = myCtrllerTran.GetComponent<Ctrller>();
            // Initialize runs before canvas setup because SetCanvasPos parents canvases to the
            // controller's head, its second hand or one of its child objects.
            myCtrller.Initialize();



            InitializeCanvasesMode();
        }

        private void Start()
        {

        }

        /// <summary>
        /// Public, so it can run again for canvases added later; the Contains checks keep the list
        /// free of duplicates. FindObjectsOfType covers only active canvases.
        /// </summary>
        public void InitializeCanvasesMode()
        {
            Canvas[] canvases = UnityEngine.Object.FindObjectsOfType<Canvas>();
            for (int i = 0, length = canvases.Length; i < length; i++)
            {
                CanvasShowCtrl myCanvasShowCtrl = canvases[i].GetComponent<CanvasShowCtrl>();
                // A canvas without a CanvasShowCtrl gets one with the global placement, and is
                // then sized, moved and registered.
                if (myCanvasShowCtrl == null)
                {
                    myCanvasShowCtrl = canvases[i].gameObject.AddComponent<CanvasShowCtrl>();
                    myCanvasShowCtrl.myShowType = globalUIShowType;
                    SetCanvasRenderMode(canvases[i], globalUIShowType);
                    SetCanvasesSize(canvases[i]);
                    SetCanvasPos(canvases[i], myCanvasShowCtrl.myShowType);

                    if (!allCanvasShowCtrllers.Contains(myCanvasShowCtrl))
                    {
                        allCanvasShowCtrllers.Add(myCanvasShowCtrl);
                    }
                }
                else
                {
                    // A canvas tagged AheadOfView keeps that placement when the headset default is
                    // At2ndHand, so it stays ahead of the view instead of moving to the hand.
                    if (myCanvasShowCtrl.myShowType == UIShowType.AheadOfView && vrUIShowTypeAtFirst == UIShowType.At2ndHand)
                    {
                        SetCanvasRenderMode(canvases[i], myCanvasShowCtrl.myShowType);
                        SetCanvasesSize(canvases[i]);
                        SetCanvasPos(canvases[i], myCanvasShowCtrl.myShowType);

                        if (!allCanvasShowCtrllers.Contains(myCanvasShowCtrl))
                        {
                            allCanvasShowCtrllers.Add(myCanvasShowCtrl);
                        }
                    }
                    else if (myCanvasShowCtrl.myShowType == UIShowType.AtWorldPos)
                    {
                        // World-position canvases are only switched to world space; they stay
                        // where they are and are not registered.
                        SetCanvasRenderMode(canvases[i], myCanvasShowCtrl.myShowType);
                    }
                    else if (screenType == ScreenType.VRPNScreen)
                    {
                        // In VRPN screen mode, each remaining tagged canvas is only switched to
                        // world space, without being moved or registered.
                        SetCanvasRenderMode(canvases[i], UIShowType.AheadOfView);
                    }
                    else
                    {
                        // All other tagged canvases are overwritten with the global placement. For
                        // example, a canvas tagged At2ndHand in MouseCtrller3rdPSAtNormalPC mode
                        // becomes a screen-space overlay.
                        myCanvasShowCtrl.myShowType = globalUIShowType;
                        SetCanvasRenderMode(canvases[i], myCanvasShowCtrl.myShowType);
                        SetCanvasesSize(canvases[i]);
                        SetCanvasPos(canvases[i], myCanvasShowCtrl.myShowType);

                        if (!allCanvasShowCtrllers.Contains(myCanvasShowCtrl))
                        {
                            allCanvasShowCtrllers.Add(myCanvasShowCtrl);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Every placement except ScreenSpace and AtPerson needs world space; AtPerson leaves the
        /// render mode as it is.
        /// </summary>
        private void SetCanvasRenderMode(Canvas _canvas, UIShowType _showType)
        {
            switch (_showType)
            {
                case UIShowType.ScreenSpace:
                    {
                        _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                    }
                    break;
                case UIShowType.At1stHand:
                case UIShowType.At2ndHand:
                case UIShowType.AtWorldPos:
                case UIShowType.AheadOfView:

                    _canvas.renderMode = RenderMode.WorldSpace;

                    break;
                case UIShowType.AtPerson:

                    break;
            }
        }
        /// <summary>
        /// At1stHand and AtPerson leave the canvas where it is. The scales map canvas pixels to
        /// world units: at 0.0004 a 1920-pixel canvas is 0.768 units wide, and at 0.0006 it is
        /// 1.152.
        /// </summary>
        private void SetCanvasPos(Canvas _canvas, UIShowType _showType)
        {
            switch (_showType)
            {
                case UIShowType.At2ndHand:
                    {
                        // Needs secondHand to be assigned; the canvas sits at a fixed offset from
                        // the hand, tilted 45 degrees.
                        _canvas.transform.SetParent(myCtrller.secondHand.transform);
                        RectTransform myCanvasRectTran = _canvas.GetComponent<RectTransform>();
                        myCanvasRectTran.localScale = new Vector3(0.0004f, 0.0004f, 0.0004f);
                        myCanvasRectTran.localPosition = new Vector3(0.35f, 0.22f, 0.21f);
                        myCanvasRectTran.localEulerAngles = new Vector3(45, 0, 0);
                    }
                    break;
                case UIShowType.At1stHand:

                    break;
                case UIShowType.AtWorldPos:
                    {
                        // The parent is the controller's child at the path
                        // VoxelStation/CenterObject; the canvas is centred on it with no rotation.
                        _canvas.transform.SetParent(myCtrller.transform.Find("VoxelStation/CenterObject"));
                        RectTransform myCanvasRectTran = _canvas.GetComponent<RectTransform>();
                        myCanvasRectTran.localScale = new Vector3(0.0006f, 0.0006f, 0.0006f);
                        myCanvasRectTran.localEulerAngles = new Vector3(0, 0, 0);
                        myCanvasRectTran.localPosition = new Vector3(0,
                            0,
                            0
                            );
                    }
                    break;
                case UIShowType.AheadOfView:
                    {
                        // Parented to the head so that the canvas follows it, with the same scale
                        // and 45-degree tilt as the hand placement.
                        _canvas.transform.SetParent(myCtrller.head.transform);
                        RectTransform myCanvasRectTran = _canvas.GetComponent<RectTransform>();
                        myCanvasRectTran.localScale = new Vector3(0.0004f, 0.0004f, 0.0004f);
                        myCanvasRectTran.localPosition = new Vector3(0.368f, 0.168f, 0.148f);
                        myCanvasRectTran.localEulerAngles = new Vector3(45, 0, 0);
                    }
                    break;
                case UIShowType.AtPerson:

                    break;
            }
        }

        /// <summary>
        /// Resizes in only two cases: quad-buffer with one horizontal screen, and side-by-side with
        /// more than one screen. All other combinations keep their current size. Both cases need a
        /// CanvasScaler on the canvas.
        /// </summary>
        private void SetCanvasesSize(Canvas _canvas)
        {
            if (isQuadStereo)
            {
                if (horScreenCnt == 1)
                {
                    RectTransform myCanvasRectTran = _canvas.GetComponent<RectTransform>();

                    myCanvasRectTran.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Screen.width);
                    myCanvasRectTran.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Screen.height);
                    // The scale is relative to a 1920-pixel design width: a 3840-wide screen gives
                    // 2, and a 1280-wide screen about 0.67.
                    _canvas.GetComponent<CanvasScaler>().scaleFactor = Screen.width * 1f / 1920 /* 设计时的项目framePorject窗口像素宽度*/;
                    return;
                }

            }
            else
            {
                if (horScreenCnt > 1)
                {
                    int width = Screen.width;
                    RectTransform myCanvasRectTran = _canvas.GetComponent<RectTransform>();

                    myCanvasRectTran.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
                    // The height is fixed at 1080 design pixels, whatever the actual screen
                    // height.
                    myCanvasRectTran.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1080);
                    // Float division (integer division gave 0): with width equal to Screen.width the
                    // factor is 0.5.
                    _canvas.GetComponent<CanvasScaler>().scaleFactor = Screen.width * 1f / 2 / width;
                }
            }
        }
        /// <summary>
        /// Canvas repositioning runs only when UI is meant to sit ahead of the view. Desktop stereo
        /// modes recompute the shared distance and update every registered canvas each frame.
        /// Headset modes do so only when mainHand.IsMenuButtonUp or CanvasShowCtrl.JudgeOffsetAhead
        /// returns true, so they need mainHand assigned.
        /// </summary>
        void Update()
        {
            if (vrUIShowTypeAtFirst == UIShowType.AheadOfView && myCtrller != null)
            {
                switch (interactiveType)
                {
                    case InteractiveType.SpaceMouseCtrllerAt1PassQuadBuffer:
                    case InteractiveType.SpaceMouseCtrllerAtScreen1SideBySide:
                    case InteractiveType.SpaceMouseCtrllerAt2PassQuadBuffer:
                    case InteractiveType.SpaceMouseCtrllerAtScreen3SideBySide:
                    case InteractiveType.SpaceMouseCtrllerAt3PassQuadBuffer:
                    case InteractiveType.SpaceTrackCtrllerAt1PassQuadBuffer:
                    case InteractiveType.SpaceTrackCtrllerAt2PassQuadBuffer:
                    case InteractiveType.SpaceTrackCtrllerAt3PassQuadBuffer:
                    case InteractiveType.SpaceTrackCtrllerAtScreen1SideBySide:
                    case InteractiveType.SpaceTrackCtrllerAtScreen3SideBySide:
                    case InteractiveType.SpaceTrackCtrllerAtScreen2SideBySide:
                    case InteractiveType.SpaceMouseCtrllerAtScreen2SideBySide:
                        {
                            CanvasShowCtrl.CalCanvasDistanceAheadView(myCtrller);
                            foreach (var item in allCanvasShowCtrllers)
                            {
                                item.UpdateCanvasPoseAheadView(true);
                            }
                        }
                        break;
                    case InteractiveType.VR:
                    case InteractiveType.RhinoXEdge:
                    case InteractiveType.PicoVR:
                    case InteractiveType.ViveVR:
                    case InteractiveType.RhinoMR:
                        {
                            if (myCtrller.mainHand.IsMenuButtonUp())
                            {
                                // 状态存储，按下菜单键后的第一帧，保存UI位置
                                CanvasShowCtrl.CalCanvasDistanceAheadView(myCtrller);
                                foreach (var item in allCanvasShowCtrllers)
                                {
                                    item.UpdateCanvasPoseAheadView(false);
                                }
                            }
                            else if (CanvasShowCtrl.JudgeOffsetAhead(myCtrller))
                            {
                                // 保证头部方向偏离一段时间后，重新让UI面在成角度
                                CanvasShowCtrl.CalCanvasDistanceAheadView(myCtrller);
                                foreach (var item in allCanvasShowCtrllers)
                                {
                                    item.UpdateCanvasPoseAheadView(false);
                                }
                            }
                        }
                        break;
                }
            }

            // The controller update runs each frame, after the canvas step.
            myCtrller.UpdateCtrller();


            // Fires once, on the frame W is released while either Ctrl key and either Shift key
            // are held.
            if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
            {
                if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
                {
                    if (Input.GetKeyUp(KeyCode.W))
                    {
                        instance.Switch1stOr3rdPerson();
                    }
                }
            }
        }


        /// <summary>
        /// Has no effect when no controller exists; otherwise it toggles the view and raises the
        /// controller's switch event.
        /// </summary>
        public void Switch1stOr3rdPerson()
        {
            myCtrller?.SwitchPersonType();
        }
    }
}
