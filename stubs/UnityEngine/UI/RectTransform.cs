// 替身：Unity 的 RectTransform 与 RectTransformUtility（stand-in for UnityEngine.RectTransform / RectTransformUtility）
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A Transform with a rectangle. The stored truth is anchors, anchoredPosition, sizeDelta and pivot;
    /// localPosition.xy is kept at (anchor reference point + anchoredPosition). If someone moves the Transform
    /// directly (localPosition/position), the next access re-derives anchoredPosition from it, as Unity does.
    /// </summary>
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchoredPosition = Vector2.zero;
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [NonSerialized] bool m_Synced;
        [NonSerialized] float m_LastX, m_LastY;

        public RectTransform() { }

        // ---- keeping localPosition and anchoredPosition consistent ----
        static Rect ParentRectOf(Transform t)
        {
            RectTransform p = t.parent as RectTransform;
            return p != null ? p.rect : new Rect(0, 0, 0, 0);
        }

        Vector2 AnchorReference()
        {
            Rect pr = ParentRectOf(this);
            return new Vector2(pr.x + pr.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                               pr.y + pr.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
        }

        /// <summary>Brings this rect up to date: a direct move of the Transform wins, otherwise the anchored values.</summary>
        internal void Sync()
        {
            DriveByCanvas();
            Vector2 reference = AnchorReference();
            Vector3 lp = localPosition;
            if (!m_Synced || lp.x != m_LastX || lp.y != m_LastY)
                m_AnchoredPosition = new Vector2(lp.x - reference.x, lp.y - reference.y);
            else
            {
                float x = reference.x + m_AnchoredPosition.x, y = reference.y + m_AnchoredPosition.y;
                if (x != lp.x || y != lp.y) { lp.x = x; lp.y = y; localPosition = lp; lp = localPosition; }
            }
            m_LastX = lp.x; m_LastY = lp.y; m_Synced = true;
        }

        /// <summary>Syncs this rect and every RectTransform below it (parents first).</summary>
        internal void SyncTree()
        {
            Sync();
            for (int i = 0; i < childCount; i++)
                if (GetChild(i) is RectTransform c) c.SyncTree();
        }

        void Change(Action set)
        {
            SyncTree();
            set();
            SyncTree();
        }

        /// <summary>A root screen-space canvas is sized to the screen and placed by the canvas, as in Unity.</summary>
        void DriveByCanvas()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            float sf = canvas.scaleFactor;
            if (sf <= 0f) sf = 0.0001f;
            Vector2 size = new Vector2(Screen.width / sf, Screen.height / sf);
            m_AnchorMin = Vector2.zero; m_AnchorMax = Vector2.zero; m_SizeDelta = size;
            Camera cam = canvas.worldCamera;
            Vector3 pos; Quaternion rot; float scale;
            if (canvas.renderMode == RenderMode.ScreenSpaceCamera && cam != null)
            {
                float d = canvas.planeDistance;
                Transform ct = cam.transform;
                pos = ct.position + ct.forward * d;
                rot = ct.rotation;
                scale = 2f * d * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Max(size.y, 0.0001f);
                pos += rot * new Vector3((m_Pivot.x - 0.5f) * size.x * scale, (m_Pivot.y - 0.5f) * size.y * scale, 0);
            }
            else
            {
                pos = new Vector3(m_Pivot.x * Screen.width, m_Pivot.y * Screen.height, 0f);
                rot = Quaternion.identity;
                scale = sf;
            }
            if (position != pos) position = pos;
            if (rotation != rot) rotation = rot;
            Vector3 ps = parent != null ? parent.lossyScale : Vector3.one;
            Vector3 ls = new Vector3(ps.x != 0 ? scale / ps.x : scale, ps.y != 0 ? scale / ps.y : scale, ps.z != 0 ? scale / ps.z : scale);
            if (localScale != ls) localScale = ls;
        }

        // ---- properties ----
        public Vector2 anchorMin { get { Sync(); return m_AnchorMin; } set { Change(() => m_AnchorMin = value); } }
        public Vector2 anchorMax { get { Sync(); return m_AnchorMax; } set { Change(() => m_AnchorMax = value); } }
        public Vector2 pivot { get { Sync(); return m_Pivot; } set { Change(() => m_Pivot = value); } }
        public Vector2 sizeDelta { get { Sync(); return m_SizeDelta; } set { Change(() => m_SizeDelta = value); } }
        public Vector2 anchoredPosition { get { Sync(); return m_AnchoredPosition; } set { Change(() => m_AnchoredPosition = value); } }

        public Vector3 anchoredPosition3D
        {
            get { Sync(); return new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, localPosition.z); }
            set
            {
                anchoredPosition = new Vector2(value.x, value.y);
                Vector3 lp = localPosition; lp.z = value.z; localPosition = lp;
            }
        }

        public Vector2 offsetMin
        {
            get { Sync(); return m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set
            {
                Change(() =>
                {
                    Vector2 offset = value - (m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot));
                    m_SizeDelta -= offset;
                    m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
                });
            }
        }

        public Vector2 offsetMax
        {
            get { Sync(); return m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                Change(() =>
                {
                    Vector2 offset = value - (m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot));
                    m_SizeDelta += offset;
                    m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
                });
            }
        }

        /// <summary>The rectangle in local space: parent size times the anchor spread, plus sizeDelta, placed by the pivot.</summary>
        public Rect rect
        {
            get
            {
                DriveByCanvas();
                Rect pr = ParentRectOf(this);
                float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Change(() =>
            {
                Rect pr = ParentRectOf(this);
                float parentSize = i == 0 ? pr.width : pr.height;
                m_SizeDelta[i] = size - parentSize * (m_AnchorMax[i] - m_AnchorMin[i]);
            });
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Sync();
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            SyncAncestors();
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        /// <summary>Parents' positions depend on their own parents' rects: bring the whole chain up to date, top first.</summary>
        internal void SyncAncestors()
        {
            var chain = new List<RectTransform>();
            for (Transform t = this; t != null; t = t.parent)
                if (t is RectTransform r) chain.Add(r);
            for (int i = chain.Count - 1; i >= 0; i--) chain[i].Sync();
        }

        public void ForceUpdateRectTransforms()
        {
            SyncAncestors();
            SyncTree();
        }
    }

    /// <summary>Screen/rect conversions. A null camera means screen-space overlay: world space is screen pixels.</summary>
    public sealed class RectTransformUtility
    {
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0));
            return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null) return false;
            rect.SyncAncestors();
            Ray ray = ScreenPointToRay(cam, screenPoint);
            Vector3 normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float dist = Vector3.Dot(rect.position - ray.origin, normal) / denom;
            if (dist < 0) return false;
            worldPoint = ray.GetPoint(dist);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local)) return false;
            Rect r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }
    }
}
