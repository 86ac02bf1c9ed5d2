/*
 * An abstract base for a controller's viewpoint node. Initialize links it to a Ctrller and, for
 * tiled and multi-pass interactive types, collects the cameras under headRootTran along with their
 * horizontal viewport spans. UpdateHead first works out from the main hand's buttons and UI hover
 * whether the head may be steered. In first person it then raises the rotate actions on
 * headRootTran or the main camera's transform. AlignGameObjectAheadOfView tweens an object in
 * front of the view and records its scale, which ScaleGameObjectAheadOfView reuses for later
 * objects. The screen-to-world helpers pick the camera under the mouse, and subclasses supply the
 * remaining alignment and focus methods.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace GeneralCtrller
{
    /// <summary>
    /// 调节眼睛
    /// </summary>
    public abstract class Head : MonoBehaviour
    {
        /// <summary>
        /// 第一人称下旋转动作之一：开始记录旋转数据
        /// </summary>
        public Action<Transform> actionFPControllerStartRotate;

        /// <summary>
        /// 第一人称下旋转动作之二：记录旋转数据
        /// </summary>
        public Action<Transform, Vector2> actionFPControllerRotate;

        /// <summary>
        /// 针对不同交互方式，如果存在防抖厂商的设备，在此初始化摄像机特效的动作
        /// </summary>
        public Action<Camera> actionInitializeCameraEffect;
        /// <summary>
        /// 此项参数仅供多摄像机拼接的情况使用
        /// </summary>
        [Header("此项参数仅供多摄像机拼接的情况使用")]
        public Transform headRootTran;

        /// <summary>
        /// Start collects every active Camera under each of these two transforms into leftCams and
        /// rightCams.
        /// </summary>
        [Header("用于左右眼分屏，且每只眼睛都由大于等于2个摄像头拼接而成的情况")]
        public Transform leftEyeTran = null;
        public Transform rightEyeTran = null;
        /// <summary>
        /// Each of these stays null when the matching eye transform is unassigned, because Start
        /// fills it only when that transform is set.
        /// </summary>
        protected Camera[] leftCams, rightCams;

        /// <summary>
        /// 用于参考的主摄像机：如果头结点下面有多个摄像机并联，主摄像机代表头结点下面的多个摄像机的主摄像机：
        /// 用于对准标志物时使用的原始摄像机
        /// </summary>
        public Camera myMainCam;
        /// <summary>
        /// 该参数决定头部是否交互有效
        /// </summary>
        protected bool isEffective = true;
        /// <summary>
        /// 记录聚焦源的缩放比例，换言之，即记录的是聚焦物体的缩放比例
        /// </summary>
        private Vector3 curFocusSourceScaleFactor;
        /// <summary>
        /// 头结点对应的VR设备的控制器
        /// </summary>
        public Ctrller myCtrller { get; protected set; }
        /// <summary>
        /// 如果是并联组合为一只眼睛，自动获取所有Camera（到开启后方可识别到）
        /// </summary>
        public Camera[] mainCams { get; protected set; }
        /// <summary>
        /// 头部当前是否交互有效
        /// </summary>
        public bool IsEffective { get { return isEffective; } }
        /// <summary>
        /// There is one entry per mainCams camera. x holds the start of its viewport rect and y
        /// holds x plus width, both in normalized 0..1 screen units. For example, two halves give
        /// (0, 0.5) and (0.5, 1).
        /// </summary>
        public Vector2[] mainCamsXStartAndEnd { get; protected set; }



        #region Unity回调
        /// <summary>
        /// GetComponentsInChildren also searches the eye transform itself, and it skips cameras on
        /// inactive objects.
        /// </summary>
        protected virtual void Start()
        {
            
            if (leftEyeTran != null)
            {
                leftCams = leftEyeTran.GetComponentsInChildren<Camera>();
            }
            if (rightEyeTran != null)
            {
                rightCams = rightEyeTran.GetComponentsInChildren<Camera>();
            }
        }
        protected virtual void Update()
        {

        }
        #endregion

        /// <summary>
        /// 设置头结点
        /// </summary>
        /// <param name="_ctrller">头结点对应的VR设备的控制器</param>
        public virtual void Initialize(Ctrller _ctrller)
        {
            // UpdateHead and the alignment and screen helpers all read myCtrller, so Initialize
            // must run before any of them.
            myCtrller = _ctrller;
            // Falls back to a Camera on this same GameObject. myMainCam stays null if there is
            // none.
            if (myMainCam == null)
            {
                myMainCam = GetComponent<Camera>();
            }

            // Only the listed multi-pass and side-by-side types collect tiled cameras. For every
            // other type, mainCams and mainCamsXStartAndEnd stay null.
            switch (myCtrller.mInteractiveType)
            {
                case InteractiveType.CT19Ctrller:
                case InteractiveType.SpaceMouseCtrllerAt2PassTopBottom:
                case InteractiveType.SpaceMouseCtrllerAt2PassQuadBuffer:
                case InteractiveType.SpaceMouseCtrllerAt3PassQuadBuffer:
                case InteractiveType.SpaceMouseCtrllerAtScreenSideBySide:
                case InteractiveType.SpaceTrackCtrllerAt2PassTopBottom:
                case InteractiveType.SpaceTrackCtrllerAt2PassQuadBuffer:
                case InteractiveType.SpaceTrackCtrllerAt3PassQuadBuffer:
                case InteractiveType.SpaceTrackCtrllerAtScreenSideBySide:
                case InteractiveType.SpaceMouseCtrllerAtScreen3SideBySide:
                case InteractiveType.SpaceTrackCtrllerAtScreen3SideBySide:
                    if (headRootTran != null)
                    {
                        mainCams = headRootTran.GetComponentsInChildren<Camera>();
                        mainCamsXStartAndEnd = new Vector2[mainCams.Length];
                        for (int i = 0, imax = mainCams.Length; i < imax; i++)
                        {
                            mainCamsXStartAndEnd[i] = new Vector2(mainCams[i].rect.x, mainCams[i].rect.x + mainCams[i].rect.width);
                        }
                        // Reached only when this GameObject has no Camera of its own. The first
                        // camera found under headRootTran then becomes the reference camera.
                        if (myMainCam == null)
                        {
                            myMainCam = mainCams[0];
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// 判断当前状态是否可以控制视点
        /// </summary>
        public virtual void UpdateHead()
        {
            // Effectiveness is decided before the rotation step, so the rotation reads this
            // frame's value.
            JudgeEffective();
            if (myCtrller.IsFirstPerson)
            {
                UpdateFirstPersonHead();
            }
            else
            {
                UpdateThirdPersonHead();
            }
        }

        /// <summary>
        /// Both branches end with an if/else that assigns on every path. When funcBtn, menuBtn or
        /// middleBtn is held, the head is effective only if the hand is not over UI; otherwise it
        /// is not effective. In first person that if/else comes last, so it alone decides. In third
        /// person the press-down and scroll check comes after it. For example, scrolling with no
        /// button held and not over UI ends true in third person but false in first person.
        /// </summary>
        protected virtual void JudgeEffective()
        {
            if (myCtrller.IsFirstPerson)
            {
                if (myCtrller.mainHand.HandInput.funcBtnUp)
                {
                    isEffective = true;
                }
                if (myCtrller.mainHand.HandInput.funcBtnDown || myCtrller.mainHand.HandInput.menuBtnDown
                || Mathf.Abs(myCtrller.mainHand.HandInput.scrollValue) > 0)
                {
                    isEffective = (myCtrller.mainHand.overUI == false);
                }
                if (myCtrller.mainHand.HandInput.funcBtn || myCtrller.mainHand.HandInput.menuBtn || myCtrller.mainHand.HandInput.middleBtn)
                {
                    isEffective = (myCtrller.mainHand.overUI == false);
                }
                else
                {
                    isEffective = false;
                }
            }
            else
            {
                if (myCtrller.mainHand.HandInput.funcBtnUp)
                {
                    isEffective = true;
                }
                if (myCtrller.mainHand.HandInput.funcBtn || myCtrller.mainHand.HandInput.menuBtn || myCtrller.mainHand.HandInput.middleBtn)
                {
                    isEffective = (myCtrller.mainHand.overUI == false);
                }
                else
                {
                    isEffective = false;
                }
                if (myCtrller.mainHand.HandInput.funcBtnDown || myCtrller.mainHand.HandInput.menuBtnDown
                 || Mathf.Abs(myCtrller.mainHand.HandInput.scrollValue) > 0)
                {
                    isEffective = (myCtrller.mainHand.overUI == false);
                }
            }
        }

        /// <summary>
        /// 第一人称下，更新头部方向
        /// </summary>
        public virtual void UpdateFirstPersonHead()
        {
            if (isEffective == true)
            {
                // The return makes a press frame fire only the start action, even if the hold test
                // would also pass on that frame.
                if (myCtrller.mainHand.IsFuncButtonDown())
                {
                    if (headRootTran != null)
                    {
                        // headRootTran is preferred because it carries all the tiled cameras.
                        // Without it, the main camera's own transform is handed to subscribers.
                        actionFPControllerStartRotate?.Invoke(headRootTran);
                    }
                    else
                    {
                        actionFPControllerStartRotate?.Invoke(myMainCam.transform);
                    }

                    return;
                }
                if (myCtrller.mainHand.IsFuncButtonHold())
                {
                    if (headRootTran != null)
                    {
                        // The hand's deltaXY is passed through unchanged. The subscribers decide
                        // how it turns the transform.
                        actionFPControllerRotate?.Invoke(headRootTran, myCtrller.mainHand.HandInput.deltaXY);
                    }
                    else
                    {
                        actionFPControllerRotate?.Invoke(myMainCam.transform, myCtrller.mainHand.HandInput.deltaXY);
                    }

                    return;
                }
            }
        }
        /// <summary>
        /// 第三人称下，更新头部方向
        /// </summary>
        public virtual void UpdateThirdPersonHead()
        {
        }
        /// <summary>
        /// 找出最终的向前位置
        /// </summary>
        /// <returns></returns>
        public virtual Vector3 GetForwardPosition()
        {
            // Returns a point 1 unit ahead and 0.3 units below this transform in its local space,
            // scaled by its scale. With an unscaled head at the origin facing +z, the result is
            // (0, -0.3, 1).
            return transform.TransformPoint(new Vector3(0, -0.3f, 1));
        }

        /// <summary>
        /// 聚焦距离, 相机朝前聚焦的距离
        /// </summary>
        public float focusDistance { get; protected set; } = 2;
        /// <summary>
        /// 参照主摄像机，设置头结点设置到"主摄像机"最终指向；不包含多摄像机拼接情况（使用FocusGameObject函数）
        /// </summary>
        /// <param name="presetCamera">主摄像机</param>
        /// <param name="targetTran">目标</param>
        public abstract void AlignHeadToPreCam(Camera presetCamera, Transform targetTran = null, Action loadedAction = null);
        /// <summary>
        /// 主要用于2通道的情况
        /// </summary>
        /// <param name="presetCamera"></param>
        public virtual void FollowingPreCam(Camera presetCamera, Transform targetTran)
        {
            // A Target child is created only when no target is passed and the preset camera has
            // none. A target that is passed in is left untouched.
            if (targetTran == null && presetCamera.transform.Find("Target") == null)
            {
                // The new target is parented to the preset camera, so it follows that camera 1
                // unit ahead of it; it is made once and found again by name on later calls.
                targetTran = new GameObject("Target").transform;
                targetTran.SetParent(presetCamera.transform);
                targetTran.localPosition = new Vector3(0, 0, 1);
                targetTran.localEulerAngles = new Vector3(0, 0, 0);
                targetTran.localScale = new Vector3(1, 1, 1);
            }
        }
        /// <summary>
        /// 摄像机设置与拼接：设置相关摄像机跟随主摄像机的配置
        /// </summary>
        /// <param name="oriCam">主摄像机</param>
        protected void ApplyCameraData(Camera oriCam)
        {
            // When tiled cameras were collected, every one of them receives the reference camera's
            // settings. Otherwise only myMainCam does.
            if (headRootTran != null && mainCams != null && mainCams.Length > 0)
            {
                for (int i = 0; i < mainCams.Length; i++)
                {
                    CopyURPCameraData(oriCam, mainCams[i]);
                }
            }
            else
            {
                CopyURPCameraData(oriCam, myMainCam);
            }
        }

        /// <summary>
        /// Nothing is copied, not even background colour or culling mask, unless both cameras carry
        /// UniversalAdditionalCameraData.
        /// </summary>
        private void CopyURPCameraData(Camera oriCam, Camera tarCam)
        {
            UniversalAdditionalCameraData oriUniversalCameraData = oriCam.GetComponent<UniversalAdditionalCameraData>();
            UniversalAdditionalCameraData tarUniversalCameraData = tarCam.GetComponent<UniversalAdditionalCameraData>();
            if (oriUniversalCameraData != null && tarUniversalCameraData != null)
            {
                tarUniversalCameraData.antialiasing = oriUniversalCameraData.antialiasing;
                tarUniversalCameraData.antialiasingQuality = oriUniversalCameraData.antialiasingQuality;
                tarUniversalCameraData.renderPostProcessing = oriUniversalCameraData.renderPostProcessing;
                tarUniversalCameraData.stopNaN = oriUniversalCameraData.stopNaN;
                tarUniversalCameraData.dithering = oriUniversalCameraData.dithering;
                tarUniversalCameraData.renderShadows = oriUniversalCameraData.renderShadows;
                tarUniversalCameraData.volumeLayerMask = oriUniversalCameraData.volumeLayerMask;
                tarUniversalCameraData.volumeTrigger = oriUniversalCameraData.volumeTrigger;
                // Field of view is copied only for these two types. Tiled cameras keep their own
                // field of view.
                if (myCtrller.mInteractiveType == InteractiveType.TraditionalCtrller
                    || myCtrller.mInteractiveType == InteractiveType.TouchCtrller3rdPSAtPad)
                {
                    tarCam.fieldOfView = oriCam.fieldOfView;
                }
                tarCam.backgroundColor = oriCam.backgroundColor;
                tarCam.cullingMask = oriCam.cullingMask;
            }
        }

        #region 注视状态下的视图代理相关
        /// <summary>
        /// 参照选择的物体，设置头结点设置到"目标物体"最终位置，且不包含多摄像机拼接情况（使用FocusGameObject函数）
        /// </summary>
        /// <param name="_refFocusPos">目标物体的位置（参照的中心点位置）</param>
        /// <param name="_boundSize">目标物体的包围盒尺寸</param>
        public abstract void AlignHeadToTarget(Vector3 _refFocusPos, Vector3 _boundSize, Action loadedAction = null);
        /// <summary>
        /// 将主摄像机设置到指定视点
        /// </summary>
        /// <param name="camPos">摄像机位置</param>
        /// <param name="camEulur">设置摄像机角度</param>
        /// <param name="targetPos">目标位置</param>
        /// <param name="fieldOfView">摄像机视角</param>
        public abstract void AlignHeadToView(Vector3 camPos, Vector3 camEulur, Vector3 targetPos, float fieldOfView = 60, Action loadedAction = null);
        /// <summary>
        /// 选中物体，注视代理。包含移动相机、缩放物体、还有粒子特效的适应调整到眼前
        /// </summary>
        /// <param name="gObj"></param>
        public abstract void FocusGameObject(GameObject gObj, Action loadedAction = null, bool recordView = true);
        /// <summary>
        /// 以当前视图为参考系，将物体缩放至指定比例大小
        /// </summary>
        /// <param name="gObj"></param>
        /// <param name="distance"></param>
        public virtual void AlignGameObjectAheadOfView(GameObject gObj, float distance = 0.8f, Action loadedAction = null, bool curSourceFirstAlign = true)
        {
            Debug.Log("将物体移动到眼前：" + gameObject.name);
            // The object is placed and scaled when this is a first align or no focus source exists
            // yet. Otherwise it is passed to FocusGameObject instead.
            if (curSourceFirstAlign || HaveFocusSource == false)
            {
                // The distance grows with the first-person body's z scale. The default 0.8 becomes
                // 1.6 for a body with a z scale of 2.
                distance *= myCtrller.firstPersonBody.localScale.z;
                float inteTypeScaleFactor = 1;
                if (myCtrller.mInteractiveType == InteractiveType.TraditionalCtrller
                    || myCtrller.mInteractiveType == InteractiveType.TouchCtrller3rdPSAtPad
                    || myCtrller.mInteractiveType == InteractiveType.SpaceMouseCtrllerAt1PassQuadBuffer
                    || myCtrller.mInteractiveType == InteractiveType.SpaceMouseCtrllerAt2PassQuadBuffer
                    || myCtrller.mInteractiveType == InteractiveType.SpaceMouseCtrllerAt3PassQuadBuffer
                    || myCtrller.mInteractiveType == InteractiveType.SpaceTrackCtrllerAt1PassQuadBuffer
                    || myCtrller.mInteractiveType == InteractiveType.SpaceTrackCtrllerAt2PassQuadBuffer
                    || myCtrller.mInteractiveType == InteractiveType.SpaceTrackCtrllerAt3PassQuadBuffer
                    || myCtrller.mInteractiveType == InteractiveType.SpaceMouseCtrllerAtScreen1SideBySide
                    || myCtrller.mInteractiveType == InteractiveType.SpaceMouseCtrllerAtScreen3SideBySide
                    || myCtrller.mInteractiveType == InteractiveType.SpaceTrackCtrllerAtScreen1SideBySide
                    || myCtrller.mInteractiveType == InteractiveType.SpaceTrackCtrllerAtScreen3SideBySide
                    || CtrllerManager.instance.interactiveType == InteractiveType.SpaceMouseCtrllerAtScreen2SideBySide
                    || CtrllerManager.instance.interactiveType == InteractiveType.SpaceTrackCtrllerAtScreen2SideBySide
                    )
                {
                    // Ties the on-screen size to the camera's view width. At a 60° field of view,
                    // tan(30°) × 1.5 ≈ 0.866. VoxelCtrller uses 0.5 and every other type keeps 1.
                    inteTypeScaleFactor = Mathf.Tan(myMainCam.fieldOfView * Mathf.Deg2Rad / 2) * 1.5f;
                }
                else if (myCtrller.mInteractiveType == InteractiveType.VoxelCtrller)
                {
                    inteTypeScaleFactor = 0.5f;
                }
                float _angle = 0;
                if (headRootTran != null)
                {
                    _angle = headRootTran.eulerAngles.y;
                }
                else
                {
                    _angle = myMainCam.transform.eulerAngles.y;

                }
                // Rotate works in the object's own space by default. It adds the view's yaw to the
                // current rotation, and it runs before the bounds are measured so the bounds match
                // the turned pose.
                gObj.transform.Rotate(Vector3.up, _angle);
                Bounds _myBound = CtrllerUtility.GetBounds(gObj);
                // The factor makes the object's largest side equal distance × inteTypeScaleFactor.
                // With 0.8 × 0.866 and a largest side of 2, the factor is ≈ 0.346. A largest side
                // of 0 makes the factor infinite.
                float scaleFactor = distance * inteTypeScaleFactor / Mathf.Max(new float[] { _myBound.size.x, _myBound.size.y, _myBound.size.z });
                // This is relative to the current local scale, so the target size does not depend
                // on the object's starting scale.
                Vector3 gScale = gObj.transform.localScale * scaleFactor;
                // Offset between the pivot and the bounds centre, multiplied by the scale factor,
                // so the centre rather than the pivot lands in front of the view.
                Vector3 moveV3 = new Vector3((gObj.transform.position.x - _myBound.center.x) * scaleFactor,
                    (gObj.transform.position.y - _myBound.center.y) * scaleFactor,
                    (gObj.transform.position.z - _myBound.center.z) * scaleFactor);
                Vector3 toFront = Vector3.zero;
                if (headRootTran != null)
                {
                    // Aims at a point distance ahead and distance/10 lower in the head's space, so
                    // 0.8 gives (0, -0.08, 0.8). The pivot-to-centre offset is then added.
                    toFront = headRootTran.TransformPoint(new Vector3(0, -distance / 10f, distance)) + moveV3;
                }
                else
                {
                    toFront = myMainCam.transform.TransformPoint(new Vector3(0, -distance / 10f, distance)) + moveV3;
                }
                // Both tweens last 0.5 s and run together. loadedAction fires when the move
                // completes.
                gObj.transform.DOMove(toFront, 0.5f).onComplete = () => { loadedAction?.Invoke(); };
                gObj.transform.DOScale(gScale, 0.5f);

                // Passing true includes inactive particle systems, so they are adjusted even if
                // they are switched on later.
                ParticleSystem[] particles = gObj.GetComponentsInChildren<ParticleSystem>(true);
                for (int j = 0, jmax = particles.Length; j < jmax; j++)
                {
                    var main = particles[j].main;
                    main.simulationSpace = ParticleSystemSimulationSpace.Local;
                    // Gravity is divided by the current x scale and then multiplied by the new
                    // one, so it follows the size. A multiplier of 1 at x scale 1 becomes 0.35 for
                    // a gScale.x of 0.35.
                    float tempValue = main.gravityModifierMultiplier/ particles[j].transform.localScale.x;
                    main.gravityModifierMultiplier = tempValue * gScale.x;
                    particles[j].transform.DOScale(gScale,0.5f);
                }
                Light[] pointLight = gObj.GetComponentsInChildren<Light>(true);
                for (int j = 0, jmax = pointLight.Length; j < jmax; j++)
                {
                    var tempLight = pointLight[j];
                    // Only spot and point lights have their range rescaled in the same way.
                    // Directional and area lights are left alone.
                    if (tempLight.type == LightType.Spot || tempLight.type == LightType.Point)
                    {
                        float temp = tempLight.range/ tempLight.transform.localScale.x;
                        tempLight.range = temp * gScale.x;
                        tempLight.transform.localScale = gScale;
                    }
                }
                // The scale is recorded only on a first align, so later objects scaled through
                // ScaleGameObjectAheadOfView share this reference.
                if (curSourceFirstAlign)
                {
                    curFocusSourceScaleFactor = gScale;
                }
                if (myCtrller.IsFirstPerson == false)
                {
                    // Receives the point in front of the view without the centre offset. The base
                    // SetGodViewTarget does nothing.
                    SetGodViewTarget(distance, toFront - moveV3);
                }
            }
            else
            {
                Debug.Log("FocusGameObject");
                FocusGameObject(gObj, recordView: true);
            }
            // This is set on both paths, so the next call with curSourceFirstAlign false goes to
            // FocusGameObject.
            HaveFocusSource = true;
        }
        protected virtual void SetGodViewTarget(float _distance, Vector3 _targetPos)
        {

        }
        /// <summary>
        /// 是否参考了一个聚焦源，这样才可缩放接下来的物体
        /// </summary>
        public bool HaveFocusSource { get; set; }
        /// <summary>
        /// Sets an absolute local scale, equal to the recorded first-align scale times the factor,
        /// for each component. A recorded (0.3, 0.3, 0.3) with factor 2 gives 0.6. Before any first
        /// align, the recorded value is (0, 0, 0).
        /// </summary>
        public void ScaleGameObjectAheadOfView(GameObject gObj, float _scaleFactor)
        {
            gObj.transform.localScale = new Vector3(curFocusSourceScaleFactor.x * _scaleFactor, curFocusSourceScaleFactor.y * _scaleFactor, curFocusSourceScaleFactor.z * _scaleFactor);
        }
        #endregion
        /// <summary>
        /// 根据系统的屏幕坐标到地图，获取z偏移量
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
        public Vector3 GetScreenToWorldPoint(float z = 0.5f)
        {
            // Reads the controller's head, not this instance, to decide whether tiled cameras
            // exist.
            if (myCtrller.head.mainCams != null && myCtrller.head.mainCams.Length > 0)
            {
                // A single camera is the main camera; tiled cameras are picked by the cursor's
                // viewport (Initialize always sets myMainCam, so it cannot tell the two apart).
                if (mainCams.Length == 1)
                {
                    return myMainCam.ScreenToWorldPoint(Input.mousePosition + new Vector3(0, 0, z));
                }
                else
                {
                    // The mouse x as a fraction of the screen width. With a width of 1920 and a
                    // mouse x of 1440 this is 0.75, which falls inside the span (0.5, 1) of the
                    // second camera.
                    float width_percent = Input.mousePosition.x / Screen.width;
                    for (int i = 0, imax = myCtrller.head.mainCamsXStartAndEnd.Length; i < imax; i++)
                    {
                        // Both comparisons are strict, so a value exactly on a span edge such as
                        // 0.5 matches no camera and falls through.
                        if (width_percent > myCtrller.head.mainCamsXStartAndEnd[i].x && width_percent < myCtrller.head.mainCamsXStartAndEnd[i].y)
                        {
                            return mainCams[i].ScreenToWorldPoint(Input.mousePosition + new Vector3(0, 0, z));
                        }
                    }
                    // A point left of the first span goes to the first camera. Anything else that
                    // was unmatched, including an exact edge, goes to the last camera.
                    if (width_percent < myCtrller.head.mainCamsXStartAndEnd[0].x)
                    {
                        return mainCams[0].ScreenToWorldPoint(Input.mousePosition + new Vector3(0, 0, z));
                    }
                    else
                    {
                        return mainCams[myCtrller.head.mainCams.Length - 1].ScreenToWorldPoint(Input.mousePosition + new Vector3(0, 0, z));
                    }
                }
            }
            else
            {
                return myMainCam.ScreenToWorldPoint(Input.mousePosition + new Vector3(0, 0, z));
            }
        }

        /// <summary>
        /// 根据系统的屏幕坐标到地图，获取z偏移量
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
        public Vector3 GetScreenToWorldPointForMultiDisplay(float z = 0.5f)
        {
            // Only logs and then continues.
            if (leftEyeTran == null || rightEyeTran == null)
            {
                Debug.Log("没有左右眼根物体");
            }
            // A mouse x below the screen width counts as the left display. A larger x is shifted
            // back by Screen.width, so 2400 on a 1920-wide screen becomes 480. Both branches use
            // leftCams[1], and the method returns Vector3.zero when the left eye has fewer than
            // two cameras.
            if (Input.mousePosition.x < Screen.width)
            {
                if (leftCams.Length > 1)
                {
                    return leftCams[1].ScreenToWorldPoint(Input.mousePosition + new Vector3(0, 0, z));
                }
            }
            else
            {
                if (leftCams.Length > 1)
                {
                    return leftCams[1].ScreenToWorldPoint(Input.mousePosition + new Vector3(-Screen.width, 0, z));
                }
            }
            return Vector3.zero;
        }
    }
}
