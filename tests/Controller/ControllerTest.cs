// 001/002 控制器测试的公共步骤：启动场景里的控制器、模拟的鼠标与帧
using GeneralCtrller;
using StandIn;
using UnityEngine;

namespace NorriVan.Tests.Controller
{
    /// <summary>
    /// Base class for controller tests, giving shared shortcuts to the start scene's controller,
    /// its camera and pivot, frame stepping and cube creation.
    /// </summary>
    public abstract class ControllerTest : SceneTest
    {
        protected static Ctrller MyCtrller => CtrllerManager.instance.myCtrller;
        protected static Transform Cam => MyCtrller.head.transform;
        protected static Transform Pivot => MyCtrller.thirdPersonRoot;

        /// <summary>
        /// Steps n frames in one call; the default is a single frame, as in the other controller
        /// tests.
        /// </summary>
        protected static void Frame(int n = 1) => Engine.Step(n);

        protected static void Seconds(float s) => Engine.StepSeconds(s);

        protected static GameObject Cube(string name, Vector3 position, Vector3 scale)
        {
            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.name = name;
            cube.transform.position = position;
            cube.transform.localScale = scale;
            return cube;
        }

        /// <summary>
        /// 鼠标移到物体上，按下再松开左键
        /// </summary>
        protected static void ClickAt(Vector3 world)
        {
            // The hover, the press and the release each take their own frame, so the controller
            // sees the pointer over the object before the down edge and the down edge before the
            // up edge.
            Input.SetMousePosition(MyCtrller.head.myMainCam.WorldToScreenPoint(world)); Frame();
            Input.PressMouse(0); Frame();
            Input.ReleaseMouse(0); Frame();
        }

        protected static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
        {
            // Transforms built by float arithmetic rarely match exactly, so this compares distance
            // against a tolerance (default 0.01 units). The failure message prints both vectors.
            Xunit.Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");
        }
    }
}
