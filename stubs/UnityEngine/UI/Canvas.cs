// 替身：Unity 的 Canvas、CanvasGroup、CanvasRenderer（stand-in for UnityEngine.Canvas / CanvasGroup / CanvasRenderer / RenderMode / ICanvasRaycastFilter）
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    /// <summary>
    /// No drawing: a canvas holds its settings. A root canvas in a screen-space mode sizes its RectTransform to
    /// the screen divided by the scale factor (from its CanvasScaler when it has an enabled one).
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] Camera m_Camera;
        [SerializeField] float m_PlaneDistance = 100f;
        [SerializeField] bool m_PixelPerfect;
        [SerializeField] bool m_OverrideSorting;
        [SerializeField] int m_SortingOrder;
        [SerializeField] int m_SortingLayerID;
        [SerializeField] int m_TargetDisplay;
        [SerializeField] float m_ScaleFactor = 1f;
        [SerializeField] float m_ReferencePixelsPerUnit = 100f;

        public RenderMode renderMode
        {
            get { Canvas root = rootCanvas; return root != null && root != this ? root.renderMode : m_RenderMode; }
            set => m_RenderMode = value;
        }
        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
        public float planeDistance { get => m_PlaneDistance; set => m_PlaneDistance = value; }
        public bool overrideSorting { get => m_OverrideSorting; set => m_OverrideSorting = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public int sortingLayerID { get => m_SortingLayerID; set => m_SortingLayerID = value; }
        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }
        public int renderOrder => 0;

        /// <summary>The scaler's factor is applied as soon as it changes (Unity applies it in the scaler's Update).</summary>
        public float scaleFactor
        {
            get
            {
                if (isRootCanvas && m_RenderMode != RenderMode.WorldSpace)
                {
                    CanvasScaler scaler = GetComponent<CanvasScaler>();
                    if (scaler != null && scaler.enabled) return scaler.ComputeScaleFactor();
                }
                return m_ScaleFactor;
            }
            set => m_ScaleFactor = value;
        }

        /// <summary>A canvas with no enabled Canvas above it.</summary>
        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) return false;
                }
                return true;
            }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) root = c;
                }
                return root;
            }
        }

        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);

        // A root canvas brings its rects up to date when enabled and at the end of each frame
        // (Unity rebuilds canvases before rendering), so a screen-space canvas is sized and placed.
        void OnEnable() => UpdateRects();
        void LateUpdate() => UpdateRects();
        void UpdateRects()
        {
            if (isRootCanvas && transform is RectTransform rt) rt.SyncTree();
        }
    }

    /// <summary>Alpha, interactable and raycast blocking for a sub-tree.</summary>
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
    }

    /// <summary>What would be sent to the renderer: colour, alpha and culling of one UI element.</summary>
    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        public bool cull { get; set; }

        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void Clear() { }
    }
}
