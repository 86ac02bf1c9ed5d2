// 替身：Unity 的 CanvasScaler 与 GraphicRaycaster（stand-in for UnityEngine.UI.CanvasScaler / GraphicRaycaster）
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }

        [SerializeField] protected ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100;
        [SerializeField] protected float m_ScaleFactor = 1;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [Range(0, 1)] [SerializeField] protected float m_MatchWidthOrHeight = 0;
        [SerializeField] protected Unit m_PhysicalUnit = Unit.Points;
        [SerializeField] protected float m_FallbackScreenDPI = 96;
        [SerializeField] protected float m_DefaultSpriteDPI = 96;
        [SerializeField] protected float m_DynamicPixelsPerUnit = 1;

        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = Mathf.Max(0.01f, value); }
        public Vector2 referenceResolution
        {
            get => m_ReferenceResolution;
            set
            {
                m_ReferenceResolution = value;
                if (m_ReferenceResolution.x > -1e-5f && m_ReferenceResolution.x < 1e-5f) m_ReferenceResolution.x = 1e-5f * Mathf.Sign(m_ReferenceResolution.x);
                if (m_ReferenceResolution.y > -1e-5f && m_ReferenceResolution.y < 1e-5f) m_ReferenceResolution.y = 1e-5f * Mathf.Sign(m_ReferenceResolution.y);
            }
        }

        /// <summary>The factor the canvas gets for the current screen size (Unity's Handle* methods).</summary>
        internal float ComputeScaleFactor()
        {
            switch (m_UiScaleMode)
            {
                case ScaleMode.ScaleWithScreenSize:
                {
                    float w = Screen.width, h = Screen.height;
                    switch (m_ScreenMatchMode)
                    {
                        case ScreenMatchMode.Expand:
                            return Mathf.Min(w / m_ReferenceResolution.x, h / m_ReferenceResolution.y);
                        case ScreenMatchMode.Shrink:
                            return Mathf.Max(w / m_ReferenceResolution.x, h / m_ReferenceResolution.y);
                        default:
                            float logWidth = Mathf.Log(w / m_ReferenceResolution.x, 2);
                            float logHeight = Mathf.Log(h / m_ReferenceResolution.y, 2);
                            return Mathf.Pow(2, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
                    }
                }
                case ScaleMode.ConstantPhysicalSize:
                {
                    // The fallback DPI is always used here, where Unity takes Screen.dpi and falls
                    // back to this value only when the screen reports 0.
                    float dpi = m_FallbackScreenDPI;
                    float targetDPI = 1;
                    switch (m_PhysicalUnit)
                    {
                        case Unit.Centimeters: targetDPI = 2.54f; break;
                        case Unit.Millimeters: targetDPI = 25.4f; break;
                        case Unit.Inches: targetDPI = 1; break;
                        case Unit.Points: targetDPI = 72; break;
                        case Unit.Picas: targetDPI = 6; break;
                    }
                    return dpi / targetDPI;
                }
                default:
                    return m_ScaleFactor;
            }
        }

        /// <summary>
        /// There is no OnDisable here, so a disabled scaler leaves the canvas with its last factor.
        /// Unity resets the factor to 1 and reference pixels per unit to 100.
        /// </summary>
        protected virtual void Update()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas) return;
            // Both branches pass the plain reference pixels per unit. For ConstantPhysicalSize,
            // Unity passes it multiplied by the target DPI and divided by the default sprite DPI.
            if (canvas.renderMode == RenderMode.WorldSpace) { canvas.scaleFactor = m_DynamicPixelsPerUnit; canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit; }
            else { canvas.scaleFactor = ComputeScaleFactor(); canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit; }
        }
    }

    /// <summary>Raycasts the Graphics of its canvas under a screen point, top-most (last drawn) first.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }

        [SerializeField] bool m_IgnoreReversedGraphics = true;
        [SerializeField] BlockingObjects m_BlockingObjects = BlockingObjects.None;
        [SerializeField] protected LayerMask m_BlockingMask = -1;

        public bool ignoreReversedGraphics { get => m_IgnoreReversedGraphics; set => m_IgnoreReversedGraphics = value; }

        Canvas canvas => GetComponent<Canvas>();

        public override int sortOrderPriority
        {
            get { Canvas c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority; }
        }
        public override int renderOrderPriority
        {
            // Canvas.renderOrder is fixed at 0 in this stub, so every overlay canvas gets the same
            // priority; in Unity each canvas has its own render order.
            get { Canvas c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.rootCanvas.renderOrder : base.renderOrderPriority; }
        }

        public override Camera eventCamera => EventCameraOf(canvas);

        internal static Camera EventCameraOf(Canvas c)
        {
            if (c == null) return null;
            RenderMode mode = c.renderMode;
            if (mode == RenderMode.ScreenSpaceOverlay || (mode == RenderMode.ScreenSpaceCamera && c.worldCamera == null)) return null;
            return c.worldCamera != null ? c.worldCamera : Camera.main;
        }

        struct Hit { public Graphic graphic; public int depth; public float distance; public Vector3 point; }

        /// <summary>Pre-order walk of the canvas: the draw order, so a later graphic lies on top of an earlier one.</summary>
        static void CollectGraphics(Transform t, Canvas canvas, List<Graphic> into)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (Graphic g in t.GetComponents<Graphic>())
                if (g != null && g.canvas == canvas) into.Add(g);
            for (int i = 0; i < t.childCount; i++) CollectGraphics(t.GetChild(i), canvas, into);
        }

        /// <summary>Hits of one canvas at a screen point, sorted top-most first; returns their count.</summary>
        internal static int RaycastCanvas(Canvas canvas, Camera cam, Vector2 pos, bool ignoreReversed, List<RaycastResult> results, BaseRaycaster module = null)
        {
            var graphics = new List<Graphic>();
            CollectGraphics(canvas.transform, canvas, graphics);
            var hits = new List<Hit>();
            Ray ray = RectTransformUtility.ScreenPointToRay(cam, pos);
            for (int depth = 0; depth < graphics.Count; depth++)
            {
                Graphic g = graphics[depth];
                if (!g.raycastTarget || !g.enabled || g.canvasRenderer.cull) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, pos, cam)) continue;
                if (!g.Raycast(pos, cam)) continue;
                Transform gt = g.transform;
                Vector3 gForward = gt.rotation * Vector3.forward;
                if (ignoreReversed)
                {
                    Vector3 viewForward = cam == null ? Vector3.forward : cam.transform.rotation * Vector3.forward;
                    if (Vector3.Dot(viewForward, gForward) <= 0) continue;
                }
                float distance = 0;
                Vector3 point = new Vector3(pos.x, pos.y, 0);
                if (cam != null)
                {
                    distance = Vector3.Dot(gForward, gt.position - ray.origin) / Vector3.Dot(gForward, ray.direction);
                    if (distance < 0) continue;
                    point = ray.GetPoint(distance);
                }
                hits.Add(new Hit { graphic = g, depth = depth, distance = distance, point = point });
            }
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));
            if (results != null)
                foreach (Hit h in hits)
                    results.Add(new RaycastResult
                    {
                        gameObject = h.graphic.gameObject,
                        module = module,
                        distance = h.distance,
                        screenPosition = pos,
                        worldPosition = h.point,
                        worldNormal = -(h.graphic.transform.rotation * Vector3.forward),
                        index = results.Count,
                        depth = h.depth,
                        sortingLayer = canvas.sortingLayerID,
                        sortingOrder = canvas.sortingOrder,
                    });
            return hits.Count;
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c == null || !c.enabled) return;
            // Blocking objects and the blocking mask are ignored, and the point is not tested
            // against the camera's viewport. Unity's GraphicRaycaster drops hits that lie behind
            // 2D or 3D colliders, as set, and returns nothing for points outside the event
            // camera's view.
            RaycastCanvas(c, eventCamera, eventData.position, m_IgnoreReversedGraphics, resultAppendList, this);
        }
    }
}
