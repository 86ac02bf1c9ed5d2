/*
 * Runs a third-person orbit camera. The parent transform rootObj is the pivot that rotates and
 * pans. This transform is the camera rig on the pivot's negative local z, so its distance from the
 * pivot is the view length. Each update applies keyboard moves first; then, only while the head is
 * effective, left drag rotates, right drag pans and the wheel zooms, with raycasts stopping moves
 * into colliders. The Align, Focus and Follow methods tween the pivot and the rig with DOTween.
 * Initialize must run first, because it sets rootObj.
 */
using DG.Tweening;
using System;
using UnityEngine;
namespace GeneralCtrller.MouseCtrller
{
    /// <summary>
    /// 第三人称旋转镜头
    /// </summary>
    public class Simple3ndPSHeadByMouse : Head
    {
        /// <summary>
        /// 内部单例
        /// </summary>
        public static Simple3ndPSHeadByMouse Instance;
        //
        internal Transform rootObj;
        /// <summary>
        /// Set in Initialize to the starting pivot-to-camera distance and used as the reference for
        /// speed scaling. It is static, so all instances share it.
        /// </summary>
        public static float oriViewL = 1;
        //
        public Vector3 trsSpeed = new Vector3(1, 1, 1);
        //
        public Vector2 rotSpeedV2 = new Vector2(1, 1);
        //
        Vector2 mouseStartV2;
        Vector2 mouseStartV2AtPadRtDn;

        /// <summary>
        /// Minimum (x) and maximum (y) view length, used by the zoom clamp; the align methods raise
        /// y when a target needs more room.
        /// </summary>
        public Vector2 limitL;
        /// <summary>
        /// Current pivot-to-camera distance, used as the ray length in AdjustByCollider.
        /// </summary>
        protected float curViewL;

        /// <summary>
        /// Clamp range for the pivot's yaw in degrees. The default 0 to 360 covers every value
        /// Unity reports, so it does not limit yaw.
        /// </summary>
        public Vector2 limitedXAngle = new Vector2(0, 360);

        /// <summary>
        /// Clamp range for pitch in signed degrees, after CheckAngle maps the angle into the -180
        /// to 180 range.
        /// </summary>
        public Vector2 limitedYAngle = new Vector2(-15, 75);


        public Vector3 initialPos = Vector3.up;
        public Vector3 initialRot = Vector3.zero;
        public float initialDist = 2;
        //鼠标按下在显示区域
        [SerializeField]
        bool mouseDnOnAreaCanCtrlCam = false;


        void Awake()
        {
            Instance = this;
            // Camera collision checks use every layer except layer 10. Pivot checks in TranslateXY
            // use only layer 9.
            colLayerMaskExtGeneralCtrller = 1 << 10;
            //
            colLayerMaskExtGeneralCtrller = ~(colLayerMaskExtGeneralCtrller);
            //
            envColLayerMaskInEnvironment = 1 << 9;

        }


        public override void Initialize(Ctrller _ctrller)
        {
            base.Initialize(_ctrller);
            //
            rootObj = transform.parent;
            // The camera's starting offset from the pivot becomes both the reference distance and
            // the current view length.
            oriViewL = Vector3.Distance(rootObj.position, transform.position);
            curViewL = oriViewL;
        }
        int colLayerMaskExtGeneralCtrller;
        int envColLayerMaskInEnvironment;

        /// <summary>
        /// Mouse camera control is disabled while the main hand holds an actor that pauses view
        /// rotation, or while it has a grab or disassembly part. Otherwise the base class decides.
        /// </summary>
        protected override void JudgeEffective()
        {
            //交互类型中启用第三人称镜头控制
            if (myCtrller.mainHand.curHoldActor != null && myCtrller.mainHand.curHoldActor.pausingMouseRotViewWhenHolding)
            {
                isEffective = false;
                return;
            }

            if (myCtrller.mainHand.curGrabPartActorTemp != null)
            {
                isEffective = false;
                return;
            }
            if (myCtrller.mainHand.curDisasmPartActorTemp != null)
            {
                isEffective = false;
                return;
            }

            base.JudgeEffective();

        }

        public override void UpdateThirdPersonHead()
        {
            // Keyboard control runs before the effectiveness check, so it still works while mouse
            // control is disabled.
            CtrlViewWithKBAtWin();
            if (!isEffective) return;
            if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.F11))
            {
                mouseDnOnAreaCanCtrlCam = true;
                mouseStartV2 = Input.mousePosition;
            }
            else if (Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.F12))
            {
                mouseDnOnAreaCanCtrlCam = true;
                mouseStartV2 = Input.mousePosition;
            }

            // This runs between press and release handling, so on the press frame mouseStartV2
            // equals the cursor and the move is zero.
            CtrlViewWithMouseAtWin();

            // Releasing ends the drag, so a held button that was pressed while ineffective never
            // moves the camera.
            if (Input.GetMouseButtonUp(0) || Input.GetKeyUp(KeyCode.F11))
            {
                mouseDnOnAreaCanCtrlCam = false;
            }
            else if (Input.GetMouseButtonUp(1) || Input.GetKeyUp(KeyCode.F12))
            {
                mouseDnOnAreaCanCtrlCam = false;
            }

        }


        /// <summary>
        /// 以平台方式控制镜头
        /// </summary>
        void CtrlViewWithMouseAtWin()
        {
            if (Input.GetMouseButton(0) || Input.GetKey(KeyCode.F11))
            {
                if (mouseDnOnAreaCanCtrlCam)
                {
                    // Horizontal drag is divided by 5 and vertical drag multiplied by 5, and
                    // RotAtX and RotAtY scale them further by 30 and 4.
                    RotAtX((Input.mousePosition.x - mouseStartV2.x) / 5);
                    RotAtY((mouseStartV2.y - Input.mousePosition.y) * 5);
                }
            }
            if (Input.GetMouseButton(1) || Input.GetKey(KeyCode.F12))
            {
                // The pan is opposite to the drag, at half the pixel distance, so the scene
                // follows the cursor.
                if (mouseDnOnAreaCanCtrlCam) TranslateXY(new Vector2((mouseStartV2.x - Input.mousePosition.x) / 2, (mouseStartV2.y - Input.mousePosition.y) / 2));
            }
            // The start point is reset every frame, so both rotation and pan use per-frame deltas
            // rather than the total drag.
            mouseStartV2 = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

            // Zoom uses the wheel every frame, with no button needed.
            TranslateL(Input.GetAxis("Mouse ScrollWheel"));
        }

        void CtrlViewWithKBAtWin()
        {
            //浏览器
            if (CtrllerManager.instance.interactiveType == InteractiveType.BrowserDemo || CtrllerManager.instance.interactiveType == InteractiveType.GuitarDemo ||
                CtrllerManager.instance.interactiveType == InteractiveType.InternetDemo || CtrllerManager.instance.interactiveType == InteractiveType.Projection ||
                CtrllerManager.instance.interactiveType == InteractiveType.TVbroadcast || CtrllerManager.instance.interactiveType == InteractiveType.TVShow)
            {
                // In these interactive types, the "JK" and "UI" axes rotate the view, Horizontal
                // pans it and Vertical moves the pivot forward or back, every frame.
                RotAtX(Input.GetAxis("JK") * 1);
                RotAtY(Input.GetAxis("UI") * 1);

                TranslateXY(new Vector2(Input.GetAxis("Horizontal"), 0));
                TranslateZ(Input.GetAxis("Vertical"));
            }
            else
            {
                //可操作
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    // Ctrl with arrows pans by 0.1 per frame before speed and time scaling. Left
                    // beats right and up beats down when both are held.
                    if (Input.GetKey(KeyCode.LeftArrow))
                    {
                        TranslateXY(new Vector2(-0.1f, 0));
                    }
                    else if (Input.GetKey(KeyCode.RightArrow))
                    {
                        TranslateXY(new Vector2(0.1f, 0));
                    }
                    if (Input.GetKey(KeyCode.UpArrow))
                    {
                        TranslateXY(new Vector2(0, 0.1f));
                    }
                    else if (Input.GetKey(KeyCode.DownArrow))
                    {
                        TranslateXY(new Vector2(0, -0.1f));
                    }

                    // Ctrl with plus or minus moves the pivot along its forward axis.
                    if (Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.Plus))
                    {
                        TranslateZ(10);
                    }
                    else if (Input.GetKey(KeyCode.KeypadMinus) || Input.GetKey(KeyCode.Minus))
                    {
                        TranslateZ(-10);
                    }
                }
            }

        }

        /// <summary>
        /// 旋转X
        /// </summary>
        /// <param name="deltaX"></param>
        void RotAtX(float deltaX)
        {
            // Despite the name, this is yaw about world up, scaled by rotSpeedV2.x, 30 and frame
            // time.
            rootObj.Rotate(Vector3.up, rotSpeedV2.x * deltaX * 30 * Time.deltaTime, Space.World);
            // Roll is forced to zero after each rotation so the horizon stays level.
            rootObj.localEulerAngles = new Vector3(rootObj.localEulerAngles.x, Mathf.Clamp(rootObj.localEulerAngles.y, limitedXAngle.x, limitedXAngle.y), 0);
        }

        /// <summary>
        /// 旋转Y
        /// </summary>
        /// <param name="deltaY"></param>
        void RotAtY(float deltaY)
        {
            // Pitch is about the camera's right axis, so tilting follows the current view.
            rootObj.Rotate(transform.right, rotSpeedV2.y * deltaY * 4 * Time.deltaTime, Space.World);
            // Unity reports pitch in the 0 to 360 range, so it is made signed before clamping.
            // Without that, looking slightly up at 350 degrees would clamp to 75.
            rootObj.localEulerAngles = new Vector3(Mathf.Clamp(CheckAngle(rootObj.localEulerAngles.x), limitedYAngle.x, limitedYAngle.y), rootObj.localEulerAngles.y, 0);
        }

        /// <summary>
        /// Maps 0 to 360 degrees onto -180 to 180. For example, 350 gives 170, which is above 0, so
        /// it returns -10; 30 gives -150, so it returns 30.
        /// </summary>
        public float CheckAngle(float value)
        {
            float angle = value - 180;
            if (angle > 0)
            {
                return angle - 180;
            }
            return angle + 180;
        }

        /// <summary>
        /// 移动L
        /// 
        /// </summary>
        /// <param name="deltaL"></param>
        void TranslateL(float deltaL)
        {
            // Positive deltaL moves the camera forward toward the pivot. That is blocked once it
            // is closer than the minimum; moving back out is blocked beyond the maximum.
            if (Mathf.Abs(transform.localPosition.z) < Mathf.Abs(limitL.x) && deltaL > 0)
            {
                deltaL = 0;
            }
            if (Mathf.Abs(transform.localPosition.z) > Mathf.Abs(limitL.y) && deltaL < 0)
            {
                deltaL = 0;
            }

            //空间缩放补偿
            float _deltaL = trsSpeed.z * deltaL * (Vector3.Distance(rootObj.position, transform.position) / oriViewL) * Time.deltaTime;
            //验证路径上是否发生碰撞
            if (!Physics.Raycast(new Ray(transform.position, transform.forward * _deltaL), Mathf.Abs(_deltaL) * 1.5f))
            {
                // The move only happens if a ray 1.5 times the step length in the move's direction
                // hits nothing on any layer. Speed is multiplied by distance over oriViewL, so at
                // twice the starting distance the zoom is twice as fast.
                transform.Translate(new Vector3(0, 0, _deltaL), Space.Self);
                // The camera stays behind the pivot on negative z, with its distance clamped
                // between limitL.x and limitL.y.
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -Mathf.Clamp(Mathf.Abs(transform.localPosition.z), limitL.x, limitL.y));
                curViewL = Mathf.Abs(transform.localPosition.z);
            }

        }

        /// <summary>
        /// 平移XY
        /// </summary>
        /// <param name="deltaXY"></param>
        void TranslateXY(Vector2 deltaXY)
        {
            // Pan amounts scale with trsSpeed and frame time, so a held key moves the same speed
            // at any frame rate.
            float deltaX = trsSpeed.x * deltaXY.x * Time.deltaTime;
            float deltaY = trsSpeed.y * deltaXY.y * Time.deltaTime;
            //验证路径上是否发生碰撞
            Ray ray = new Ray(rootObj.position, rootObj.TransformDirection(new Vector3(deltaX, deltaY, 0)));
            Debug.DrawRay(ray.origin, ray.direction);//测试需要
            // The pivot is first tested against environment layer 9, then the camera against all
            // layers except 10. The pivot moves only if both rays, each as long as the summed pan
            // step, hit nothing.
            if (!Physics.Raycast(ray, Mathf.Abs(deltaX) + Mathf.Abs(deltaY), envColLayerMaskInEnvironment))
            {
                ray = new Ray(transform.position, transform.TransformDirection(new Vector3(deltaX, deltaY, 0)));
                if (!Physics.Raycast(ray, Mathf.Abs(deltaX) + Mathf.Abs(deltaY), colLayerMaskExtGeneralCtrller))
                {
                    // The pivot moves in its own axes, and the camera follows as its child.
                    rootObj.Translate(new Vector3(deltaX, deltaY, 0), Space.Self);
                }
                else
                {
                    Debug.Log("摄像机超出环境边界");
                }
            }
            else
            {
                Debug.Log("目标点超出环境边界");
            }
        }

        /// <summary>
        /// Moves the pivot, not the camera, along the pivot's forward axis at a speed scaled by the
        /// current view length.
        /// </summary>
        void TranslateZ(float deltaL)
        {
            // The limits are checked against the pivot's own local z and block negative moves
            // below |limitL.x| and positive moves beyond |limitL.y|.
            if (Mathf.Abs(rootObj.localPosition.z) < Mathf.Abs(limitL.x) && deltaL < 0)
            {
                deltaL = 0;
            }
            if (Mathf.Abs(rootObj.localPosition.z) > Mathf.Abs(limitL.y) && deltaL > 0)
            {
                deltaL = 0;
            }

            rootObj.Translate(new Vector3(0, 0, trsSpeed.z * deltaL * (Vector3.Distance(rootObj.position, transform.position) / oriViewL) * Time.deltaTime), Space.Self);

        }


        /// <summary>
        /// 通过碰撞体调节头显
        /// </summary>
        void AdjustByCollider()
        {
            // Looks forward along the view for a collider between the camera and a point curViewL
            // ahead. If there is none, it looks backward from the pivot for a collider behind it.
            RaycastHit hit, hit2;
            if (Physics.Raycast(new Ray(transform.position, transform.forward), out hit, curViewL, colLayerMaskExtGeneralCtrller))
            {
                if (Physics.Raycast(new Ray(hit.point, -transform.forward), out hit2, hit.distance, colLayerMaskExtGeneralCtrller) && hit2.distance < hit.distance)
                {
                    // The back ray from the front hit finds the near face of that collider. The
                    // camera is tweened to a new distance that adds the collider's depth, minus a
                    // 0.05 margin, over 0.3 seconds.
                    transform.DOLocalMoveZ(-Mathf.Abs(curViewL - hit.distance + hit2.distance - 0.05f), 0.3f);
                }
            }
            else if (Physics.Raycast(new Ray(rootObj.position, -transform.forward), out hit2, curViewL, colLayerMaskExtGeneralCtrller))
            {
                // The camera is pulled in to 0.05 short of the collider behind the pivot.
                transform.DOLocalMoveZ(-Mathf.Abs(hit2.distance - 0.05f), 0.3f);//由于存在镜头距离任务设置。所以重新调整
            }

        }


        public override Vector3 GetForwardPosition()
        {
            return rootObj.position;
        }

        /// <summary>
        /// 跟随摄像机前部观察
        /// </summary>
        /// <param name="cam"></param>
        /// <param name="targetTran"></param>
        public override void FollowingPreCam(Camera cam, Transform targetTran)
        {
            base.FollowingPreCam(cam, targetTran);
            // 目标为空时用基类在预置相机前方建的"Target"
            if (targetTran == null) targetTran = cam.transform.Find("Target");
            // The pivot copies the target's pose and the camera copies the preset camera's world
            // pose, so the view matches the preset exactly.
            rootObj.position = targetTran.position;
            rootObj.eulerAngles = targetTran.eulerAngles;
            //
            transform.position = cam.transform.position;
            transform.eulerAngles = cam.transform.eulerAngles;
            //
            if (mainCams != null)
            {
                // When mainCams is set, every camera in it takes the preset field of view;
                // myMainCam is only used when mainCams is null.
                for (int i = 0; i < mainCams.Length; i++)
                {
                    mainCams[i].fieldOfView = cam.fieldOfView;
                }
            }
            else if (myMainCam != null)
            {
                myMainCam.fieldOfView = cam.fieldOfView;
            }

        }

        /// <summary>
        /// 对准预置相机
        /// </summary>
        /// <param name="cam"></param>
        /// <param name="targetTran"></param>
        public override void AlignHeadToPreCam(Camera cam, Transform targetTran, Action loadedAction = null)
        {
            Debug.Log("AlignHeadToPreCam:" + cam.transform.name);
            // SetKeyView is added to the callback, so it runs when the alignment tween ends.
            if (ViewManager.Instance != null) loadedAction += ViewManager.Instance.SetKeyView;
            //
            Vector3 vv3;
            // With no target, the pivot goes to a point in front of the preset camera at the
            // current view length, so the distance does not change. With a target, the pivot goes
            // to the target and the distance becomes the camera-to-target distance.
            if (targetTran == null)
            {
                vv3 = new Vector3(0, 0, Mathf.Abs(transform.localPosition.z));
                rootObj.DOMove(cam.transform.TransformPoint(new Vector3(0, 0, Mathf.Abs(transform.localPosition.z))), 0.5f);
                rootObj.DORotate(cam.transform.eulerAngles, 0.5f);
            }
            else
            {
                vv3 = targetTran.position - cam.transform.position;
                rootObj.DOMove(targetTran.position, 0.5f);
                rootObj.DORotate(cam.transform.eulerAngles, 0.5f);

                float dis = Vector3.Distance(cam.transform.position, targetTran.position);
                // The maximum view length is raised to the new distance so the zoom clamp does not
                // pull the camera in afterwards.
                if (dis > limitL.y)
                {
                    limitL = new Vector2(limitL.x, dis);
                }
            }
            //
            transform.DOLocalMove(new Vector3(0, 0, -vv3.magnitude), 0.5f).onComplete += delegate { if (loadedAction != null) loadedAction.Invoke(); };
            // The camera's local rotation is zeroed, so it looks along the pivot's forward, which
            // was set to the preset camera's angles.
            transform.DOLocalRotate(Vector3.zero, 0.5f);
            //
            ApplyCameraData(cam);
        }

        public override void AlignHeadToTarget(Vector3 _refFocusPos, Vector3 _boundSize, Action loadedAction = null)
        {
            // The larger of 0.6 times the horizontal diagonal and the height, times 0.8, is fitted
            // to half the field of view. For bounds (3,1,4) at 60 degrees: the diagonal is 5,
            // times 0.6 gives 3; the larger value times 0.8 is 2.4; 2.4 / tan 30° gives about
            // 4.16.
            float len = Mathf.Max(Mathf.Sqrt(Mathf.Abs(_boundSize.x) * Mathf.Abs(_boundSize.x) + Mathf.Abs(_boundSize.z) * Mathf.Abs(_boundSize.z)) * 0.6f, Mathf.Abs(_boundSize.y)) * 0.8f / Mathf.Tan(Mathf.Deg2Rad * myMainCam.fieldOfView / 2);

            if (len > limitL.y)
            {
                limitL = new Vector2(limitL.x, len);
            }

            Debug.Log("myCtrller : " + myCtrller.name);
            // In first person the body moves instead of the pivot.
            if (myCtrller.IsFirstPerson)
            {

                Debug.Log("myMainCam : " + myMainCam.name);
                // tempPos becomes the offset from the body to the point len ahead of the camera.
                // Subtracting it from the focus gives the body position that puts the focus at
                // that point, raised by 0.2.
                Vector3 tempPos = myMainCam.transform.TransformPoint(new Vector3(0, 0, len));
                Debug.Log("myCtrller.firstPersonBody : " + myCtrller.firstPersonBody.name);
                tempPos -= myCtrller.firstPersonBody.position;
                tempPos = _refFocusPos - tempPos;
                tempPos += new Vector3(0, 0.2f, 0);
                myCtrller.firstPersonBody.DOMove(tempPos, 0.5f).onComplete += delegate
                {
                    if (loadedAction != null) { loadedAction(); }
                };
            }
            else
            {
                Debug.Log("rootObj : " + rootObj.name);
                // In third person the pivot moves onto the focus and the camera backs off by len.
                // The callback runs when the pivot move ends.
                rootObj.DOMove(_refFocusPos, 0.5f).onComplete += delegate { if (loadedAction != null) loadedAction(); };
                transform.DOLocalMove(new Vector3(0, 0, -len), 0.5f);
            }
        }


        /// <summary>
        /// 微微观察
        /// </summary>
        /// <param name="camPos">位置</param>
        /// <param name="camEulur">角度</param>
        /// <param name="fieldOfView">镜头广角</param>
        public override void AlignHeadToView(Vector3 camPos, Vector3 camEulur, Vector3 targetPos, float fieldOfView = 60, Action loadedAction = null)
        {

            if (myCtrller.IsFirstPerson)
            {
                CharacterController cCtrllre = myCtrller.firstPersonBody.GetComponent<CharacterController>();
                // This is the body's bottom offset from its pivot plus the controller's minimum
                // move distance. A body below this height is lifted first, and the tween keeps it
                // at that height.
                float bottomLength = cCtrllre.minMoveDistance + cCtrllre.height / 2 - cCtrllre.center.y;
                if (myCtrller.firstPersonBody.position.y < bottomLength)
                {
                    myCtrller.firstPersonBody.position = new Vector3(myCtrller.firstPersonBody.position.x, bottomLength, myCtrller.firstPersonBody.position.z);
                }

                // The body turns only in yaw, while the pitch goes to the head root, or to this
                // transform when no head root exists. The callback runs when the pitch tween ends.
                myCtrller.firstPersonBody.DORotateQuaternion(Quaternion.Euler(new Vector3(0, camEulur.y, 0)), 0.5f);
                myCtrller.firstPersonBody.DOMove(new Vector3(camPos.x, bottomLength, camPos.z), 0.5f);
                if (headRootTran != null)
                {
                    headRootTran.DOLocalRotate(new Vector3(camEulur.x, 0, 0), 0.5f).onComplete += delegate { if (loadedAction != null) loadedAction(); };
                }
                else
                {
                    transform.DOLocalRotate(new Vector3(camEulur.x, 0, 0), 0.5f).onComplete += delegate { if (loadedAction != null) loadedAction(); };
                }
                if (mainCams != null)
                {
                    for (int i = 0; i < mainCams.Length; i++)
                    {
                        mainCams[i].DOFieldOfView(fieldOfView, 0.5f);
                    }
                }
                else if (myMainCam != null)
                {
                    myMainCam.DOFieldOfView(fieldOfView, 0.5f);
                }
            }
            else
            {
                // In third person the pivot takes the target position and the view angles, the
                // head goes to camPos in world space and drops its local rotation, and the
                // callback runs when the pivot move ends.
                rootObj.DOMove(targetPos, 0.5f).onComplete += delegate { if (loadedAction != null) loadedAction(); };
                //
                rootObj.DORotate(camEulur, 0.5f);

                if (headRootTran != null)
                {
                    headRootTran.DOMove(camPos, 0.5f);
                    headRootTran.DOLocalRotate(Vector3.zero, 0.5f);
                }
                else
                {
                    transform.DOMove(camPos, 0.5f);
                    transform.DOLocalRotate(Vector3.zero, 0.5f);
                }
                if (mainCams != null)
                {
                    for (int i = 0; i < mainCams.Length; i++)
                    {
                        mainCams[i].DOFieldOfView(fieldOfView, 0.5f);
                    }
                }
                else if (myMainCam != null)
                {
                    myMainCam.DOFieldOfView(fieldOfView, 0.5f);
                }
            }



        }

        public override void FocusGameObject(GameObject _willFocusGObj, Action loadedAction = null, bool recordView = true)
        {
            // A null object is ignored, and the callback never runs.
            if (_willFocusGObj == null) return;
            Bounds b = CtrllerUtility.GetBounds(_willFocusGObj);
            // The bounds diagonal is used as the view distance; a box of size (2,2,1) puts the
            // camera 3 units from its center.
            float dis = Vector3.Distance(b.min, b.max);
            rootObj.DOMove(b.center, 0.5f).onComplete += delegate { if (loadedAction != null) loadedAction.Invoke(); };
            transform.DOLocalMoveZ(-dis, 0.5f);
        }

        protected override void SetGodViewTarget(float _distance, Vector3 _targetPos)
        {
            // The pivot moves to the target and the camera backs off by _distance, both over 0.5
            // seconds.
            rootObj.DOMove(_targetPos, 0.5f);
            transform.DOLocalMoveZ(-_distance, 0.5f);
        }
    }
}
