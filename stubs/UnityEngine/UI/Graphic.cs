// 替身：Unity 的 UI 图形（stand-in for UnityEngine.UI.Graphic, MaskableGraphic, Image, RawImage, Mask, RectMask2D, Shadow, Outline）
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>No renderer: a graphic holds its colour, material and raycast settings.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public static Material defaultGraphicMaterial => s_DefaultUI ??= new Material(Shader.Find("UI/Default"));
        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
        public virtual Texture mainTexture => null;

        /// <summary>The nearest active and enabled Canvas at or above this object.</summary>
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy) return c;
                }
                return null;
            }
        }

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        /// <summary>Draw order inside the canvas, or -1 when not drawn.</summary>
        public int depth
        {
            get
            {
                Canvas c = canvas;
                if (c == null || !IsActive()) return -1;
                // Unity reads depth from the CanvasRenderer's absolute depth after a canvas
                // rebuild. Here it is this graphic's position among the graphics with the same
                // nearest canvas, in GetComponentsInChildren order.
                int i = 0;
                foreach (Graphic g in c.GetComponentsInChildren<Graphic>())
                {
                    if (g == this) return i;
                    if (g.canvas == c) i++;
                }
                return -1;
            }
        }

        /// <summary>
        /// All four are empty in this stub. Unity's dirty calls register layout, vertex or material
        /// rebuilds with the canvas update system, and SetNativeSize is overridden per graphic
        /// type.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }

        /// <summary>Raycast filters on this object and its parents (CanvasGroup, Mask…) may reject the point.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!IsActive()) return false;
            bool ignoreParentGroups = false;
            for (Transform t = transform; t != null; )
            {
                bool continueTraversal = true;
                foreach (Component comp in t.GetComponents<Component>())
                {
                    if (comp is Canvas cv && cv.overrideSorting) continueTraversal = false;
                    if (!(comp is ICanvasRaycastFilter filter)) continue;
                    if (comp is Behaviour b && !b.enabled) continue;
                    bool valid = true;
                    if (comp is CanvasGroup group)
                    {
                        if (!ignoreParentGroups)
                        {
                            if (group.ignoreParentGroups) ignoreParentGroups = true;
                            valid = filter.IsRaycastLocationValid(sp, eventCamera);
                        }
                    }
                    else valid = filter.IsRaycastLocationValid(sp, eventCamera);
                    if (!valid) return false;
                }
                t = continueTraversal ? t.parent : null;
            }
            return true;
        }

        /// <summary>Fades are applied at once (no renderer to animate): the CanvasRenderer gets the final value.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) =>
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            Color current = canvasRenderer.GetColor();
            Color c = targetColor;
            if (!useRGB) { c = current; c.a = targetColor.a; }
            else if (!useAlpha) c.a = current.a;
            canvasRenderer.SetColor(c);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) =>
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
    }

    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    /// <summary>
    /// Unity exposes maskable and onCullStateChanged and raises that event when clipping culls the
    /// graphic. This stub only stores both fields, so the event is never raised.
    /// </summary>
    public abstract class MaskableGraphic : Graphic
    {
        [System.Serializable] public class CullStateChangedEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_Maskable = true;
        [SerializeField] private CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();
    }

    public class Image : MaskableGraphic, ICanvasRaycastFilter
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }
        public enum Origin180 { Bottom, Left, Top, Right }
        public enum Origin360 { Bottom, Right, Top, Left }

        [SerializeField] private Sprite m_Sprite;
        [System.NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [Range(0, 1)] [SerializeField] private float m_FillAmount = 1.0f;
        [SerializeField] private bool m_FillClockwise = true;
        [SerializeField] private int m_FillOrigin;
        [SerializeField] private bool m_UseSpriteMesh;
        [SerializeField] private float m_PixelsPerUnitMultiplier = 1.0f;
        private float m_AlphaHitTestMinimumThreshold;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : sprite; set => m_OverrideSprite = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;

        public override void SetNativeSize()
        {
            Sprite s = overrideSprite;
            if (s == null) return;
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            // The sprite's rect is used in raw pixels. Unity first divides it by the image's
            // pixelsPerUnit, which is the sprite's pixels per unit over the canvas reference
            // value, and then marks the graphic dirty.
            rt.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }

        /// <summary>
        /// This stub always accepts the point. Unity rejects points over sprite pixels whose alpha
        /// is below alphaHitTestMinimumThreshold when that threshold is above zero.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => true;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
        public override Texture mainTexture => m_Texture;

        public override void SetNativeSize()
        {
            Texture tex = mainTexture;
            if (tex == null) return;
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(Mathf.RoundToInt(tex.width * uvRect.width), Mathf.RoundToInt(tex.height * uvRect.height));
        }
    }

    /// <summary>Stencil mask: raycasts outside its rect do not reach the children.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour, ICanvasRaycastFilter
    {
        [SerializeField] private bool m_ShowMaskGraphic = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Graphic graphic => GetComponent<Graphic>();
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) =>
            !IsActive() || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
    }

    /// <summary>Rect clipping: raycasts outside its rect do not reach the children.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour, ICanvasRaycastFilter
    {
        [SerializeField] private Vector4 m_Padding;
        [SerializeField] private Vector2Int m_Softness;
        public Vector4 padding { get => m_Padding; set => m_Padding = value; }
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>
        /// This stub returns the local rect of the RectTransform. Unity gives this rect in the
        /// space of its canvas.
        /// </summary>
        public Rect canvasRect => rectTransform.rect;
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) =>
            !IsActive() || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
    }

    [ExecuteInEditMode]
    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();
    }

    /// <summary>
    /// Shadow, and Outline through it, change nothing here. In Unity they override ModifyMesh to
    /// add offset copies of the graphic's vertices in the effect colour.
    /// </summary>
    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;
    }

    public class Outline : Shadow { }
}
