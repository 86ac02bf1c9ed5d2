// 替身：Unity 的 Camera、CameraClearFlags、ScreenCapture（stand-in for UnityEngine.Camera and ScreenCapture; no renderer, the projection maths are real）
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public enum StereoscopicEye { Left = 0, Right = 1 }

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1;
        public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture;
        public float stereoSeparation = 0.022f;
        public float stereoConvergence = 10f;
        /// <summary>Normalised viewport rectangle (0..1 of the screen or target texture).</summary>
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        // Script overrides, not serialized (as in Unity).
        [NonSerialized] float m_Aspect;
        [NonSerialized] bool m_AspectSet;
        [NonSerialized] Matrix4x4 m_Projection;
        [NonSerialized] bool m_ProjectionSet;
        [NonSerialized] Matrix4x4 m_WorldToCamera;
        [NonSerialized] bool m_WorldToCameraSet;
        readonly Matrix4x4[] m_StereoProjection = new Matrix4x4[2];
        readonly bool[] m_StereoProjectionSet = new bool[2];

        /// <summary>The camera rendering right now; there is no render pass, so always null (as outside rendering in Unity).</summary>
        public static Camera current => null;

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                {
                    if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                    if (c.gameObject.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                // When no enabled, active camera carries the MainCamera tag, this returns the
                // first enabled, active camera found; Unity's Camera.main returns null in that
                // case.
                return first;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy) list.Add(c);
                list.Sort((a, b) => a.depth.CompareTo(b.depth));
                return list.ToArray();
            }
        }

        // ---- viewport in pixels ----
        float TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        float TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public Rect pixelRect
        {
            get
            {
                float x0 = Mathf.Clamp01(rect.x), y0 = Mathf.Clamp01(rect.y);
                float x1 = Mathf.Clamp01(rect.x + rect.width), y1 = Mathf.Clamp01(rect.y + rect.height);
                return new Rect(x0 * TargetWidth, y0 * TargetHeight, (x1 - x0) * TargetWidth, (y1 - y0) * TargetHeight);
            }
            set
            {
                float w = TargetWidth, h = TargetHeight;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public float aspect
        {
            get
            {
                if (m_AspectSet) return m_Aspect;
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set { m_Aspect = value; m_AspectSet = true; }
        }

        // ---- matrices ----
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_ProjectionSet) return m_Projection;
                if (orthographic)
                {
                    float a = aspect;
                    return Matrix4x4.Ortho(-orthographicSize * a, orthographicSize * a, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            set { m_Projection = value; m_ProjectionSet = true; }
        }

        /// <summary>World to camera space; the camera looks down -Z in camera space (OpenGL convention).</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get => m_WorldToCameraSet ? m_WorldToCamera : cameraToWorldMatrix.inverse;
            set { m_WorldToCamera = value; m_WorldToCameraSet = true; }
        }

        public Matrix4x4 cameraToWorldMatrix =>
            m_WorldToCameraSet ? m_WorldToCamera.inverse
                               : Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1f, 1f, -1f));

        public void SetStereoProjectionMatrix(StereoscopicEye eye, Matrix4x4 matrix)
        {
            m_StereoProjection[(int)eye] = matrix;
            m_StereoProjectionSet[(int)eye] = true;
        }

        public Matrix4x4 GetStereoProjectionMatrix(StereoscopicEye eye) =>
            m_StereoProjectionSet[(int)eye] ? m_StereoProjection[(int)eye] : projectionMatrix;

        /// <summary>No renderer: nothing is drawn.</summary>
        public void Render() { }

        // ---- conversions ----
        static Vector3 Project(Matrix4x4 m, Vector3 p)
        {
            Vector4 v = m * new Vector4(p.x, p.y, p.z, 1f);
            float w = Mathf.Abs(v.w) > 1e-12f ? v.w : 1e-12f;
            return new Vector3(v.x / w, v.y / w, v.z / w);
        }

        /// <summary>Camera-space point (camera looks down -Z) at viewport (vx,vy) whose distance along the view axis is z.</summary>
        Vector3 ViewportToCameraSpace(float vx, float vy, float z)
        {
            Matrix4x4 inv = projectionMatrix.inverse;
            float nx = vx * 2f - 1f, ny = vy * 2f - 1f;
            Vector3 n = Project(inv, new Vector3(nx, ny, -1f));
            Vector3 f = Project(inv, new Vector3(nx, ny, 1f));
            float dz = f.z - n.z;
            float t = Mathf.Abs(dz) > 1e-12f ? (-z - n.z) / dz : 0f;
            return n + (f - n) * t;
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector3 ndc = Project(projectionMatrix, v);
            return new Vector3((ndc.x + 1f) * 0.5f, (ndc.y + 1f) * 0.5f, -v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        public Vector3 ViewportToWorldPoint(Vector3 position) =>
            cameraToWorldMatrix.MultiplyPoint3x4(ViewportToCameraSpace(position.x, position.y, position.z));

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        /// <summary>Ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Matrix4x4 c2w = cameraToWorldMatrix;
            Vector3 a = c2w.MultiplyPoint3x4(ViewportToCameraSpace(position.x, position.y, nearClipPlane));
            Vector3 b = c2w.MultiplyPoint3x4(ViewportToCameraSpace(position.x, position.y, farClipPlane));
            return new Ray(a, (b - a).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }

    public static class ScreenCapture
    {
        /// <summary>No renderer: a black opaque texture of the screen size.</summary>
        public static Texture2D CaptureScreenshotAsTexture()
        {
            var tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            tex.Fill(new Color32(0, 0, 0, 255));
            return tex;
        }
    }
}
