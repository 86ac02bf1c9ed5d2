// 替身：Unity 的 Slider 与 Scrollbar（stand-in for UnityEngine.UI.Slider / Scrollbar）
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Helpers shared by Slider and Scrollbar: placing a rect along one axis of its parent by anchors.</summary>
    static class AxisRects
    {
        public static void SetAnchors(RectTransform rt, int axis, float min, float max)
        {
            if (rt == null) return;
            Vector2 aMin = Vector2.zero, aMax = Vector2.one;
            aMin[axis] = min; aMax[axis] = max;
            rt.anchorMin = aMin;
            rt.anchorMax = aMax;
        }

        /// <summary>Where a screen point falls along the axis of a rect, 0..1 (unclamped), or null if off the plane.</summary>
        public static float? Fraction(RectTransform rt, int axis, Vector2 screen, Camera cam)
        {
            if (rt == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screen, cam, out Vector2 local)) return null;
            Rect r = rt.rect;
            float size = axis == 0 ? r.width : r.height;
            if (size <= 0) return null;
            return ((axis == 0 ? local.x - r.x : local.y - r.y)) / size;
        }
    }

    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private RectTransform m_FillRect;
        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue = 0;
        [SerializeField] private float m_MaxValue = 1;
        [SerializeField] private bool m_WholeNumbers = false;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get => m_Direction; set { m_Direction = value; UpdateVisuals(); } }
        public float minValue { get => m_MinValue; set { if (m_MinValue != value) { m_MinValue = value; Set(m_Value); UpdateVisuals(); } } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue != value) { m_MaxValue = value; Set(m_Value); UpdateVisuals(); } } }
        public bool wholeNumbers { get => m_WholeNumbers; set { if (m_WholeNumbers != value) { m_WholeNumbers = value; Set(m_Value); UpdateVisuals(); } } }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public virtual float value { get => wholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0 : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }

        int axis => (m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft) ? 0 : 1;
        bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
            UpdateVisuals();
        }

        float ClampValue(float input)
        {
            float newValue = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) newValue = Mathf.Round(newValue);
            return newValue;
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(newValue);
        }

        /// <summary>The fill stretches from the start to the value; the handle sits at the value (by anchors).</summary>
        void UpdateVisuals()
        {
            float nv = normalizedValue;
            if (m_FillRect != null)
            {
                Image fillImage = m_FillRect.GetComponent<Image>();
                if (fillImage != null && fillImage.type == Image.Type.Filled) { fillImage.fillAmount = nv; AxisRects.SetAnchors(m_FillRect, axis, 0, 1); }
                else if (reverseValue) AxisRects.SetAnchors(m_FillRect, axis, 1 - nv, 1);
                else AxisRects.SetAnchors(m_FillRect, axis, 0, nv);
            }
            if (m_HandleRect != null)
            {
                float p = reverseValue ? 1 - nv : nv;
                AxisRects.SetAnchors(m_HandleRect, axis, p, p);
            }
        }

        void UpdateDrag(PointerEventData eventData, Camera cam)
        {
            RectTransform clickRect = (m_HandleRect != null ? m_HandleRect.parent : m_FillRect != null ? m_FillRect.parent : null) as RectTransform;
            float? f = AxisRects.Fraction(clickRect, axis, eventData.position, cam);
            if (f == null) return;
            float val = Mathf.Clamp01(f.Value);
            normalizedValue = reverseValue ? 1f - val : val;
        }

        bool MayDrag(PointerEventData eventData) => IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            // Any press jumps the value to the pointer here, even a press on the handle. Unity's
            // Slider records the grab offset when the press lands on the handle and only jumps for
            // presses elsewhere, and its drag subtracts that offset.
            UpdateDrag(eventData, eventData.pressEventCamera);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            UpdateDrag(eventData, eventData.pressEventCamera);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }

        /// <summary>
        /// includeRectLayouts is ignored here, whereas Unity also flips the fill and handle rect
        /// layouts when it is true.
        /// </summary>
        public void SetDirection(Direction direction, bool includeRectLayouts) { this.direction = direction; }
    }

    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [Range(0f, 1f)] [SerializeField] private float m_Value;
        [Range(0f, 1f)] [SerializeField] private float m_Size = 0.2f;
        [Range(0, 11)] [SerializeField] private int m_NumberOfSteps = 0;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get => m_Direction; set { m_Direction = value; UpdateVisuals(); } }
        public float size { get => m_Size; set { m_Size = Mathf.Clamp01(value); UpdateVisuals(); } }
        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public float value
        {
            get
            {
                float val = m_Value;
                if (m_NumberOfSteps > 1) val = Mathf.Round(val * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                return val;
            }
            set => Set(value);
        }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        int axis => (m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft) ? 0 : 1;
        bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        protected override void OnEnable() { base.OnEnable(); Set(m_Value, false); UpdateVisuals(); }

        void Set(float input, bool sendCallback = true)
        {
            float currentValue = value;
            m_Value = Mathf.Clamp01(input);
            if (currentValue == value) return;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(value);
        }

        /// <summary>The handle covers `size` of the track, moved by the value.</summary>
        void UpdateVisuals()
        {
            if (m_HandleRect == null) return;
            float movement = Mathf.Clamp01(value) * (1 - size);
            if (reverseValue) AxisRects.SetAnchors(m_HandleRect, axis, 1 - movement - size, 1 - movement);
            else AxisRects.SetAnchors(m_HandleRect, axis, movement, movement + size);
        }

        bool MayDrag(PointerEventData eventData) => IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;

        /// <summary>
        /// This is empty here, so a drag puts the handle's centre under the pointer (see OnDrag).
        /// Unity's Scrollbar records the pointer's offset inside the handle at this point and keeps
        /// it while dragging. Unity also pages the value toward a press on the track, which this
        /// stub does not do.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData) || m_HandleRect == null) return;
            RectTransform container = m_HandleRect.parent as RectTransform;
            float? f = AxisRects.Fraction(container, axis, eventData.position, eventData.pressEventCamera);
            if (f == null) return;
            float remaining = 1 - size;
            if (remaining <= 0) return;
            float v = Mathf.Clamp01((f.Value - size * 0.5f) / remaining);
            value = reverseValue ? 1 - v : v;
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }

        /// <summary>
        /// As in Slider.SetDirection, includeRectLayouts is ignored here, whereas Unity flips the
        /// handle layout when it is true.
        /// </summary>
        public void SetDirection(Direction direction, bool includeRectLayouts) { this.direction = direction; }
    }
}
