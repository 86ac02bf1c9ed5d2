// 替身：Unity 的 UI 布局组件（stand-in for UnityEngine.RectOffset and UnityEngine.UI layout groups, ContentSizeFitter, LayoutElement, LayoutRebuilder, LayoutUtility）
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left, m_Right, m_Top, m_Bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { m_Left = left; m_Right = right; m_Top = top; m_Bottom = bottom; }
        public int left { get => m_Left; set => m_Left = value; }
        public int right { get => m_Right; set => m_Right = value; }
        public int top { get => m_Top; set => m_Top = value; }
        public int bottom { get => m_Bottom; set => m_Bottom = value; }
        public int horizontal => m_Left + m_Right;
        public int vertical => m_Top + m_Bottom;
        public Rect Add(Rect rect) => new Rect(rect.x - m_Left, rect.y - m_Bottom, rect.width + horizontal, rect.height + vertical);
        public Rect Remove(Rect rect) => new Rect(rect.x + m_Left, rect.y + m_Bottom, rect.width - horizontal, rect.height - vertical);
        public override string ToString() => string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", m_Left, m_Right, m_Top, m_Bottom);
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    /// <summary>
    /// Places its active children that don't ignore layout inside its rect less padding, each anchored at the
    /// group's top-left corner with its own position and size (see Arrange of each kind); a ContentSizeFitter on the
    /// same object first fits the rect to what they need. Each group lays out its own children at the end of every
    /// frame; LayoutRebuilder lays out a whole sub-tree at once.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        protected RectTransform rectTransform => transform as RectTransform;

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        /// <summary>
        /// Unity computes these sizes from the children in CalculateLayoutInputHorizontal/Vertical.
        /// Here those methods are empty and the sizes are just the padding, so a parent group or
        /// LayoutUtility sees this group as only as large as its padding.
        /// </summary>
        public virtual float minWidth => m_Padding.horizontal;
        public virtual float preferredWidth => m_Padding.horizontal;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => m_Padding.vertical;
        public virtual float preferredHeight => m_Padding.vertical;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
        /// <summary>
        /// Unity's layout pass places children in these calls, but here they are empty and children
        /// are placed in Lay instead.
        /// </summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
        /// <summary>
        /// This does nothing here, while in Unity it marks the layout for rebuild.
        /// </summary>
        protected void SetDirty() { }

        /// <summary>Room the children take, padding left out.</summary>
        internal abstract Vector2 Block(List<RectTransform> children);
        /// <summary>Gives each child its place and size.</summary>
        internal abstract void Arrange(List<RectTransform> children);

        internal void Lay()
        {
            var children = new List<RectTransform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                RectTransform child = transform.GetChild(i) as RectTransform;
                LayoutElement e = child != null ? child.GetComponent<LayoutElement>() : null;
                if (child != null && child.gameObject.activeInHierarchy && !(e != null && e.enabled && e.ignoreLayout)) children.Add(child);
            }
            ContentSizeFitter fitter = GetComponent<ContentSizeFitter>();
            if (fitter != null && fitter.enabled) fitter.Fit(Block(children) + new Vector2(m_Padding.horizontal, m_Padding.vertical));
            Arrange(children);
        }

        /// <summary>
        /// This stub lays out every frame, whether or not anything changed. Unity rebuilds only
        /// layouts marked dirty, during the canvas update.
        /// </summary>
        protected virtual void LateUpdate() => Lay();

        /// <summary>Share of the spare room left of (axis 0) or above (axis 1) the children: 0, 0.5 or 1 by childAlignment.</summary>
        protected float Align(int axis) => axis == 0 ? (int)m_ChildAlignment % 3 / 2f : (int)m_ChildAlignment / 3 / 2f;

        /// <summary>Top-left corner (x right, y down from the rect's top-left) of a block aligned inside the rect less padding.</summary>
        protected Vector2 BlockStart(Vector2 block)
        {
            Vector2 room = rectTransform.rect.size - new Vector2(m_Padding.horizontal, m_Padding.vertical) - block;
            return new Vector2(m_Padding.left + room.x * Align(0), m_Padding.top + room.y * Align(1));
        }

        /// <summary>Anchors the child at the group's top-left corner with its own top-left at 'at' and the given size, writing only what changes.</summary>
        protected static void Place(RectTransform child, Vector2 at, Vector2 size)
        {
            if (child.anchorMin != Vector2.up) child.anchorMin = Vector2.up;
            if (child.anchorMax != Vector2.up) child.anchorMax = Vector2.up;
            if (child.sizeDelta != size) child.sizeDelta = size;
            Vector2 pivot = child.pivot, pos = new Vector2(at.x + size.x * pivot.x, -at.y - size.y * (1 - pivot.y));
            if (child.anchoredPosition != pos) child.anchoredPosition = pos;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        /// <summary>
        /// None of the force-expand, control or scale flags is ever read. Children keep their own
        /// size or their LayoutElement size and are never stretched. Unity uses these flags to size
        /// children from their layout sizes and to share out extra room.
        /// </summary>
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth;
        [SerializeField] protected bool m_ChildScaleHeight;
        [SerializeField] protected bool m_ReverseArrangement;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }

        // 0: children one after another left to right; 1: top to bottom
        int Along => this is VerticalLayoutGroup ? 1 : 0;

        /// <summary>A child keeps its own size, unless a LayoutElement gives a preferred size (≥ 0); not below its min size.</summary>
        static Vector2 SizeOf(RectTransform child)
        {
            Vector2 size = child.rect.size;
            LayoutElement e = child.GetComponent<LayoutElement>();
            if (e == null || !e.enabled) return size;
            if (e.preferredWidth >= 0) size.x = e.preferredWidth;
            if (e.preferredHeight >= 0) size.y = e.preferredHeight;
            return new Vector2(Mathf.Max(size.x, e.minWidth), Mathf.Max(size.y, e.minHeight));
        }

        internal override Vector2 Block(List<RectTransform> children)
        {
            int a = Along;
            Vector2 block = Vector2.zero;
            foreach (RectTransform child in children)
            {
                Vector2 size = SizeOf(child);
                block[a] += size[a] + m_Spacing;
                block[1 - a] = Mathf.Max(block[1 - a], size[1 - a]);
            }
            if (children.Count > 0) block[a] -= m_Spacing;
            return block;
        }

        /// <summary>One after another along the axis, spacing apart; across it, each aligned inside the block.</summary>
        internal override void Arrange(List<RectTransform> children)
        {
            if (m_ReverseArrangement) children.Reverse();
            int a = Along;
            Vector2 block = Block(children), at = BlockStart(block);
            float across = at[1 - a];
            foreach (RectTransform child in children)
            {
                Vector2 size = SizeOf(child);
                at[1 - a] = across + (block[1 - a] - size[1 - a]) * Align(1 - a);
                Place(child, at, size);
                at[a] += size[a] + m_Spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        /// <summary>
        /// The start corner and start axis are never read, so cells always fill row by row from the
        /// upper left, unlike Unity.
        /// </summary>
        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }

        /// <summary>Columns: the constraint's count, or as many cells as fit in the width less padding (at least one).</summary>
        int Columns(int count)
        {
            if (m_Constraint == Constraint.FixedColumnCount) return Mathf.Max(1, m_ConstraintCount);
            if (m_Constraint == Constraint.FixedRowCount) return Mathf.Max(1, (count + m_ConstraintCount - 1) / Mathf.Max(1, m_ConstraintCount));
            return Mathf.Max(1, Mathf.FloorToInt((rectTransform.rect.width - m_Padding.horizontal + m_Spacing.x) / (m_CellSize.x + m_Spacing.x)));
        }

        internal override Vector2 Block(List<RectTransform> children)
        {
            int count = children.Count, columns = Mathf.Min(Columns(count), count);
            if (count == 0) return Vector2.zero;
            int rows = (count + columns - 1) / columns;
            return new Vector2(columns * m_CellSize.x + (columns - 1) * m_Spacing.x, rows * m_CellSize.y + (rows - 1) * m_Spacing.y);
        }

        /// <summary>Cells of cellSize row by row from the upper left, spacing apart.</summary>
        internal override void Arrange(List<RectTransform> children)
        {
            int columns = Columns(children.Count);
            Vector2 start = BlockStart(Block(children));
            for (int i = 0; i < children.Count; i++)
                Place(children[i], start + new Vector2(i % columns * (m_CellSize.x + m_Spacing.x), i / columns * (m_CellSize.y + m_Spacing.y)), m_CellSize);
        }
    }

    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }

        /// <summary>Sets the rect's size on each axis fitted to PreferredSize to what its layout group needs (called by the group).</summary>
        internal void Fit(Vector2 needed)
        {
            // Only PreferredSize acts, and only when a layout group on the same object calls Fit.
            // MinSize does nothing, and a fitter with no group never resizes. Unity instead sizes
            // from the object's own layout sizes, such as a Text's preferred size, in both modes.
            RectTransform rt = (RectTransform)transform;
            if (m_HorizontalFit == FitMode.PreferredSize && !Mathf.Approximately(rt.rect.width, needed.x)) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, needed.x);
            if (m_VerticalFit == FitMode.PreferredSize && !Mathf.Approximately(rt.rect.height, needed.y)) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, needed.y);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    [ExecuteInEditMode]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        [SerializeField] private int m_LayoutPriority = 1;

        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
        public virtual float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }
        public virtual float flexibleHeight { get => m_FlexibleHeight; set => m_FlexibleHeight = value; }
        public virtual int layoutPriority { get => m_LayoutPriority; set => m_LayoutPriority = value; }
    }

    /// <summary>Rebuilding lays out at once the layout groups of the sub-tree, the deepest first so each group sees its children's fitted sizes.</summary>
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            layoutRoot.ForceUpdateRectTransforms();
            LayOut(layoutRoot);
        }

        /// <summary>
        /// This rebuilds immediately, while Unity only marks the layout and rebuilds it at the next
        /// canvas update.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) => ForceRebuildLayoutImmediate(rect);

        static void LayOut(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) return;
            for (int i = 0; i < t.childCount; i++) LayOut(t.GetChild(i));
            LayoutGroup group = t.GetComponent<LayoutGroup>();
            if (group != null && group.enabled) group.Lay();
        }
    }

    /// <summary>Layout sizes of an object: the highest-priority ILayoutElement that gives a value (≥ 0).</summary>
    public static class LayoutUtility
    {
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null) return 0;
            float min = defaultValue;
            int maxPriority = int.MinValue;
            foreach (Component c in rect.GetComponents<Component>())
            {
                if (!(c is ILayoutElement e)) continue;
                if (c is Behaviour b && !(b.enabled && b.gameObject.activeInHierarchy)) continue;
                int priority = e.layoutPriority;
                if (priority < maxPriority) continue;
                float prop = property(e);
                if (prop < 0) continue;
                if (priority > maxPriority) { min = prop; maxPriority = priority; }
                else if (prop > min) min = prop;
            }
            return min;
        }

        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0);
        public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0));
        public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0);
        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0);
        public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0));
        public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0);
    }
}
