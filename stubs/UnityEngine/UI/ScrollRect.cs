// 替身：Unity 的 ScrollRect（stand-in for UnityEngine.UI.ScrollRect: content moved inside a viewport by drag, wheel and inertia）
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1.0f;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        /// <summary>
        /// Visibility and spacing are stored but never read here. Neither AutoHide mode hides a
        /// scrollbar or widens the viewport, as both do in Unity.
        /// </summary>
        [SerializeField] private ScrollbarVisibility m_HorizontalScrollbarVisibility;
        [SerializeField] private ScrollbarVisibility m_VerticalScrollbarVisibility;
        [SerializeField] private float m_HorizontalScrollbarSpacing;
        [SerializeField] private float m_VerticalScrollbarSpacing;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        [NonSerialized] private Vector2 m_PointerStartLocalCursor = Vector2.zero;
        [NonSerialized] protected Vector2 m_ContentStartPosition = Vector2.zero;
        [NonSerialized] private Vector2 m_Velocity;
        [NonSerialized] private bool m_Dragging;
        [NonSerialized] private bool m_Scrolling;
        [NonSerialized] private Vector2 m_PrevPosition = Vector2.zero;
        [NonSerialized] private bool m_HasPrev;
        // view and content bounds in the view's local space: min and max corners
        [NonSerialized] private Vector2 m_ViewMin, m_ViewMax, m_ContentMin, m_ContentMax;
        [NonSerialized] private Vector2 m_PrevViewMin, m_PrevViewMax, m_PrevContentMin, m_PrevContentMax;

        /// <summary>
        /// Only these settings have public properties in this stub. Movement type, deceleration
        /// rate, scroll sensitivity and the scrollbar settings, which Unity exposes, can be set
        /// only through serialized data.
        /// </summary>
        public RectTransform content { get => m_Content; set => m_Content = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_HorizontalScrollbar) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            if (m_VerticalScrollbar) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
        }

        protected override void OnDisable()
        {
            if (m_HorizontalScrollbar) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
            if (m_VerticalScrollbar) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            m_Dragging = false;
            m_Scrolling = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }

        public override bool IsActive() => base.IsActive() && m_Content != null;

        // ---- bounds ----
        protected void UpdateBounds()
        {
            RectTransform view = viewRect;
            if (view == null) return;
            Rect vr = view.rect;
            m_ViewMin = new Vector2(vr.xMin, vr.yMin);
            m_ViewMax = new Vector2(vr.xMax, vr.yMax);
            if (m_Content == null) { m_ContentMin = m_ContentMax = Vector2.zero; return; }

            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 c in corners)
            {
                Vector3 p = view.InverseTransformPoint(c);
                min = Vector2.Min(min, new Vector2(p.x, p.y));
                max = Vector2.Max(max, new Vector2(p.x, p.y));
            }
            // Content smaller than the view is treated as view-sized, placed by its pivot (Unity's AdjustBounds).
            Vector2 viewSize = m_ViewMax - m_ViewMin, size = max - min, center = (min + max) * 0.5f, pivot = m_Content.pivot;
            for (int i = 0; i < 2; i++)
            {
                float excess = viewSize[i] - size[i];
                if (excess > 0) { center[i] -= excess * (pivot[i] - 0.5f); size[i] = viewSize[i]; }
            }
            m_ContentMin = center - size * 0.5f;
            m_ContentMax = center + size * 0.5f;
        }

        Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted) return offset;
            Vector2 min = m_ContentMin + delta, max = m_ContentMax + delta;
            if (m_Horizontal)
            {
                float maxOffset = m_ViewMax.x - max.x, minOffset = m_ViewMin.x - min.x;
                if (minOffset < -0.001f) offset.x = minOffset;
                else if (maxOffset > 0.001f) offset.x = maxOffset;
            }
            if (m_Vertical)
            {
                float maxOffset = m_ViewMax.y - max.y, minOffset = m_ViewMin.y - min.y;
                if (maxOffset > 0.001f) offset.y = maxOffset;
                else if (minOffset < -0.001f) offset.y = minOffset;
            }
            return offset;
        }

        static float RubberDelta(float overStretching, float viewSize) =>
            (1 - (1 / ((Mathf.Abs(overStretching) * 0.55f / viewSize) + 1))) * viewSize * Mathf.Sign(overStretching);

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            if (position != m_Content.anchoredPosition)
            {
                m_Content.anchoredPosition = position;
                UpdateBounds();
            }
        }

        // ---- normalized position ----
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        float GetNormalizedPosition(int axis)
        {
            UpdateBounds();
            float contentSize = m_ContentMax[axis] - m_ContentMin[axis], viewSize = m_ViewMax[axis] - m_ViewMin[axis];
            if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize))
                return m_ViewMin[axis] > m_ContentMin[axis] ? 1 : 0;
            return (m_ViewMin[axis] - m_ContentMin[axis]) / (contentSize - viewSize);
        }

        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

        private void SetHorizontalNormalizedPosition(float value) => SetNormalizedPosition(value, 0);
        private void SetVerticalNormalizedPosition(float value) => SetNormalizedPosition(value, 1);

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            UpdateBounds();
            float hiddenLength = (m_ContentMax[axis] - m_ContentMin[axis]) - (m_ViewMax[axis] - m_ViewMin[axis]);
            float contentBoundsMinPosition = m_ViewMin[axis] - value * hiddenLength;
            Vector3 localPosition = m_Content.localPosition;
            float newLocalPosition = localPosition[axis] + contentBoundsMinPosition - m_ContentMin[axis];
            if (Mathf.Abs(localPosition[axis] - newLocalPosition) > 0.01f)
            {
                localPosition[axis] = newLocalPosition;
                m_Content.localPosition = localPosition;
                m_Velocity[axis] = 0;
                UpdateBounds();
            }
        }

        // ---- input ----
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            UpdateBounds();
            Vector2 delta = data.scrollDelta;
            delta.y *= -1;   // down is positive in scroll events, up is positive in UI space
            if (m_Vertical && !m_Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
                delta.x = 0;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
                delta.y = 0;
            }
            if (data.IsScrolling()) m_Scrolling = true;
            Vector2 position = m_Content.anchoredPosition + delta * m_ScrollSensitivity;
            if (m_MovementType == MovementType.Clamped) position += CalculateOffset(position - m_Content.anchoredPosition);
            SetContentAnchoredPosition(position);
            UpdateBounds();
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            UpdateBounds();
            m_PointerStartLocalCursor = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 localCursor)) return;
            UpdateBounds();
            Vector2 position = m_ContentStartPosition + (localCursor - m_PointerStartLocalCursor);
            Vector2 offset = CalculateOffset(position - m_Content.anchoredPosition);
            position += offset;
            if (m_MovementType == MovementType.Elastic)
            {
                if (offset.x != 0) position.x -= RubberDelta(offset.x, m_ViewMax.x - m_ViewMin.x);
                if (offset.y != 0) position.y -= RubberDelta(offset.y, m_ViewMax.y - m_ViewMin.y);
            }
            SetContentAnchoredPosition(position);
        }

        // ---- per frame: elastic return, inertia, value-changed notification ----
        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            UpdateBounds();
            float deltaTime = Time.unscaledDeltaTime;
            Vector2 offset = CalculateOffset(Vector2.zero);
            if (!m_Dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero) && deltaTime > 0)
            {
                Vector2 position = m_Content.anchoredPosition;
                for (int axis = 0; axis < 2; axis++)
                {
                    // The elastic return here is an exponential approach, not Unity's
                    // Mathf.SmoothDamp. With elasticity 0.1 and a 0.016 s frame, k = 1 − e^(−0.32)
                    // ≈ 0.27, so about 27% of the overshoot closes each frame. m_Scrolling is
                    // never read here, whereas Unity triples the smoothing time while the wheel is
                    // scrolling.
                    if (m_MovementType == MovementType.Elastic && offset[axis] != 0)
                    {
                        // critically damped return over about `elasticity` seconds
                        float k = 1f - Mathf.Exp(-deltaTime / Mathf.Max(m_Elasticity, 0.0001f) * 2f);
                        float target = position[axis] + offset[axis];
                        float moved = offset[axis] * k;
                        m_Velocity[axis] = moved / deltaTime;
                        position[axis] = Mathf.Abs(offset[axis] - moved) < 0.01f ? target : position[axis] + moved;
                        if (position[axis] == target) m_Velocity[axis] = 0;
                    }
                    else if (m_Inertia)
                    {
                        m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, deltaTime);
                        if (Mathf.Abs(m_Velocity[axis]) < 1) m_Velocity[axis] = 0;
                        position[axis] += m_Velocity[axis] * deltaTime;
                    }
                    else m_Velocity[axis] = 0;
                }
                if (m_MovementType == MovementType.Clamped)
                {
                    offset = CalculateOffset(position - m_Content.anchoredPosition);
                    position += offset;
                }
                SetContentAnchoredPosition(position);
            }

            if (m_Dragging && m_Inertia && m_HasPrev && deltaTime > 0)
            {
                Vector2 newVelocity = (m_Content.anchoredPosition - m_PrevPosition) / deltaTime;
                m_Velocity = Vector2.Lerp(m_Velocity, newVelocity, deltaTime * 10);
            }

            if (!m_HasPrev || m_ViewMin != m_PrevViewMin || m_ViewMax != m_PrevViewMax || m_ContentMin != m_PrevContentMin
                || m_ContentMax != m_PrevContentMax || m_Content.anchoredPosition != m_PrevPosition)
            {
                UpdateScrollbars(offset);
                // The first pass that records previous data updates the scrollbars without
                // invoking onValueChanged. Unity has no such guard and invokes on any change it
                // sees.
                if (m_HasPrev) m_OnValueChanged.Invoke(normalizedPosition);
                UpdatePrevData();
            }
            m_Scrolling = false;
        }

        void UpdatePrevData()
        {
            m_PrevPosition = m_Content.anchoredPosition;
            m_PrevViewMin = m_ViewMin; m_PrevViewMax = m_ViewMax;
            m_PrevContentMin = m_ContentMin; m_PrevContentMax = m_ContentMax;
            m_HasPrev = true;
        }

        void UpdateScrollbars(Vector2 offset)
        {
            if (m_HorizontalScrollbar)
            {
                float cs = m_ContentMax.x - m_ContentMin.x;
                m_HorizontalScrollbar.size = cs > 0 ? Mathf.Clamp01((m_ViewMax.x - m_ViewMin.x - Mathf.Abs(offset.x)) / cs) : 1;
                m_HorizontalScrollbar.value = horizontalNormalizedPosition;
            }
            if (m_VerticalScrollbar)
            {
                float cs = m_ContentMax.y - m_ContentMin.y;
                m_VerticalScrollbar.size = cs > 0 ? Mathf.Clamp01((m_ViewMax.y - m_ViewMin.y - Mathf.Abs(offset.y)) / cs) : 1;
                m_VerticalScrollbar.value = verticalNormalizedPosition;
            }
        }
    }
}
