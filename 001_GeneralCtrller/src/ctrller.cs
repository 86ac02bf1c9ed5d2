/*
 * Drives the interaction rig for one input mode: a head, up to two hands, and two camera anchors
 * (a first-person body and a third-person pivot). Initialize wires the parts and sets the starting
 * view. Each frame, UpdateCtrller has both hands parse input before either executes, then updates
 * the head. Switching view reparents the head root, or the main camera, between the two anchors,
 * and uses downward raycasts to stand the body on the ground. The teleport methods tween whichever
 * anchor is active with DOTween; the position-based overload first requires a WalkArea under the
 * target.
 */
using UnityEngine;
using DG.Tweening;
using System;

namespace GeneralCtrller
{
    public class Ctrller : MonoBehaviour
    {
        /// <summary>
        /// Selects every mode-dependent branch in this class. With None, Initialize only logs a
        /// reminder, and UpdateCtrller never updates the hands.
        /// </summary>
        public InteractiveType mInteractiveType = InteractiveType.None;

        public bool canSwitchFirstAndGodView { get; protected set; }

        public Head head;

        [Header("需要指定UI大小的时候进行设置——一般用于SpaceMouse、SpaceTrack等")]
        public int fixedUIWidth;
        public int fixedUIHeight;

        [Header("需要指定UI的X方向和Y方向的偏移，以应对异形屏幕")]
        public float fixedUIXPosOffset;
        public float fixedUIYPosOffset;

        /// <summary>
        /// Parent for the head root or camera in first-person view. SetPersonStatus activates, yaws
        /// and grounds it, and deactivates it in third person.
        /// </summary>
        public Transform firstPersonBody;
        /// <summary>
        /// Pivot for third-person view. It is placed focusDistance ahead of the camera, so the
        /// camera parented to it sits behind this point.
        /// </summary>
        public Transform thirdPersonRoot;

        /// <summary>
        /// Starts false, so the first SetPersonStatus call from Initialize sets up third-person
        /// view for non-VR modes.
        /// </summary>
        public bool IsFirstPerson { get; protected set; }
        /// <summary>
        /// Raised with the new IsFirstPerson value after every actual switch.
        /// </summary>
        public System.Action<bool> actionSwitchingPersonType;

        public Hand mainHand;
        public Hand secondHand;

        /// <summary>
        /// Initialize sets this to true only when both mainHand and secondHand are present.
        /// </summary>
        public bool haveTwoHands { get; set; }

        private bool allowGrabActor;
        /// <summary>
        /// Setting false clears each present hand's current grab target; setting true only records
        /// the flag.
        /// </summary>
        public bool AllowGrabActor {
            get {
                return allowGrabActor;
            }
            set {
                allowGrabActor = value;
                if (!allowGrabActor) {
                    if (mainHand != null) {
                        mainHand.ResetCurGrabPartActor();
                    }
                    if (secondHand != null) {
                        secondHand.ResetCurGrabPartActor();
                    }
                }
            }
        }

        private bool allowDisasmActor;
        /// <summary>
        /// Works like AllowGrabActor, but setting false clears each hand's list of disassembly
        /// targets.
        /// </summary>
        public bool AllowDisasmActor {
            get {
                return allowDisasmActor;
            }
            set {
                allowDisasmActor = value;
                if (!allowDisasmActor) {
                    if (mainHand != null) {
                        mainHand.ResetCurDisasmPartActorsList();
                    }
                    if (secondHand != null) {
                        secondHand.ResetCurDisasmPartActorsList();
                    }
                }
            }
        }

        /// <summary>
        /// Must run before UpdateCtrller. Head and mainHand fall back to the first matching
        /// component found in children when unassigned; secondHand has no fallback and must be
        /// assigned. The head is initialized before SetPersonStatus because that method reads the
        /// head's camera and root transform.
        /// </summary>
        internal void Initialize()
        {

            if (mInteractiveType == InteractiveType.None)
            {
                Debug.Log("请为操作控制器设置交互类型");
            }

            if (head == null)
            {
                head = transform.GetComponentInChildren<Head>();
            }

            if (head != null)
            {
                head.Initialize(this);

                // Applies the current IsFirstPerson value, which is false at this point, to the
                // anchors.
                SetPersonStatus();

            }
            else
            {
                Debug.Log("Head == null");
            }


            if (mainHand == null)
            {
                mainHand = transform.GetComponentInChildren<Hand>();
            }

            if (mainHand != null)
            {
                mainHand.Initialize(this);
            }
            else
            {
                Debug.Log("没有为mainHand赋值。");
            }

            if (secondHand != null)
            {
                secondHand.Initialize(this);
            }
            else {
                Debug.Log("没有为secondHand赋值。");
            }

            haveTwoHands = mainHand != null && secondHand != null;
        }

        internal void UpdateCtrller()
        {
            // Only these six modes drive the hands from here; every other mode skips the hands and
            // only updates the head.
            if (mInteractiveType == InteractiveType.MouseCtrller3rdPSAtNormalPC
                || mInteractiveType == InteractiveType.TouchCtrller3rdPSAtPad
                || mInteractiveType == InteractiveType.PicoVR
                || mInteractiveType == InteractiveType.ViveVR
                || mInteractiveType == InteractiveType.RhinoMR
                || mInteractiveType == InteractiveType.RhinoXEdge)
            {

                // All parsing happens before any execution, so each hand's ExecuteAction runs
                // after both hands have parsed this frame.
                if (mainHand != null)
                {
                    mainHand.ParseHandInfo();
                }

                if (secondHand != null)
                {
                    secondHand.ParseHandInfo();
                }

                if (mainHand != null)
                {
                    mainHand.ExecuteAction();
                }
                if (secondHand != null)
                {
                    secondHand.ExecuteAction();
                }

            }

            if (head != null)
            {
                head.UpdateHead();
            }
        }

        /// <summary>
        /// Does nothing when already in the requested view, so the event fires only on a real
        /// change. For example, calling SwitchPersonType(true) twice fires it once.
        /// </summary>
        public void SwitchPersonType(bool _toFirstPerson)
        {
            if (IsFirstPerson != _toFirstPerson)
            {
                IsFirstPerson = _toFirstPerson;
                SetPersonStatus();
                actionSwitchingPersonType?.Invoke(IsFirstPerson);
            }
        }

        /// <summary>
        /// Unlike the overload, this always flips the view and always raises the event.
        /// </summary>
        public void SwitchPersonType()
        {
            IsFirstPerson = !IsFirstPerson;
            SetPersonStatus();
            actionSwitchingPersonType?.Invoke(IsFirstPerson);
        }

        /// <summary>
        /// Places the anchors for the current IsFirstPerson. VR-family modes go to
        /// SetVRPersonStatus. Every other mode moves the head root, or the main camera when the
        /// head has no root, between firstPersonBody and thirdPersonRoot.
        /// </summary>
        private void SetPersonStatus()
        {
            switch (mInteractiveType)
            {
                case InteractiveType.VR:
                case InteractiveType.RhinoXEdge:
                case InteractiveType.PicoVR:
                case InteractiveType.ViveVR:
                case InteractiveType.RhinoMR:
                    {
                        SetVRPersonStatus();
                    }
                    break;
                default:
                    {
                        // 人在前面
                        if (IsFirstPerson)
                        {
                            firstPersonBody.gameObject.SetActive(true);
                            // Only the camera's yaw goes to the body, so the body stays upright;
                            // the pitch is moved onto the head further down.
                            firstPersonBody.eulerAngles = new Vector3(0, head.myMainCam.transform.eulerAngles.y, 0);
                            Vector3 thirdPersonHeadPos = Vector3.zero;
                            if (head.headRootTran != null)
                            {
                                thirdPersonHeadPos = head.headRootTran.position;
                            }
                            else
                            {
                                thirdPersonHeadPos = head.myMainCam.transform.position;
                            }
                            // Starting 0.1 above the head point lets the ray hit a surface level
                            // with that point. The mask excludes layers 2 (Ignore Raycast) and 10
                            // from the ground search.
                            Ray ray = new Ray(thirdPersonHeadPos + new Vector3(0, 0.1f, 0), Vector3.down);


                            if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, ~((1 << 10) | (1 << 2))))
                            {
                                // The body origin goes 0.3 above the hit. With a unit-scale body
                                // and the head at local height 1.43, a floor at y = 0 puts the eye
                                // at about y = 1.73.
                                firstPersonBody.position = new Vector3(thirdPersonHeadPos.x
                                    , hit.point.y + 0.3f
                                    , thirdPersonHeadPos.z
                                    );
                            }
                            else
                            {
                                // Fallback when nothing lies below the head, for example when the
                                // head is under the floor: the ray is cast from 100 units higher,
                                // with no layer mask. If this also misses, the body keeps its
                                // previous position.
                                if (head.headRootTran != null)
                                {
                                    ray = new Ray(head.headRootTran.position + new Vector3(0, 100, 0), Vector3.down);
                                }
                                else
                                {
                                    ray = new Ray(head.myMainCam.transform.position + new Vector3(0, 100, 0), Vector3.down);
                                }
                                if (Physics.Raycast(ray, out hit))
                                {
                                    firstPersonBody.position = new Vector3(thirdPersonHeadPos.x
                                        , hit.point.y + 0.3f
                                        , thirdPersonHeadPos.z
                                        );
                                }
                            }

                            if (head.headRootTran != null)
                            {
                                // SetParent keeps the world pose, so the local values are
                                // overwritten afterwards. Pitch is kept, yaw and roll are zeroed
                                // because the body already carries the yaw, and the height is
                                // fixed at 1.43.
                                head.headRootTran.SetParent(firstPersonBody);
                                head.headRootTran.localEulerAngles = new Vector3(head.myMainCam.transform.localEulerAngles.x, 0, 0);
                                head.headRootTran.localPosition = new Vector3(0, 1.43f, 0);
                            }
                            else
                            {
                                head.myMainCam.transform.SetParent(firstPersonBody);
                                head.myMainCam.transform.localEulerAngles = new Vector3(head.myMainCam.transform.localEulerAngles.x, 0, 0);
                                head.myMainCam.transform.localPosition = new Vector3(0, 1.43f, 0);
                            }

                        }
                        else
                        {
                            // 人在后面
                            if (head.headRootTran != null)
                            {
                                thirdPersonRoot.eulerAngles = new Vector3(head.headRootTran.eulerAngles.x, head.headRootTran.transform.eulerAngles.y, 0);
                                // The pivot is placed focusDistance along the view direction, with
                                // the view's pitch and yaw and no roll. For example, a camera at
                                // (0,2,0) looking along +z with focusDistance 5 gives a pivot at
                                // (0,2,5).
                                thirdPersonRoot.position = head.headRootTran.transform.TransformPoint(new Vector3(0, 0, head.focusDistance));
                            }
                            else
                            {
                                thirdPersonRoot.eulerAngles = new Vector3(head.myMainCam.transform.eulerAngles.x, head.myMainCam.transform.eulerAngles.y, 0);
                                thirdPersonRoot.position = head.myMainCam.transform.TransformPoint(new Vector3(0, 0, head.focusDistance));
                            }


                            if (head.headRootTran != null)
                            {
                                // SetParent keeps the world position, so the head ends up about
                                // focusDistance behind the pivot. Zeroing the local rotation makes
                                // it look along the pivot's forward, towards the pivot, so
                                // rotating the pivot orbits the view around that point.
                                head.headRootTran.SetParent(thirdPersonRoot);
                                head.headRootTran.localEulerAngles = Vector3.zero;
                            }
                            else
                            {
                                head.myMainCam.transform.SetParent(thirdPersonRoot);
                                head.myMainCam.transform.localEulerAngles = Vector3.zero;
                            }

                            // The body is hidden only after the head has been moved off it.
                            firstPersonBody.gameObject.SetActive(false);


                        }
                    }
                    break;
            }
        
        }

        /// <summary>
        /// VR modes only adjust the body in first person; third person leaves everything untouched.
        /// The body scale is reset to 1, and the body keeps its x and z while its origin is put
        /// exactly on the ground under headRootTran. Unlike the non-VR branch, this path has no
        /// camera fallback, so headRootTran must be set.
        /// </summary>
        private void SetVRPersonStatus()
        {
            if (IsFirstPerson)
            {
                firstPersonBody.localScale = Vector3.one;

                Ray ray = new Ray(head.headRootTran.position, Vector3.down);
                if (Physics.Raycast(ray, out RaycastHit hit))
                {
                    firstPersonBody.position = new Vector3(firstPersonBody.position.x, hit.point.y, firstPersonBody.position.z);
                }
                else
                {
                    // Fallback from 100 units above when the first ray misses; on a second miss
                    // the body height stays as it was.
                    ray = new Ray(head.headRootTran.position + new Vector3(0, 100, 0), Vector3.down);
                    if (Physics.Raycast(ray, out hit))
                    {
                        firstPersonBody.position = new Vector3(firstPersonBody.position.x, hit.point.y, firstPersonBody.position.z);
                    }
                }
            }
        }


        /// <summary>
        /// 禁用可行走区域
        /// </summary>
        public void DisableWalkArea()
        {
            // FindObjectsOfType returns only active objects, so WalkAreas on inactive objects keep
            // their enabled state.
            WalkArea[] walkAreas = UnityEngine.Object.FindObjectsOfType<WalkArea>();
            for (int i = 0; i < walkAreas.Length; i++)
            {
                walkAreas[i].enabled = false;
            }
        }

        /// <summary>
        /// 恢复可行走区域
        /// </summary>
        public void ResumeWalkArea()
        {
            // Counterpart of DisableWalkArea, with the same limit to active objects.
            WalkArea[] walkAreas = UnityEngine.Object.FindObjectsOfType<WalkArea>();
            for (int i = 0; i < walkAreas.Length; i++)
            {
                walkAreas[i].enabled = true;
            }
        }

        /// <summary>
        /// 传送到目标点
        /// </summary>
        /// <param name="_hand"></param>
        internal void TransportToTarget(Hand _hand)
        {
            // Uses the hand's current ray hit, and VR and VoxelCtrller only log. First person goes
            // through the Vector2 overload, which checks for a WalkArea. Third person tweens the
            // pivot straight to the hit's x and z at height 1.5 over 0.5 s, with no WalkArea
            // check.
            switch (mInteractiveType)
            {
                case InteractiveType.VR:
                case InteractiveType.VoxelCtrller:
                    {
                        Debug.Log("控制器前往目标传送点");
                    }
                    break;
                default:
                    {
                        if (IsFirstPerson)
                        {
                            TransportToTarget(new Vector2(_hand.HitInfo.point.x, _hand.HitInfo.point.z));
                        }
                        else
                        {
                            thirdPersonRoot.DOMove(new Vector3(_hand.HitInfo.point.x, 1.5f, _hand.HitInfo.point.z), 0.5f);
                        }
                    }
                    break;
            }
        }


        public void TransportToTarget(Vector2 targetXZ)
        {
            // The ray starts at y = 100 and is 200 long, so only surfaces between y = 100 and y =
            // -100 count.
            Ray ray = new Ray(new Vector3(targetXZ.x, 100, targetXZ.y), Vector3.down);
            bool canTransport = false;
            float y = 0;
            // When nothing is hit, the tip is shown. When there are hits but none carries a
            // WalkArea, nothing moves and no tip appears.
            RaycastHit[] tempHits = Physics.RaycastAll(ray, 200);
            if (tempHits == null || tempHits.Length == 0)
            {
                HoverTips.Instance.ShowTips("此处不能传送，下面是万丈深渊", false);
            }
            else
            {
                // Takes the first hit in array order whose transform has a WalkArea. RaycastAll
                // returns hits unsorted, so with several WalkAreas on the ray, which height is
                // used depends on that order.
                for (int i = 0; i < tempHits.Length; i++)
                {
                    if (tempHits[i].transform.GetComponent<WalkArea>() != null)
                    {
                        canTransport = true;
                        y = tempHits[i].point.y;
                        break;
                    }
                }
            }

            if (canTransport)
            {
                switch (mInteractiveType)
                {
                    case InteractiveType.VR:
                    case InteractiveType.VoxelCtrller:
                        {
                            Debug.Log("控制器前往目标传送点——该功能在当前平台上不支持");
                        }
                        break;
                    case InteractiveType.RhinoXEdge:
                    case InteractiveType.PicoVR:
                    case InteractiveType.ViveVR:
                    case InteractiveType.RhinoMR:
                        {
                            // VR modes are forced into first person first; then the body is
                            // tweened so that its origin lands on the WalkArea surface.
                            SwitchPersonType(true);
                            firstPersonBody.DOMove(new Vector3(targetXZ.x, y, targetXZ.y), 0.5f);
                        }
                        break;
                    default:
                        {
                            if (IsFirstPerson)
                            {
                                firstPersonBody.DOMove(new Vector3(targetXZ.x, y, targetXZ.y), 0.5f);
                            }
                            else
                            {
                                // Third person adds 1.5 to the ground height: a WalkArea at y = 2
                                // sends the pivot to y = 3.5.
                                thirdPersonRoot.DOMove(new Vector3(targetXZ.x, y + 1.5f, targetXZ.y), 0.5f);
                            }
                        }
                        break;
                }
            }

        }

        /// <summary>
        /// 传送到传送点
        /// </summary>
        /// <param name="_hand"></param>
        internal void TransportToPortalPoint(Hand _hand)
        {
            // The hand's current hit must be on an object with a PortalPoint component, because
            // its transform is read without a null check. First person moves the body origin onto
            // the portal's position. Third person takes the portal's x and z and holds the pivot
            // at height 1.5.
            switch (mInteractiveType)
            {
                case InteractiveType.VR:
                case InteractiveType.VoxelCtrller:
                    {
                        Debug.Log("控制器前往目标传送点——该功能在当前平台上不支持");
                    }
                    break;
                default:
                    {
                        if (IsFirstPerson)
                        {
                            firstPersonBody.DOMove(_hand.HitInfo.transform.GetComponent<PortalPoint>().transform.position, 0.5f);
                        }
                        else
                        {
                            Vector3 tempHitPos = _hand.HitInfo.transform.GetComponent<PortalPoint>().transform.position;
                            thirdPersonRoot.DOMove(new Vector3(tempHitPos.x, 1.5f, tempHitPos.z), 0.5f);
                        }
                    }
                    break;
            }
        }
    }
}
