/*
 * Places a world-space UI canvas in front of the user's head and sizes it so it fills a fixed
 * share of the vertical view at its distance. Start sets the canvas pixel size and camera and
 * works out a starting distance from the field of view. While the manager's first UI mode is
 * At2ndHand, Update finds the distance to the nearest object ahead and snaps the canvas there
 * every frame. Width, height, scale, distance, the camera transform and the last placed position
 * are static, so all instances share them, and each instance's Start or placement overwrites them
 * for the others.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace GeneralCtrller
{
    public class CanvasShowCtrl : MonoBehaviour
    {
        public UIShowType myShowType;
        public CanvasVisibleType myCanvasStatus;
        /// <summary>
        /// Share of the vertical view the canvas height fills; 0.9 leaves a 10% margin.
        /// </summary>
        internal static float scaleFactor = 0.9f;
        /// <summary>
        /// Upper limit of the canvas distance in metres; CalCanvasDistanceAheadView clamps to it,
        /// and Start uses 80% of it scaled by the FOV factor.
        /// </summary>
        static float maxDistanceAwayHead = 1.5f;
        /// <summary>
        /// JudgeOffsetAhead reports the canvas as off-centre once it lies this many degrees or more
        /// from the camera's forward direction.
        /// </summary>
        private static float angleToleranceForAheadFixed = 45.0f;

        private Canvas myCanvas;
        static float canvasWidth;
        static float canvasHeight;
        static float scaleValue;
        private Camera myCam;
        private float curFov = 0f;

        private static Transform camTran;
        private static Vector3 curPos;
        private static float distanceAwayHead;
        private float dyWidth;
        private float distanceAwayHeadFOVFactor;

        /// <summary>
        /// Half of a 45° field of view gives tan 22.5°, so the FOV factor is 1 at 45° and shrinks
        /// for wider views.
        /// </summary>
        private const float tan22 = 0.414f; //22.5的正切值

        private void Awake()
        {
            myCanvas = GetComponent<Canvas>();
        }

        void Start()
        {
            if (CtrllerManager.instance.myCtrller.fixedUIWidth>0 || CtrllerManager.instance.myCtrller.fixedUIHeight > 0)
            {
                //画布宽高覆盖，主要为了通过指定宽高，解决监视器屏幕显示错误的问题
                canvasWidth = CtrllerManager.instance.myCtrller.fixedUIWidth > 0 ? CtrllerManager.instance.myCtrller.fixedUIWidth : Screen.width;
                // Each axis uses its own fixed value if it is positive and falls back to the
                // screen size otherwise, so a fixed width of 1920 with no fixed height gives 1920
                // × Screen.height.
                canvasHeight = CtrllerManager.instance.myCtrller.fixedUIHeight > 0 ? CtrllerManager.instance.myCtrller.fixedUIHeight : Screen.height;
                myCanvas.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, canvasWidth);
                myCanvas.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, canvasHeight);
            }
            else
            {
                canvasWidth = Screen.width;
                canvasHeight = Screen.height;
                if (CtrllerManager.instance.screenType == ScreenType.SideBySideStereoScreen
                || CtrllerManager.instance.screenType == ScreenType.QuadBufferStereoScreen)
                {
                    //自由立体显示器的UI显示错误问题，多个手柄工程导入裸眼3D运行异常的问题，增加对UI画布的宽高重设
                    myCanvas.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, canvasWidth);
                    myCanvas.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, canvasHeight);
                }
            }
            // The starting scale comes from the canvas's own transform, and
            // CalCanvasDistanceAheadView uses it as the box size for its first cast.
            scaleValue = myCanvas.transform.localScale.x;
            myCanvas.worldCamera = CtrllerManager.instance.myCtrller.head.myMainCam;
            // Example with a 45° camera: the factor is 1, so the distance is 1.5 × 0.8 × 1 = 1.2
            // m. At 60°, tan 30° ≈ 0.577 gives a factor of about 0.717 and a distance of about
            // 0.86 m.
            UpdateFOVFactor();
            //距离大了，射线打到UI会缩小到看不到，合适的距离
            distanceAwayHead = maxDistanceAwayHead* 0.8f* distanceAwayHeadFOVFactor;
        }

        void Update()
        {
            UpdateFOVFactor();
            // The pose update passes immediately, so the canvas snaps to its place every frame in
            // this mode instead of tweening.
            if (myShowType == UIShowType.AheadOfView && CtrllerManager.instance.vrUIShowTypeAtFirst == UIShowType.At2ndHand)
            {
                CalCanvasDistanceAheadView(CtrllerManager.instance.myCtrller);
                UpdateCanvasPoseAheadView(true);
            }
        }


        private void UpdateFOVFactor()
        {
            if (CtrllerManager.instance.myCtrller.head.headRootTran != null)
            {
                //单眼额外含有根节点变换时，多一个根节点变换的Camera，取第一个，使用这个fov，否则取myCam的fov
                if (CtrllerManager.instance.myCtrller.head.mainCams != null)
                {
                    // The factor is recomputed only when the FOV moves more than 0.1° from the
                    // value last stored, which avoids the tangent math on unchanged frames; curFov
                    // starts at 0, so the first call always computes it.
                    if (Mathf.Abs(CtrllerManager.instance.myCtrller.head.mainCams[0].fieldOfView - curFov) > 0.1f)
                    {
                        curFov = CtrllerManager.instance.myCtrller.head.mainCams[0].fieldOfView;
                        distanceAwayHeadFOVFactor = tan22 / Mathf.Tan(Mathf.Deg2Rad * CtrllerManager.instance.myCtrller.head.mainCams[0].fieldOfView / 2.0f);
                    }
                }
                else if (Mathf.Abs(CtrllerManager.instance.myCtrller.head.myMainCam.fieldOfView - curFov) > 0.1f)
                {
                    curFov = CtrllerManager.instance.myCtrller.head.myMainCam.fieldOfView;
                    distanceAwayHeadFOVFactor = tan22 / Mathf.Tan(Mathf.Deg2Rad * CtrllerManager.instance.myCtrller.head.myMainCam.fieldOfView / 2.0f);
                }
            }
            else if (Mathf.Abs(CtrllerManager.instance.myCtrller.head.myMainCam.fieldOfView - curFov) > 0.1f)
            {
                curFov = CtrllerManager.instance.myCtrller.head.myMainCam.fieldOfView;
                distanceAwayHeadFOVFactor = tan22 / Mathf.Tan(Mathf.Deg2Rad * CtrllerManager.instance.myCtrller.head.myMainCam.fieldOfView / 2.0f);
            }
        }

        private void OnEnable()
        {
            UpdateCanvasPoseAheadView(true);
        }

        internal static bool JudgeOffsetAhead(Ctrller _ctrller)
        {
            bool needFirmAhead = false;
            if (_ctrller != null && _ctrller.head != null)
            {
                // Uses the position last recorded by UpdateCanvasPoseAheadView. Example: a canvas
                // 1 m ahead and 1 m to the side is at 45°, which reaches the tolerance and returns
                // true. The result is false when there is no controller or head.
                if (Vector3.Angle(curPos - _ctrller.head.myMainCam.transform.position, _ctrller.head.myMainCam.transform.forward) >= angleToleranceForAheadFixed)
                {
                    needFirmAhead = true;
                }
            }
            return needFirmAhead;
        }

        internal static void CalCanvasDistanceAheadView(Ctrller _ctrller)
        {
            if (_ctrller.head.headRootTran != null)
            {
                camTran = _ctrller.head.headRootTran;
            }
            else
            {
                camTran = _ctrller.head.myMainCam.transform;
            }
            RaycastHit hit;
            // The box is half the canvas's current world size, using the scale from the previous
            // calculation, so the cast checks the area the canvas covers.
            float newSw = canvasWidth * scaleValue;
            float newSh = canvasHeight * scaleValue;
            //检测UI上是否有物体，如有，则UI显示物体之前
            int rayLayerMask = LayerMask.GetMask("GeneralCtrller");
            // Inverts the mask so that the cast hits every layer except GeneralCtrller.
            rayLayerMask = ~rayLayerMask;
            if (Physics.BoxCast(camTran.position, new Vector3(newSw / 2.0f, newSh / 2.0f, 0.1f), camTran.forward, out hit, camTran.rotation, 100.0f, rayLayerMask))
            {
                //确保射线击打物体不是当前使用的ctrller中的物体，尤其是当UI显示模式被设置为正前方显示时
                if (hit.transform.root != _ctrller.transform.root)
                {
                    distanceAwayHead = hit.distance * 0.8f;
                    // Objects belonging to the user's own controller are ignored. Example: a hit
                    // at 1.0 m gives 0.8 m; a hit at 3 m gives 2.4 m and is clamped to 1.5 m; a
                    // hit at 0.4 m gives 0.32 m and is raised to 0.5 m. With no hit, the previous
                    // distance is kept.
                    distanceAwayHead = Mathf.Clamp(distanceAwayHead, 0.5f, maxDistanceAwayHead);
                }
            }

            //依据视角垂直大小等比调整canvas大小，可防止视场角变小时UI元素变疏而影响使用效果
            if (_ctrller.head.myMainCam != null)
            {
                // World height visible at the distance is 2 × d × tan(fov/2); dividing by the
                // pixel height gives metres per pixel, and the 0.9 factor leaves the margin.
                // Example: d = 1.2 m, 45° and 1080 px give 1.2 × 0.414 × 2 ≈ 0.994 m, and 0.994 /
                // 1080 × 0.9 ≈ 0.00083.
                scaleValue = distanceAwayHead * Mathf.Tan(Mathf.Deg2Rad * _ctrller.head.myMainCam.fieldOfView / 2.0f) * 2 / canvasHeight * scaleFactor;
            }
            else
            {
                // Without a main camera, a 45° view and a factor of 1.5 stand in for the camera
                // values.
                scaleValue = distanceAwayHead * Mathf.Tan(Mathf.Deg2Rad * 45.0f / 2.0f) * 2 / canvasHeight * 1.5f;
            }
        }

        internal void UpdateCanvasPoseAheadView(bool immediately = false)
        {
            if (myCanvas == null)
            {
                return;
            }
            if (myShowType != UIShowType.AheadOfView)
            {
                return;
            }
            //判断camTran是否存在，主要CanvasShowCtrl放在空物体或menu下，都会导致在一侧的手先执行时camTran还未赋值的问题
            if (camTran == null)
            {
                // camTran is set only by CalCanvasDistanceAheadView, so until that has run, calls
                // such as the one from OnEnable do nothing.
                return;
            }
            if (immediately || !myCanvas.gameObject.activeInHierarchy)
            {
                // The canvas is placed in camTran's local space at (X offset, Y offset, distance),
                // then turned to face along camTran.forward. An inactive canvas is always snapped
                // like this rather than tweened.
                myCanvas.transform.position = camTran.TransformPoint(new Vector3(CtrllerManager.instance.myCtrller.fixedUIXPosOffset, CtrllerManager.instance.myCtrller.fixedUIYPosOffset, distanceAwayHead));
                myCanvas.transform.localScale = new Vector3(scaleValue, scaleValue, scaleValue);
                myCanvas.transform.forward = camTran.forward;
                curPos = myCanvas.transform.position;
            }
            else
            {
                // The tween's end point is recorded, so JudgeOffsetAhead compares against where the
                // canvas is going, not where it was.
                curPos = camTran.TransformPoint(new Vector3(CtrllerManager.instance.myCtrller.fixedUIXPosOffset, CtrllerManager.instance.myCtrller.fixedUIYPosOffset, distanceAwayHead));
                // The move, scale and rotation tweens all last 0.5 s, and the rotation copies
                // camTran's world Euler angles.
                myCanvas.transform.DOMove(curPos, 0.5f);
                myCanvas.transform.DOScale(new Vector3(scaleValue, scaleValue, scaleValue), 0.5f);
                myCanvas.transform.DORotate(camTran.eulerAngles, 0.5f);
            }
        }

        internal void UpdateCanvasPoseAheadViewForVoxel(bool immediately = false)
        {
            if (myCanvas == null)
            {
                return;
            }
            if (myShowType != UIShowType.AheadOfView)
            {
                return;
            }
            // Uses a fixed scale instead of the FOV-based one; because scaleValue is static, this
            // value also changes the scale used by other instances' later placements.
            scaleValue = 0.0003f;
            myCanvas.transform.SetParent(CtrllerManager.instance.myCtrller.head.transform);
            // The head's parent's position is expressed in the head's local space and multiplied
            // by 0.8, which places the canvas 80% of the way from the head toward that parent's
            // origin, parented to the head with no rotation relative to it.
            myCanvas.transform.localPosition = CtrllerManager.instance.myCtrller.head.transform.InverseTransformPoint(CtrllerManager.instance.myCtrller.head.transform.parent.position) * 0.8f;
            myCanvas.transform.localEulerAngles = Vector3.zero;
            myCanvas.transform.localScale = new Vector3(scaleValue, scaleValue, scaleValue);
        }
    }
}
