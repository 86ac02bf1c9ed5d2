/*
 * Shared vocabulary for the controller layer: enums that select screen, UI placement, hand laser,
 * canvas visibility, message routing and interaction mode, plus hand-callback interfaces that
 * receive a Hand for enter and exit, drag, grab and button events. The HTC.UnityPlugin namespaces
 * declare collider-event, 3D-pointer and read-only collection interfaces. Each handler interface
 * there derives from IEventSystemHandler, so Unity's ExecuteEvents can dispatch to any component
 * that implements it. No type here holds state or logic, and enum numbers follow declaration order
 * unless an initializer sets them.
 */
using HTC.UnityPlugin.ColliderEvent;
using HTC.UnityPlugin.Pointer3D;
using UnityEngine;

namespace GeneralCtrller
{
    public enum CanvasVisibleType
    {
        ShowAlways,
        ShowHideByMenuBtn,
        ShowByMenuBtnDelayHide
    };

    public enum HandRayLaserType
    {
        None,
        Solid,
        LineRender,
        Part,
        /// <summary>
        /// Empty is an alias with None's value 0, so the two compare equal and a stored 0 may print
        /// as either name.
        /// </summary>
        Empty = None
    }

    /// <summary>
    /// Values run from Panel = 0 upward in declaration order, so inserting or reordering members
    /// changes any integer already stored or serialized.
    /// </summary>
    public enum ScreenType { Panel, VRHeadSet, SideBySideStereoScreen, QuadBufferStereoScreen, VRPNScreen,
        // 007、015 使用的名称，接在末尾
        stereoscopic, Vertical, WebGl, ConstantVisual, System3DHMD, PC3DKeyboard0, PC3DKeyboard1, ScreentAR,
        /// <summary>
        /// Here HMD is 13 and KeyboardAndMouse is 18 by position. Members without an initializer
        /// that follow an alias continue from the alias's value, so 键鼠 takes 18 and 混合 and 手柄
        /// become 19 and 20.
        /// </summary>
        HMD, Viewer, VR, Keyboard, Mouse, KeyboardAndMouse, HTCVIVE, PSVR_HMD, SIM_HMD,
        // 015 TF3DChoosingStep 用的中文名：键鼠即 KeyboardAndMouse，立体即 stereoscopic
        键鼠 = KeyboardAndMouse, 混合, 手柄, 立体 = stereoscopic }

    /// <summary>
    /// WorldPos aliases AtWorldPos (3), and cameraCenter, declared after it, therefore takes 4, the
    /// same number as AroundBody.
    /// </summary>
    public enum UIShowType { ScreenSpace, AheadOfView, At2ndHand, AtWorldPos, AroundBody, At1stHand, AtPerson, WorldPos = AtWorldPos, cameraCenter }

    public enum HandMessageType { MessageToDoWnXXXX, CallInterface, CallActor, MessageToOnMouseX }

    /// <summary>
    /// Modes start at MouseCtrller3rdPSAtNormalPC = 0 and count up by position, so None is 21,
    /// TVShow 35 and CarSimulator 54.
    /// </summary>
    public enum InteractiveType
    {
        MouseCtrller3rdPSAtNormalPC,
        SpaceMouseCtrllerAt1PassQuadBuffer,
        SpaceMouseCtrllerAtScreen1SideBySide,
        SpaceMouseCtrllerAt2PassQuadBuffer,
        SpaceMouseCtrllerAtScreen3SideBySide,
        SpaceMouseCtrllerAt3PassQuadBuffer,
        SpaceTrackCtrllerAt1PassQuadBuffer,
        SpaceTrackCtrllerAt2PassQuadBuffer,
        SpaceTrackCtrllerAt3PassQuadBuffer,
        Space,
        VR,
        TouchCtrller3rdPSAtPad,
        VoxelCtrller,
        RhinoXEdge,
        PicoVR,
        ViveVR,
        RhinoMR,
        SpaceTrackCtrllerAtScreen1SideBySide,
        SpaceTrackCtrllerAtScreen3SideBySide,
        SpaceTrackCtrllerAtScreen2SideBySide,
        SpaceMouseCtrllerAtScreen2SideBySide,
        None,
        TouchCtrller,
        TraditionalCtrller,
        CT19Ctrller,
        SpaceMouseCtrllerAt2PassTopBottom,
        SpaceMouseCtrllerAtScreenSideBySide,
        SpaceTrackCtrllerAt2PassTopBottom,
        SpaceTrackCtrllerAtScreenSideBySide,
        Ctrller3rdPerson,
        BrowserDemo,
        GuitarDemo,
        InternetDemo,
        Projection,
        TVbroadcast,
        TVShow,
        // 006 SystemSetting.Update 与 DontDestroyed 使用的名称
        OnlyWand, WandLCD, WandLB, WandVue, WandLCDVue, WandKB, WandNun, WandMultiVue, WandMultiLCD,
        Glove, GloveLCD, GloveVue, GloveKB, Android, VREdge, MobileTouch, MouseClickKb, KeyboardMouse, CarSimulator,
        /// <summary>
        /// An alias shares its target's number: PCMK, and the later Mouse and PC, are all 0, so
        /// comparisons cannot tell them apart and a switch cannot list two of them as separate
        /// cases.
        /// </summary>
        PCMK = MouseCtrller3rdPSAtNormalPC, ViveController = ViveVR, Null = None,
        // 007、012、014、015 使用的名称
        Mouse = MouseCtrller3rdPSAtNormalPC, PC = MouseCtrller3rdPSAtNormalPC, VRBuildin = VR,
        /// <summary>
        /// Desktop follows the alias VRBuildin, which equals VR (10), so Desktop is 11 and the
        /// names after it keep counting from there rather than from 55.
        /// </summary>
        Desktop, GSensor, GeneralBrowse, Headphone, Keyboard, Kinect, LM, LeapMotionGesture, LeapMotionHand, Light,
        LocomotionRoller, LocomotionTrapezohedron, LocomotionTreadmill, ML2Joystick, MouseDrag, NonIntelliDocViewer,
        Rocker, Screen, TouchPad, Tracker, UltraLeap, VRRocker, WebGL
    };

    public interface ITFSrcCellInfo { string GetSrcUrl(); }

    /// <summary>
    /// Every callback in these hand interfaces receives the Hand that raised it, and a component
    /// implements only the interfaces for the events it handles.
    /// </summary>
    public interface IEnterExit { void OnHandEnter(Hand hand); void OnHandExit(Hand hand); }

    /// <summary>
    /// Three callbacks bracket one drag: the start, repeated updates, and the end.
    /// </summary>
    public interface IStartDrag { void OnDragStart(Hand hand); void OnDrag(Hand hand); void OnDragEnd(Hand hand); }

    public interface IFuncBtnDoubleClick { void IActWnFuncBtnDoubleClick(Hand hand); }

    public interface IFuncBtnDn { void IActWnFuncBtnDn(Hand hand); }

    public interface IFuncBtnHold { void IActWnFuncBtnHold(Hand hand); }

    public interface IFuncBtnUp { void IActWnFuncBtnUp(Hand hand); }

    public interface IGrab { void OnGrabStart(Hand hand); void OnGrab(Hand hand); void OnGrabEnd(Hand hand); }

    public interface IMenuBtnDn { void IActWnMenuBtnDn(Hand hand); }

    public interface IMenuBtnHold { void IActWnMenuBtnHold(Hand hand); }

    public interface IMenuBtnUp { void IActWnMenuBtnUp(Hand hand); }
}

namespace HTC.UnityPlugin.ColliderEvent
{
    /// <summary>
    /// Describes an object that tracks colliders entering it and exposes them read-only through
    /// enteredColliders, by index or by enumeration.
    /// </summary>
    public interface IColliderEventCaster
    {
        GameObject gameObject { get; }
        Transform transform { get; }
        MonoBehaviour monoBehaviour { get; }
        Utility.IIndexedSetReadOnly<Collider> enteredColliders { get; }
        Rigidbody rigid { get; }
    }

    /// <summary>
    /// Button-style events carry ColliderButtonEventData, hover events ColliderHoverEventData and
    /// axis events ColliderAxisEventData, and each interface extends IEventSystemHandler so
    /// ExecuteEvents can find its implementers.
    /// </summary>
    public interface IColliderEventAxisChangedHandler : UnityEngine.EventSystems.IEventSystemHandler { void OnColliderEventAxisChanged(ColliderAxisEventData eventData); }

    public interface IColliderEventClickHandler : UnityEngine.EventSystems.IEventSystemHandler { void OnColliderEventClick(ColliderButtonEventData eventData); }

    public interface IColliderEventDragEndHandler : UnityEngine.EventSystems.IEventSystemHandler { void OnColliderEventDragEnd(ColliderButtonEventData eventData); }

    public interface IColliderEventDragFixedUpdateHandler : UnityEngine.EventSystems.IEventSystemHandler { void OnColliderEventDragFixedUpdate(ColliderButtonEventData eventData); }

    public interface IColliderEventDragStartHandler : UnityEngine.EventSystems.IEventSystemHandler { void OnColliderEventDragStart(ColliderButtonEventData eventData); }

    public interface IColliderEventDragUpdateHandler : UnityEngine.EventSystems.IEventSystemHandler { void OnColliderEventDragUpdate(ColliderButtonEventData eventData); }

    public interface IColliderEventDropHandler : UnityEngine.EventSystems.IEventSystemHandler { void OnColliderEventDrop(ColliderButtonEventData eventData); }

    public interface IColliderEventHoverEnterHandler : UnityEngine.EventSystems.IEventSystemHandler { void OnColliderEventHoverEnter(ColliderHoverEventData eventData); }

    public interface IColliderEventHoverExitHandler : UnityEngine.EventSystems.IEventSystemHandler { void OnColliderEventHoverExit(ColliderHoverEventData eventData); }

    public interface IColliderEventPressDownHandler : UnityEngine.EventSystems.IEventSystemHandler { void OnColliderEventPressDown(ColliderButtonEventData eventData); }

    public interface IColliderEventPressEnterHandler : UnityEngine.EventSystems.IEventSystemHandler { void OnColliderEventPressEnter(ColliderButtonEventData eventData); }

    public interface IColliderEventPressExitHandler : UnityEngine.EventSystems.IEventSystemHandler { void OnColliderEventPressExit(ColliderButtonEventData eventData); }

    public interface IColliderEventPressUpHandler : UnityEngine.EventSystems.IEventSystemHandler { void OnColliderEventPressUp(ColliderButtonEventData eventData); }
}

namespace HTC.UnityPlugin.Pointer3D
{
    /// <summary>
    /// Raycast target on a canvas, with an enabled flag and a switch for skipping graphics that
    /// face away.
    /// </summary>
    public interface ICanvasRaycastTarget { Canvas canvas { get; } bool enabled { get; } bool ignoreReversedGraphics { get; } }

    public interface IPointer3DPressEnterHandler : UnityEngine.EventSystems.IEventSystemHandler { void OnPointer3DPressEnter(Pointer3DEventData eventData); }

    public interface IPointer3DPressExitHandler : UnityEngine.EventSystems.IEventSystemHandler { void OnPointer3DPressExit(Pointer3DEventData eventData); }

    /// <summary>
    /// Describes a ray as segments handed out one at a time through out parameters, with
    /// ResetSegments and the bool result to restart and end the sequence.
    /// </summary>
    public interface IRaySegmentGenerator { bool enabled { get; set; } void ResetSegments(); bool NextSegment(out Vector3 direction, out float distance); }

    /// <summary>
    /// Writes hits into a list the caller supplies instead of returning a new one.
    /// </summary>
    public interface IRaycastMethod { bool enabled { get; } void Raycast(Ray ray, float distance, System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult> raycastResults); }

    public enum RaycastMode { DefaultRaycast, Projection, Projectile }
}

namespace HTC.UnityPlugin.Utility
{
    /// <summary>
    /// Read-only view of a set that is also indexed: items can be read by position, located with
    /// IndexOf, tested for membership or enumerated.
    /// </summary>
    public interface IIndexedSetReadOnly<T> : System.Collections.Generic.IEnumerable<T>
    {
        int Count { get; }
        T this[int index] { get; }
        bool Contains(T item);
        void CopyTo(T[] array, int arrayIndex);
        int IndexOf(T item);
    }

    /// <summary>
    /// Read-only keyed table whose entries can also be read by position, through GetKeyByIndex,
    /// GetValueByIndex and IndexOf.
    /// </summary>
    public interface IIndexedTableReadOnly<TKey, TValue> : System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<TKey, TValue>>
    {
        int Count { get; }
        System.Collections.Generic.ICollection<TKey> Keys { get; }
        System.Collections.Generic.ICollection<TValue> Values { get; }
        TValue this[TKey key] { get; }
        TKey GetKeyByIndex(int index);
        TValue GetValueByIndex(int index);
        bool ContainsKey(TKey key);
        bool TryGetValue(TKey key, out TValue value);
        void CopyTo(System.Collections.Generic.KeyValuePair<TKey, TValue>[] array, int arrayIndex);
        int IndexOf(TKey item);
    }
}
