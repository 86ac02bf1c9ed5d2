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
    /// Places its active children (not ignoring layout) within its rect less padding, as Unity does: children are
    /// anchored top-left and given anchoredPosition (and sizeDelta where the group controls their size). Layout
    /// inputs (min/preferred/flexible) are worked out when asked. Rebuilt from the layout root at the end of each
    /// frame (Unity rebuilds dirty layouts before rendering) and by LayoutRebuilder.ForceRebuildLayoutImmediate.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        protected RectTransform rectTransform => transform as RectTransform;

        /// <summary>The children laid out: active, and no enabled ILayoutIgnorer with ignoreLayout.</summary>
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    if (!(transform.GetChild(i) is RectTransform rect) || !rect.gameObject.activeInHierarchy) continue;
                    bool ignore = false;
                    foreach (Component c in rect.GetComponents<Component>())
                        if (c is ILayoutIgnorer ig && (!(c is Behaviour b) || b.enabled) && ig.ignoreLayout) ignore = true;
                    if (!ignore) list.Add(rect);
                }
                return list;
            }
        }

        /// <summary>Layout input along an axis (0 horizontal, 1 vertical): x min, y preferred, z flexible.</summary>
        protected abstract Vector3 LayoutInput(int axis);

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => LayoutInput(0).x;
        public virtual float preferredWidth => LayoutInput(0).y;
        public virtual float flexibleWidth => LayoutInput(0).z;
        public virtual float minHeight => LayoutInput(1).x;
        public virtual float preferredHeight => LayoutInput(1).y;
        public virtual float flexibleHeight => LayoutInput(1).z;
        public virtual int layoutPriority => 0;
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
        protected void SetDirty() { }

        protected virtual void LateUpdate() => LayoutRebuilder.RebuildFromRoot(rectTransform);

        protected float GetAlignmentOnAxis(int axis) => axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;

        /// <summary>Where children needing requiredSpaceWithoutPadding start along the axis, by the child alignment.</summary>
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float surplusSpace = rectTransform.rect.size[axis] - requiredSpace;
            return (axis == 0 ? padding.left : padding.top) + surplusSpace * GetAlignmentOnAxis(axis);
        }

        /// <summary>Anchors the child top-left and places it pos from the left/top edge; size &lt; 0 keeps its size.
        /// Values already right are not written again.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size = -1, float scaleFactor = 1f)
        {
            if (rect.anchorMin != Vector2.up) rect.anchorMin = Vector2.up;
            if (rect.anchorMax != Vector2.up) rect.anchorMax = Vector2.up;
            Vector2 sizeDelta = rect.sizeDelta;
            if (size < 0) size = sizeDelta[axis];
            else if (sizeDelta[axis] != size) { sizeDelta[axis] = size; rect.sizeDelta = sizeDelta; }
            Vector2 anchoredPosition = rect.anchoredPosition;
            float p = axis == 0 ? pos + size * rect.pivot[axis] * scaleFactor : -pos - size * (1f - rect.pivot[axis]) * scaleFactor;
            if (anchoredPosition[axis] != p) { anchoredPosition[axis] = p; rect.anchoredPosition = anchoredPosition; }
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth;
        [SerializeField] protected bool m_ChildScaleHeight;
        [SerializeField] protected bool m_ReverseArrangement;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }

        void GetChildSizes(RectTransform child, int axis, bool controlSize, bool childForceExpand, out float min, out float preferred, out float flexible)
        {
            if (!controlSize) { min = child.sizeDelta[axis]; preferred = min; flexible = 0; }
            else if (axis == 0) { min = LayoutUtility.GetMinWidth(child); preferred = LayoutUtility.GetPreferredWidth(child); flexible = LayoutUtility.GetFlexibleWidth(child); }
            else { min = LayoutUtility.GetMinHeight(child); preferred = LayoutUtility.GetPreferredHeight(child); flexible = LayoutUtility.GetFlexibleHeight(child); }
            if (childForceExpand) flexible = Mathf.Max(flexible, 1);
        }

        /// <summary>Totals over the children along the axis: summed along the group's direction, the largest across it.</summary>
        protected Vector3 CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool useScale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            bool childForceExpandSize = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float totalMin = combinedPadding, totalPreferred = combinedPadding, totalFlexible = 0;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            List<RectTransform> children = rectChildren;
            foreach (RectTransform child in children)
            {
                GetChildSizes(child, axis, controlSize, childForceExpandSize, out float min, out float preferred, out float flexible);
                if (useScale) { float scaleFactor = child.localScale[axis]; min *= scaleFactor; preferred *= scaleFactor; flexible *= scaleFactor; }
                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else { totalMin += min + spacing; totalPreferred += preferred + spacing; totalFlexible += flexible; }
            }
            if (!alongOtherAxis && children.Count > 0) { totalMin -= spacing; totalPreferred -= spacing; }
            return new Vector3(totalMin, Mathf.Max(totalMin, totalPreferred), totalFlexible);
        }

        /// <summary>Places the children along the axis: one after another along the group's direction, each aligned across it.</summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = rectTransform.rect.size[axis];
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool useScale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            bool childForceExpandSize = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float alignmentOnAxis = GetAlignmentOnAxis(axis);
            List<RectTransform> children = rectChildren;
            if (m_ReverseArrangement) children.Reverse();
            if (isVertical ^ (axis == 1))
            {
                float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
                foreach (RectTransform child in children)
                {
                    GetChildSizes(child, axis, controlSize, childForceExpandSize, out float min, out float preferred, out float flexible);
                    float scaleFactor = useScale ? child.localScale[axis] : 1f;
                    float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred);
                    float startOffset = GetStartOffset(axis, requiredSpace * scaleFactor);
                    if (controlSize) SetChildAlongAxis(child, axis, startOffset, requiredSpace, scaleFactor);
                    else SetChildAlongAxis(child, axis, startOffset + (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis, -1, scaleFactor);
                }
                return;
            }
            float pos = axis == 0 ? padding.left : padding.top;
            float itemFlexibleMultiplier = 0;
            Vector3 total = CalcAlongAxis(axis, isVertical);
            float surplusSpace = size - total.y;
            if (surplusSpace > 0)
            {
                if (total.z == 0) pos = GetStartOffset(axis, total.y - (axis == 0 ? padding.horizontal : padding.vertical));
                else if (total.z > 0) itemFlexibleMultiplier = surplusSpace / total.z;
            }
            float minMaxLerp = total.x != total.y ? Mathf.Clamp01((size - total.x) / (total.y - total.x)) : 0;
            foreach (RectTransform child in children)
            {
                GetChildSizes(child, axis, controlSize, childForceExpandSize, out float min, out float preferred, out float flexible);
                float scaleFactor = useScale ? child.localScale[axis] : 1f;
                float childSize = Mathf.Lerp(min, preferred, minMaxLerp) + flexible * itemFlexibleMultiplier;
                if (controlSize) SetChildAlongAxis(child, axis, pos, childSize, scaleFactor);
                else SetChildAlongAxis(child, axis, pos + (childSize - child.sizeDelta[axis]) * alignmentOnAxis, -1, scaleFactor);
                pos += childSize * scaleFactor + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override Vector3 LayoutInput(int axis) => CalcAlongAxis(axis, false);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override Vector3 LayoutInput(int axis) => CalcAlongAxis(axis, true);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }

    /// <summary>Cells of cellSize in rows or columns from the start corner; the constraint fixes the column or row count.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }

        /// <summary>Cells that fit along the axis in the group's rect (at least one).</summary>
        int FitCount(int axis) => m_CellSize[axis] + m_Spacing[axis] <= 0 ? int.MaxValue
            : Mathf.Max(1, Mathf.FloorToInt((rectTransform.rect.size[axis] - (axis == 0 ? padding.horizontal : padding.vertical) + m_Spacing[axis] + 0.001f) / (m_CellSize[axis] + m_Spacing[axis])));

        protected override Vector3 LayoutInput(int axis)
        {
            int count = rectChildren.Count, min, preferred;
            if (axis == 0)
            {
                if (m_Constraint == Constraint.FixedColumnCount) min = preferred = m_ConstraintCount;
                else if (m_Constraint == Constraint.FixedRowCount) min = preferred = Mathf.CeilToInt(count / (float)m_ConstraintCount - 0.001f);
                else { min = 1; preferred = Mathf.CeilToInt(Mathf.Sqrt(count)); }
            }
            else if (m_Constraint == Constraint.FixedColumnCount) min = preferred = Mathf.CeilToInt(count / (float)m_ConstraintCount - 0.001f);
            else if (m_Constraint == Constraint.FixedRowCount) min = preferred = m_ConstraintCount;
            else min = preferred = Mathf.CeilToInt(count / (float)FitCount(0));
            float pad = axis == 0 ? padding.horizontal : padding.vertical, step = m_CellSize[axis] + m_Spacing[axis];
            return new Vector3(pad + step * min - m_Spacing[axis], pad + step * preferred - m_Spacing[axis], -1);
        }

        public override void SetLayoutHorizontal()
        {
            foreach (RectTransform rect in rectChildren)
            {
                if (rect.anchorMin != Vector2.up) rect.anchorMin = Vector2.up;
                if (rect.anchorMax != Vector2.up) rect.anchorMax = Vector2.up;
                if (rect.sizeDelta != m_CellSize) rect.sizeDelta = m_CellSize;
            }
        }

        public override void SetLayoutVertical()
        {
            List<RectTransform> children = rectChildren;
            int count = children.Count, cellCountX = 1, cellCountY = 1;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                cellCountX = m_ConstraintCount;
                if (count > cellCountX) cellCountY = count / cellCountX + (count % cellCountX > 0 ? 1 : 0);
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                cellCountY = m_ConstraintCount;
                if (count > cellCountY) cellCountX = count / cellCountY + (count % cellCountY > 0 ? 1 : 0);
            }
            else { cellCountX = FitCount(0); cellCountY = FitCount(1); }
            int cornerX = (int)m_StartCorner % 2, cornerY = (int)m_StartCorner / 2;
            int cellsPerMainAxis, actualCellCountX, actualCellCountY;
            if (m_StartAxis == Axis.Horizontal)
            {
                cellsPerMainAxis = cellCountX;
                actualCellCountX = Mathf.Clamp(cellCountX, 1, count);
                actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(count / (float)cellsPerMainAxis));
            }
            else
            {
                cellsPerMainAxis = cellCountY;
                actualCellCountY = Mathf.Clamp(cellCountY, 1, count);
                actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(count / (float)cellsPerMainAxis));
            }
            Vector2 requiredSpace = new Vector2(actualCellCountX * m_CellSize.x + (actualCellCountX - 1) * m_Spacing.x,
                                                actualCellCountY * m_CellSize.y + (actualCellCountY - 1) * m_Spacing.y);
            Vector2 startOffset = new Vector2(GetStartOffset(0, requiredSpace.x), GetStartOffset(1, requiredSpace.y));
            for (int i = 0; i < count; i++)
            {
                int positionX = m_StartAxis == Axis.Horizontal ? i % cellsPerMainAxis : i / cellsPerMainAxis;
                int positionY = m_StartAxis == Axis.Horizontal ? i / cellsPerMainAxis : i % cellsPerMainAxis;
                if (cornerX == 1) positionX = actualCellCountX - 1 - positionX;
                if (cornerY == 1) positionY = actualCellCountY - 1 - positionY;
                SetChildAlongAxis(children[i], 0, startOffset.x + (m_CellSize[0] + m_Spacing[0]) * positionX, m_CellSize[0]);
                SetChildAlongAxis(children[i], 1, startOffset.y + (m_CellSize[1] + m_Spacing[1]) * positionY, m_CellSize[1]);
            }
        }
    }

    /// <summary>Sizes its own rect to its layout's min or preferred size, per axis.</summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public virtual void SetLayoutHorizontal() => HandleSelfFittingAlongAxis(0);
        public virtual void SetLayoutVertical() => HandleSelfFittingAlongAxis(1);

        void HandleSelfFittingAlongAxis(int axis)
        {
            FitMode fitting = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            if (fitting == FitMode.Unconstrained) return;
            RectTransform rt = transform as RectTransform;
            float size = fitting == FitMode.MinSize ? (axis == 0 ? LayoutUtility.GetMinWidth(rt) : LayoutUtility.GetMinHeight(rt))
                : (axis == 0 ? LayoutUtility.GetPreferredWidth(rt) : LayoutUtility.GetPreferredHeight(rt));
            if (rt.rect.size[axis] != size) rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }

        // With a layout group on the same object, the group's rebuild covers this one
        protected virtual void LateUpdate()
        {
            if (GetComponent<LayoutGroup>() == null) LayoutRebuilder.RebuildFromRoot(transform as RectTransform);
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

    /// <summary>
    /// Rebuilds a layout as Unity does: every horizontal pass, then every vertical pass, each top-down (self-fitters
    /// before groups on one object), going into children only through objects that have layout controllers.
    /// Marked layouts are rebuilt by their groups at the end of the frame.
    /// </summary>
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            layoutRoot.ForceUpdateRectTransforms();
            Rebuild(layoutRoot);
        }

        static void Rebuild(RectTransform layoutRoot)
        {
            PerformLayoutControl(layoutRoot, c => c.SetLayoutHorizontal());
            PerformLayoutControl(layoutRoot, c => c.SetLayoutVertical());
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect != null) rect.ForceUpdateRectTransforms();
        }

        /// <summary>Rebuilds from rect unless its parent's layout group lays it out (then that rebuild reaches it).</summary>
        internal static void RebuildFromRoot(RectTransform rect)
        {
            if (!(rect.parent is RectTransform parent) || Controllers(parent).Find(c => c is ILayoutGroup) == null)
                Rebuild(rect);
        }

        static List<ILayoutController> Controllers(RectTransform rect)
        {
            var list = new List<ILayoutController>();
            foreach (Component c in rect.GetComponents<Component>())
                if (c is ILayoutController lc && (!(c is Behaviour b) || (b.enabled && b.gameObject.activeInHierarchy))) list.Add(lc);
            return list;
        }

        static void PerformLayoutControl(RectTransform rect, Action<ILayoutController> action)
        {
            if (rect == null) return;
            List<ILayoutController> controllers = Controllers(rect);
            if (controllers.Count == 0) return;
            foreach (ILayoutController c in controllers) if (c is ILayoutSelfController) action(c);
            foreach (ILayoutController c in controllers) if (!(c is ILayoutSelfController)) action(c);
            for (int i = 0; i < rect.childCount; i++) PerformLayoutControl(rect.GetChild(i) as RectTransform, action);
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
