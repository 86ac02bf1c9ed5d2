// 001/002 的视角工作：第一/第三人称切换、传送、对准视点的接口、视点栈、立体屏幕的双眼参数
using System;
using GeneralCtrller;
using GeneralCtrller.MouseCtrller;
using GeneralCtrller.SpaceMouseCtrller;
using UnityEngine;
using Xunit;

namespace NorriVan.Tests.Controller
{
    public class CameraJobsTests : ControllerTest
    {
        [Fact]
        public void CtrlShiftWWalksOnTheFloorAndSwitchingBackReturnsToTheOrbit()
        {
            // The floor's top face is at y 0 (centre -0.5, height 1).
            Cube("Floor", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
            bool? notified = null;
            MyCtrller.actionSwitchingPersonType += first => notified = first;
            Vector3 camPos = Cam.position;

            // Ctrl+Shift+W is held for one frame and released over two; afterwards first person is
            // on and the switching action has reported true.
            Input.PressKey(KeyCode.LeftControl); Input.PressKey(KeyCode.LeftShift); Input.PressKey(KeyCode.W); Frame();
            Input.ReleaseKey(KeyCode.W); Frame();
            Input.ReleaseKey(KeyCode.LeftShift); Input.ReleaseKey(KeyCode.LeftControl); Frame();
            Transform body = MyCtrller.firstPersonBody;
            Assert.True(MyCtrller.IsFirstPerson);
            Assert.True(notified);
            Assert.True(body.gameObject.activeSelf);
            Assert.Equal(body, Cam.parent);
            // The body lands at the camera's x and z, 0.3 above the floor top, and the camera sits
            // 1.43 above the body in the body's local space.
            AssertNear(new Vector3(camPos.x, 0.3f, camPos.z), body.position);
            AssertNear(new Vector3(0, 1.43f, 0), Cam.localPosition);

            // Switching back reparents the camera to Pivot, hides the body, reports false, and
            // puts the pivot focusDistance straight ahead of the camera.
            MyCtrller.SwitchPersonType();
            Assert.False(MyCtrller.IsFirstPerson);
            Assert.False(notified);
            Assert.Equal(Pivot, Cam.parent);
            Assert.False(body.gameObject.activeSelf);
            AssertNear(Cam.TransformPoint(new Vector3(0, 0, MyCtrller.head.focusDistance)), Pivot.position);
        }

        [Fact]
        public void TeleportLandsOnAWalkAreaAndRefusesOverTheAbyss()
        {
            Cube("Floor", new Vector3(0, -0.5f, 0), new Vector3(10, 1, 10)).AddComponent<WalkArea>();
            Cube("Wall", new Vector3(20, 0, 0), new Vector3(2, 2, 2));
            Input.SetMousePosition(new Vector3(960, 1070, 0)); Frame();

            // The Vector2 is read as x and z, so (3,4) lands the pivot at (3, 1.5, 4).
            MyCtrller.TransportToTarget(new Vector2(3, 4));
            Seconds(0.6f);
            AssertNear(new Vector3(3, 1.5f, 4), Pivot.position);

            // (20,0) hits the Wall, which has no WalkArea, so the pivot stays put and no tip
            // shows; (100,100) has nothing below it, so the pivot stays put and the abyss tip
            // shows.
            MyCtrller.TransportToTarget(new Vector2(20, 0));
            Seconds(0.6f);
            AssertNear(new Vector3(3, 1.5f, 4), Pivot.position);
            Assert.False(HoverTips.Instance.tipsText.gameObject.activeSelf);

            MyCtrller.TransportToTarget(new Vector2(100, 100));
            Seconds(0.6f);
            AssertNear(new Vector3(3, 1.5f, 4), Pivot.position);
            Assert.True(HoverTips.Instance.tipsText.gameObject.activeSelf);
            Assert.Equal("此处不能传送，下面是万丈深渊", HoverTips.Instance.tipsText.text);
        }

        [Fact]
        public void AlignmentCallsOfTheOtherPartsMoveTheHead()
        {
            Head head = MyCtrller.head;
            Camera preCam = new GameObject("PreCam").AddComponent<Camera>();
            preCam.transform.position = new Vector3(4, 3, -6);
            preCam.transform.eulerAngles = new Vector3(15, -30, 0);
            preCam.fieldOfView = 45;
            Transform target = CtrllerUtility.ParsePreCamTarget(preCam, 3);
            int loaded = 0, keyViews = ViewManager.Instance.keyViewList.Count;

            // The camera takes preCam's position and facing, the pivot goes to the target from
            // ParsePreCamTarget, the callback runs once, and one key view is added.
            head.AlignHeadToPreCam(preCam, target, () => loaded++);
            Seconds(0.6f);
            AssertNear(preCam.transform.position, Cam.position);
            AssertNear(preCam.transform.forward, Cam.forward);
            AssertNear(target.position, Pivot.position);
            Assert.Equal(1, loaded);
            Assert.Equal(keyViews + 1, ViewManager.Instance.keyViewList.Count);

            head.AlignHeadToTarget(new Vector3(1, 2, 3), Vector3.one, () => loaded++);
            Seconds(0.6f);
            AssertNear(new Vector3(1, 2, 3), Pivot.position);
            // For size (1,1,1): √2·0.6 ≈ 0.849, which Max raises to 1; times 0.8 gives 0.8, and
            // dividing by tan 30° ≈ 0.577 gives ≈ 1.386, so the camera's local z must be about
            // -1.386.
            float len = Mathf.Max(Mathf.Sqrt(2) * 0.6f, 1) * 0.8f / Mathf.Tan(Mathf.Deg2Rad * 30);
            Assert.Equal(-len, Cam.localPosition.z, 3);
            Assert.Equal(2, loaded);

            head.AlignHeadToView(new Vector3(0, 2, -4), new Vector3(10, 0, 0), new Vector3(0, 1, 0), 40, () => loaded++);
            Seconds(0.6f);
            AssertNear(new Vector3(0, 2, -4), Cam.position);
            AssertNear(new Vector3(0, 1, 0), Pivot.position);
            Assert.Equal(40, head.myMainCam.fieldOfView, 2);
            Assert.Equal(3, loaded);

            GameObject box = Cube("Box", new Vector3(5, 0, 5), new Vector3(1, 2, 2));
            // For a 1×2×2 box, the pivot moves to the box's position and the camera ends 3 behind
            // it in local z.
            head.FocusGameObject(box);
            Seconds(0.6f);
            AssertNear(box.transform.position, Pivot.position);
            Assert.Equal(-3, Cam.localPosition.z, 3);

            // 目标为空：主摄像机跟随预置相机，轨道中心在其前方 1 处，只建一个目标物体
            head.FollowingPreCam(preCam, null);
            // The second call checks that repeating it with a null target adds no further object
            // under preCam; the field of view follows preCam's 45.
            head.FollowingPreCam(preCam, null);
            AssertNear(preCam.transform.position, Cam.position);
            AssertNear(preCam.transform.TransformPoint(Vector3.forward), Pivot.position);
            Assert.Equal(45, head.myMainCam.fieldOfView, 2);
            Assert.Equal(2, preCam.transform.childCount);

            GameObject part = Cube("Part", new Vector3(-3, 0, 0), new Vector3(2, 1, 1));
            // The 2-wide part is scaled so that its bounds are 0.8 wide along x;
            // ScaleGameObjectAheadOfView on other is then expected to give twice part's local
            // scale.
            head.AlignGameObjectAheadOfView(part, 0.8f, () => loaded++);
            Seconds(0.6f);
            Assert.Equal(0.8f, CtrllerUtility.GetBounds(part).size.x, 3);
            Assert.Equal(4, loaded);
            Assert.True(head.HaveFocusSource);
            GameObject other = Cube("Other", Vector3.zero, Vector3.one);
            head.ScaleGameObjectAheadOfView(other, 2);
            AssertNear(part.transform.localScale * 2, other.transform.localScale);

            // With the mouse at (960,540), the returned point is 1.5 straight ahead of the camera.
            Input.SetMousePosition(new Vector3(960, 540, 0)); Frame();
            AssertNear(Cam.position + Cam.forward * 1.5f, head.GetScreenToWorldPoint(1.5f));

            // 轴心不在包围盒中心且缩放不为 1 的物体：包围盒中心落在轨道中心（眼前）
            GameObject holder = new GameObject("Holder");
            holder.transform.localScale = new Vector3(2, 2, 2);
            // SetParent keeps world values, so the cube stays at x 3 under the doubled holder
            // scale, leaving holder's origin 3 away from its bounds centre.
            Cube("Offset", new Vector3(3, 0, 0), new Vector3(2, 2, 2)).transform.SetParent(holder.transform, true);
            head.AlignGameObjectAheadOfView(holder);
            Seconds(0.6f);
            AssertNear(Pivot.position, CtrllerUtility.GetBounds(holder).center);
        }

        [Fact]
        public void ViewStackGoesBackToRecordedViewsAndKeepsCustomViews()
        {
            ViewManager views = ViewManager.Instance;
            Assert.Single(views.mainSceneViewList);
            Assert.Single(views.keyViewList);
            Vector3 start = Cam.position;

            // A left-button drag across frames orbits the camera; the new pose is then saved as
            // the source end view.
            Input.SetMousePosition(new Vector3(900, 500, 0)); Frame();
            Input.PressMouse(0); Frame();
            Input.SetMousePosition(new Vector3(1100, 400, 0)); Frame();
            Input.ReleaseMouse(0); Frame();
            Vector3 orbited = Cam.position;
            Assert.True(Vector3.Distance(start, orbited) > 0.1f);
            views.SetCur3DSourceEndView();

            // GoToTheSceneInitialView returns to start; BackPreSourceEndView returns to the saved
            // orbit and empties the end-view list; BackPreKeyViewAboutCurSource returns to start
            // and empties keyViewList.
            views.GoToTheSceneInitialView();
            Seconds(0.6f);
            AssertNear(start, Cam.position);

            views.BackPreSourceEndView();
            Seconds(0.6f);
            AssertNear(orbited, Cam.position);
            Assert.Empty(views.sourseEndViewList);

            views.BackPreKeyViewAboutCurSource();
            Seconds(0.6f);
            AssertNear(start, Cam.position);
            Assert.Empty(views.keyViewList);

            View added = null, removed = null;
            int resets = 0;
            views.actionAddViewUI = v => added = v;
            views.actionRemoveViewUI = v => removed = v;
            views.actionResetViewUI = () => resets++;
            // While the Desktop object is active, no custom view is reported after three frames;
            // once it is deactivated, the view arrives within three frames with its name and a
            // thumbnail.
            views.AddCustomPresetView();
            Frame(3);
            Assert.Null(added);
            Find("[BaseManager]/CanvasesManager/DesktopCanvas/Desktop").SetActive(false);
            Frame(3);
            Assert.NotNull(added);
            Assert.Equal("自定义资源视点", added.name);
            Assert.NotNull(added.thumbnail);
            // RemoveCustomView passes the same instance to the remove hook, and ClearCustomView
            // calls the reset hook once.
            views.RemoveCustomView(added);
            Assert.Same(added, removed);
            views.ClearCustomView();
            Assert.Equal(1, resets);
        }

        [Fact]
        public void StereoRigsSetEyeOffsetsConvergenceAndScreenProjection()
        {
            Camera mainCam = MyCtrller.head.myMainCam;
            QuadBufferEyesConfig quad = mainCam.gameObject.AddComponent<QuadBufferEyesConfig>();
            // leftIsLeft false flips the separation's sign to -0.07, and dynamic convergence
            // equals the camera's distance from the pivot.
            quad.leftIsLeft = false;
            quad.stereoSeparation = 0.07f;
            quad.useDynamicSeparationConvergence = true;
            Frame(2);
            Assert.Equal(-0.07f, mainCam.stereoSeparation, 4);
            float convergence = mainCam.stereoConvergence;
            Assert.Equal(Mathf.Abs(Cam.localPosition.z), convergence, 4);
            // Scrolling 0.5 moves the camera nearer the pivot, and convergence follows and becomes
            // smaller.
            Input.Scroll(0.5f); Frame(2);
            Assert.Equal(Mathf.Abs(Cam.localPosition.z), mainCam.stereoConvergence, 4);
            Assert.True(mainCam.stereoConvergence < convergence);

            GameObject rig = new GameObject("SideBySideRig");
            rig.SetActive(false);
            rig.transform.SetParent(Cam, false);
            SideBySideEyesConfig sideBySide = rig.AddComponent<SideBySideEyesConfig>();
            sideBySide.leftEyeRootTran = new GameObject("LeftEye").transform;
            sideBySide.rightEyeRootTran = new GameObject("RightEye").transform;
            sideBySide.leftEyeRootTran.SetParent(rig.transform, false);
            sideBySide.rightEyeRootTran.SetParent(rig.transform, false);
            // The left eye's (0,1,1) is overwritten on activation: both eyes end at ±0.032 on x,
            // with y and z at 0.
            sideBySide.leftEyeRootTran.localPosition = new Vector3(0, 1, 1);
            rig.SetActive(true);
            Frame();
            AssertNear(new Vector3(-0.032f, 0, 0), sideBySide.leftEyeRootTran.localPosition, 1e-4f);
            AssertNear(new Vector3(0.032f, 0, 0), sideBySide.rightEyeRootTran.localPosition, 1e-4f);

            // 2×1 的物理屏幕在眼前 2 处
            GameObject eye = new GameObject("ScreenEye");
            eye.SetActive(false);
            Camera eyeCam = eye.AddComponent<Camera>();
            StereoEyes stereo = eye.AddComponent<StereoEyes>();
            Transform Corner(string n, float x, float y) { Transform t = new GameObject(n).transform; t.position = new Vector3(x, y, 2); return t; }
            stereo.corner_BL = Corner("BL", -1, -0.5f); stereo.corner_BR = Corner("BR", 1, -0.5f);
            stereo.corner_TL = Corner("TL", -1, 0.5f); stereo.corner_TR = Corner("TR", 1, 0.5f);
            eye.SetActive(true);
            Frame();
            Matrix4x4 left = eyeCam.GetStereoProjectionMatrix(Camera.StereoscopicEye.Left);
            Matrix4x4 right = eyeCam.GetStereoProjectionMatrix(Camera.StereoscopicEye.Right);
            Assert.Equal(3, eyeCam.stereoConvergence);
            // With the screen 2 away, 2·2/width = 2·2/2 = 2 and 2·2/height = 2·2/1 = 4 are the
            // scale terms, -1 in [3,2] marks a perspective matrix, and [0,3] holds opposite ±0.033
            // offsets for the two eyes.
            Assert.Equal(2, left[0, 0], 3);
            Assert.Equal(4, left[1, 1], 3);
            Assert.Equal(-1, left[3, 2]);
            Assert.Equal(0.033f, left[0, 3], 4);
            Assert.Equal(-0.033f, right[0, 3], 4);
        }
    }
}
