/*
 * View holds a camera pose: position, Euler angles, target point and field of view, plus a name
 * and a thumbnail. ViewManager is a scene-wide instance that records views from the controller
 * head's current state into lists. These are scene initial views, focus-end views, key views and
 * custom views. GotoView passes a stored View to the head's AlignHeadToView, and each back method
 * goes to the last entry and then removes it, so those lists act as stacks. A custom view is
 * captured by a coroutine that waits for some UI to go away, takes a screenshot as its thumbnail,
 * and then reports it through the UI actions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GeneralCtrller {
    /// <summary>
    /// 视点类
    /// </summary>
    [System.Serializable]
    public class View {
        /// <summary>
        /// Taken from headRootTran when the head has one, otherwise from the main camera.
        /// </summary>
        internal Vector3 camPos;
        internal Vector3 camEulur;
        internal Vector3 targetPos;
        /// <summary>
        /// A new View has 0 here until a recorder fills it.
        /// </summary>
        internal float fieldOfView;

        /// <summary>
        /// 视点的名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 视点的缩略图
        /// </summary>
        public Texture2D thumbnail { get; set; } = null;
    }
    public class ViewManager : MonoBehaviour {
        /// <summary>
        /// Awake always overwrites this, so the ViewManager that woke most recently is the one
        /// reached through it.
        /// </summary>
        public static ViewManager Instance;
        /// <summary>
        /// 场景初始视点
        /// </summary>
        public View mainSceneView = new View();
        /// <summary>
        /// 场景初始视点列表，支持多种方式记录的视点
        /// </summary>
        public List<View> mainSceneViewList = new List<View>();
        /// <summary>
        /// 视点可以回退保存：用于记录最后的聚焦的视点
        /// </summary>
        public List<View> sourseEndViewList = new List<View>();
        /// <summary>
        /// 弥补最后聚焦视点无效时的替代方案
        /// </summary>
        public List<View> keyViewList = new List<View>();
        /// <summary>
        /// 自定义视点列表：用于收藏编辑
        /// </summary>
        private List<View> customViewList = new List<View>();
        /// <summary>
        /// V1.0进入下一种状态时，请等设置视点的收集
        /// </summary>
        public bool willDelayToGetSourseEndViewList;
        /// <summary>
        /// 自定义视点UI添加代理
        /// </summary>
        public System.Action<View> actionAddViewUI;
        /// <summary>
        /// 自定义视点UI移除代理
        /// </summary>
        public System.Action<View> actionRemoveViewUI;
        /// <summary>
        /// 自定义视点UI清空代理
        /// </summary>
        public System.Action actionResetViewUI;
        private void Awake() {
            if (Instance != null) {
                Instance = null;
            }
            Instance = this;
        }
        /// <summary>
        /// This needs CtrllerManager.instance.myCtrller.head already set up, because both calls
        /// read its cameras and transforms. It records the initial view and the first key view.
        /// </summary>
        private void Start() {
            mainSceneView.name = "初始视点";
            AddSceneInitialView();
            SetKeyView();
        }
        #region 视点操作
        /// <summary>
        /// 前往指定视点
        /// </summary>
        /// <param name="_view"></param>
        public void GotoView(View _view) {
            // Only the four stored values are passed. No loadedAction is given, so nothing is
            // notified when the move finishes.
            CtrllerManager.instance.myCtrller.head.AlignHeadToView(_view.camPos, _view.camEulur, _view.targetPos, _view.fieldOfView);
        }
        /// <summary>
        /// 移除图层中的视点(UI层面)；视点数据置空；但是数据层面已经存储过了,不用再添加
        /// </summary>
        /// <param name="presetView"></param>
        public void RemoveCustomView(View presetView) {
            // Only the UI callback runs. The view stays in customViewList.
            if (presetView != null) {
                actionRemoveViewUI?.Invoke(presetView);
            }
        }
        /// <summary>
        /// 设置当前聚焦资源成功的视图信息
        /// </summary>
        public void SetCur3DSourceEndView() {
            // Four cases depend on headRootTran and thirdPersonRoot. With both set, the pose comes
            // from headRootTran, the field of view from the main camera, and the target is
            // thirdPersonRoot. With only headRootTran, the main camera's pose is used and the
            // target is 1 unit ahead of headRootTran. Without headRootTran, the main camera's pose
            // is used and the target is thirdPersonRoot, or 1 unit ahead of the camera when there
            // is none.
            if (CtrllerManager.instance.myCtrller.head.headRootTran != null) {
                if (CtrllerManager.instance.myCtrller.thirdPersonRoot != null)//外八
                {
                    sourseEndViewList.Add(GetView(CtrllerManager.instance.myCtrller.head.headRootTran, CtrllerManager.instance.myCtrller.head.myMainCam, CtrllerManager.instance.myCtrller.thirdPersonRoot));
                }
                else//FPS
                {
                    sourseEndViewList.Add(GetView(CtrllerManager.instance.myCtrller.head.myMainCam, CtrllerManager.instance.myCtrller.head.headRootTran.TransformPoint(new Vector3(0, 0, 1))));
                }
            }
            else {
                if (CtrllerManager.instance.myCtrller.thirdPersonRoot != null)//SteamVR
                {
                    sourseEndViewList.Add(GetView(CtrllerManager.instance.myCtrller.head.myMainCam, CtrllerManager.instance.myCtrller.thirdPersonRoot));
                }
                else//SteamVR
                {
                    sourseEndViewList.Add(GetView(CtrllerManager.instance.myCtrller.head.myMainCam, CtrllerManager.instance.myCtrller.head.myMainCam.transform.TransformPoint(new Vector3(0, 0, 1))));
                }
            }
        }
        /// <summary>
        /// Uses the same four-case rule as SetCur3DSourceEndView, but pushes onto keyViewList.
        /// </summary>
        public void SetKeyView() {
            if (CtrllerManager.instance.myCtrller.head.headRootTran != null) {
                if (CtrllerManager.instance.myCtrller.thirdPersonRoot != null)//外八
                {
                    keyViewList.Add(GetView(CtrllerManager.instance.myCtrller.head.headRootTran, CtrllerManager.instance.myCtrller.head.myMainCam, CtrllerManager.instance.myCtrller.thirdPersonRoot));
                }
                else//FPS
                {
                    keyViewList.Add(GetView(CtrllerManager.instance.myCtrller.head.myMainCam, CtrllerManager.instance.myCtrller.head.headRootTran.TransformPoint(new Vector3(0, 0, 1))));
                }
            }
            else {
                if (CtrllerManager.instance.myCtrller.thirdPersonRoot != null)//SteamVR
                {
                    keyViewList.Add(GetView(CtrllerManager.instance.myCtrller.head.myMainCam, CtrllerManager.instance.myCtrller.thirdPersonRoot));
                }
                else//SteamVR
                {
                    keyViewList.Add(GetView(CtrllerManager.instance.myCtrller.head.myMainCam, CtrllerManager.instance.myCtrller.head.myMainCam.transform.TransformPoint(new Vector3(0, 0, 1))));
                }
            }
        }

        public void ClearKeyView() {
            keyViewList.Clear();
        }
        #endregion

        /// <summary>
        /// 清除自定义视点：当前资源的自定义视点需要清空
        /// </summary>
        public void ClearCustomView() {
            // The callback is invoked without a null check, so actionResetViewUI must have a
            // subscriber before this runs.
            actionResetViewUI.Invoke();
            customViewList.Clear();
        }
        /// <summary>
        /// 前往场景初始视点，但不会从sceneInitialViewList中移除上一个场景的视点
        /// </summary>
        public void GoToTheSceneInitialView() {
            GotoView(mainSceneView);
        }

        /// <summary>
        /// 回退上一次已知3D资源聚焦后的视图
        /// </summary>
        public void BackPreSourceEndView() {
            // Goes to the newest entry and then pops it, so repeated calls walk back through the
            // saved views. An empty list does nothing.
            if (sourseEndViewList != null && sourseEndViewList.Count > 0) {
                GotoView(sourseEndViewList[sourseEndViewList.Count - 1]);
                sourseEndViewList.RemoveAt(sourseEndViewList.Count - 1);
            }
        }
        /// <summary>
        /// 回退前一个特写视图
        /// </summary>
        public void BackPreKeyViewAboutCurSource() {
            // Uses the same pop-after-go order as BackPreSourceEndView, applied to keyViewList.
            if (keyViewList != null && keyViewList.Count > 0) {
                GotoView(keyViewList[keyViewList.Count - 1]);
                keyViewList.RemoveAt(keyViewList.Count - 1);
            }
        }

        /// <summary>
        /// 添加场景初始视点：场景为第一次进入。无论哪个场景，都要有记录场景初始化视点的操作
        /// </summary>
        public void AddSceneInitialView() {
            Debug.Log("添加场景初始视点");
            View tempView = new View();
            if (CtrllerManager.instance.myCtrller.head.headRootTran != null) {
                // The target is 0.8 units ahead of the head root.
                tempView.targetPos = CtrllerManager.instance.myCtrller.head.headRootTran.TransformPoint(new Vector3(0, 0, 0.8f));
                tempView.camPos = CtrllerManager.instance.myCtrller.head.headRootTran.position;
                tempView.camEulur = CtrllerManager.instance.myCtrller.head.headRootTran.eulerAngles;
                // Uses the first tiled camera's field of view when tiled cameras were collected,
                // otherwise the main camera's.
                if (CtrllerManager.instance.myCtrller.head.mainCams != null) {
                    tempView.fieldOfView = CtrllerManager.instance.myCtrller.head.mainCams[0].fieldOfView;
                }
                else {
                    tempView.fieldOfView = CtrllerManager.instance.myCtrller.head.myMainCam.fieldOfView;
                }
            }
            else {
                tempView.targetPos = CtrllerManager.instance.myCtrller.head.myMainCam.transform.TransformPoint(new Vector3(0, 0, 0.8f));
                tempView.camPos = CtrllerManager.instance.myCtrller.head.myMainCam.transform.position;
                tempView.camEulur = CtrllerManager.instance.myCtrller.head.myMainCam.transform.eulerAngles;
                tempView.fieldOfView = CtrllerManager.instance.myCtrller.head.myMainCam.fieldOfView;
            }

            // The new view is pushed and also becomes the current initial view.
            mainSceneViewList.Add(tempView);
            mainSceneView = tempView;
        }
        //确保存储在mainSceneViewList的最后一项
        public void RemoveCurMainInitialView() {
            // Pops the newest initial view and makes the new last entry current. For example, [A,
            // B] becomes [A] with A current. Popping [A] leaves the list empty and mainSceneView
            // still holding A.
            if (mainSceneViewList.Count > 0) {
                mainSceneViewList.RemoveAt(mainSceneViewList.Count - 1);
            }
            if (mainSceneViewList.Count > 0) {
                mainSceneView = mainSceneViewList[mainSceneViewList.Count - 1];
            }
        }
        /// <summary>
        /// 添加自定义视点（到待整理列表）；如果为第一次添加，存储上一个视点信息
        /// </summary>
        public void AddCustomPresetView() {
            Debug.Log("添加自定义资源视点");
            View tempView = new View();
            tempView.name = "自定义资源视点";
            if (CtrllerManager.instance.myCtrller.head.headRootTran != null) {
                // The target is 0.5 units ahead, closer than the 0.8 used for initial views.
                tempView.targetPos = CtrllerManager.instance.myCtrller.head.headRootTran.TransformPoint(new Vector3(0, 0, 0.5f));
                tempView.camPos = CtrllerManager.instance.myCtrller.head.headRootTran.position;
                tempView.camEulur = CtrllerManager.instance.myCtrller.head.headRootTran.eulerAngles;
                // The field of view comes from myMainCam even when headRootTran exists.
                tempView.fieldOfView = CtrllerManager.instance.myCtrller.head.myMainCam.fieldOfView;
            }
            else {

                tempView.targetPos = CtrllerManager.instance.myCtrller.head.myMainCam.transform.TransformPoint(new Vector3(0, 0, 0.5f));
                tempView.camPos = CtrllerManager.instance.myCtrller.head.myMainCam.transform.position;
                tempView.camEulur = CtrllerManager.instance.myCtrller.head.myMainCam.transform.eulerAngles;
                tempView.fieldOfView = CtrllerManager.instance.myCtrller.head.myMainCam.fieldOfView;
            }
            // The view reaches customViewList only when the coroutine finishes, which can be
            // several frames later.
            StartCoroutine(RecordFrame(tempView, actionAddViewUI));
        }

        /// <summary>
        /// 截取场景该时刻的图像
        /// </summary>
        /// <returns></returns>
        IEnumerator RecordFrame(View _view, System.Action<View> _actionAddViewUI) {
            //截取场景该时刻的图像
            GameObject desktopGO = GameObject.Find("[BaseManager]/CanvasesManager/DesktopCanvas/Desktop");
            // Waits frame by frame while the Desktop object is active, so the capture happens only
            // after it is hidden.
            if (desktopGO != null) {
                while (desktopGO.activeInHierarchy) {
                    yield return 0;
                }
            }
            Transform portalTran = CtrllerManager.instance.myCtrller.head.myMainCam.transform.Find("PortalTran");
            if (portalTran != null) {
                GameObject gobj = portalTran.gameObject;
                // Unity's null comparison turns true once the object is destroyed, so this waits
                // until PortalTran's object is gone.
                while (gobj != null) {
                    yield return 0;
                }
            }
            // The capture runs at the end of the frame, after rendering is finished.
            yield return new WaitForEndOfFrame();
            Debug.Log("ScreenCapture.CaptureScreenshotAsTexture()");
            _view.thumbnail = ScreenCapture.CaptureScreenshotAsTexture();
            //UI层面
            _actionAddViewUI?.Invoke(_view);//添加视点UI
            // The view is stored after the UI callback has received it along with its thumbnail.
            customViewList.Add(_view);
        }
        /// <summary>
        /// Takes the pose and field of view from the camera, with an explicit target point.
        /// </summary>
        private View GetView(Camera _cam, Vector3 _targetPos) {
            var temp = new View();
            temp.camPos = _cam.transform.position;
            temp.camEulur = _cam.transform.eulerAngles;
            temp.targetPos = _targetPos;
            temp.fieldOfView = _cam.fieldOfView;
            return temp;
        }
        /// <summary>
        /// Takes the pose from the head root, the field of view from the camera, and the target
        /// from the transform's position.
        /// </summary>
        private View GetView(Transform headRootTran, Camera _cam, Transform _targetTran) {
            var temp = new View();
            temp.camPos = headRootTran.position;
            temp.camEulur = headRootTran.eulerAngles;
            temp.targetPos = _targetTran.position;
            temp.fieldOfView = _cam.fieldOfView;
            return temp;
        }
        /// <summary>
        /// Takes the pose and field of view from the camera, and the target from the transform's
        /// position.
        /// </summary>
        private View GetView(Camera _cam, Transform _targetTran) {
            var temp = new View();
            temp.camPos = _cam.transform.position;
            temp.camEulur = _cam.transform.eulerAngles;
            temp.targetPos = _targetTran.position;
            temp.fieldOfView = _cam.fieldOfView;
            return temp;
        }
    }
}
