// 替身：HTC VIU 的 3D 指针射线、事件数据与输入模块（stand-in for HTC.UnityPlugin.Pointer3D: Pointer3DRaycaster, Pointer3DEventData, Pointer3DInputModule, CanvasRaycastTarget）
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HTC.UnityPlugin.Pointer3D
{
    /// <summary>A ray from this transform along its forward axis that hits world-space canvases (those with a
    /// <see cref="CanvasRaycastTarget"/>) and colliders. Its button event data are driven by
    /// <see cref="Pointer3DInputModule"/>; it is not one of the EventSystem's own raycasters.</summary>
    public class Pointer3DRaycaster : BaseRaycaster
    {
        public float farDistance = 20f;
        public int raycastMask = -1;
        /// <summary>World distance the hit point must move while pressed before a drag begins.</summary>
        public float dragThreshold = 0.02f;

        protected List<Pointer3DEventData> buttonEventDataList = new List<Pointer3DEventData>();
        internal List<Pointer3DEventData> ButtonEventDataList => buttonEventDataList;

        public override Camera eventCamera => GetComponent<Camera>();

        protected override void Start() { base.Start(); }

        // Registers with Pointer3DInputModule only (base.OnEnable is deliberately not called): the EventSystem's own
        // raycast (mouse, IsPointerOverGameObject) must not see a ray that follows this transform.
        protected override void OnEnable() => Pointer3DInputModule.AddRaycaster(this);

        protected override void OnDisable() => Pointer3DInputModule.RemoveRaycaster(this);

        /// <summary>Scroll of the device driving this ray (none by default).</summary>
        public virtual Vector2 GetScrollDelta() => new Vector2(0f, 0f);

        /// <summary>
        /// This stub casts one straight ray by itself, against registered canvases and the nearest
        /// physics collider. In the VIU plugin, the raycaster passes the casting to the
        /// raycast-method components attached to it.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Vector3 origin = transform.position, dir = transform.forward;
            var found = new List<RaycastResult>();
            int order = 0;
            foreach (var target in CanvasRaycastTarget.targets.ToArray())
            {
                if (target == null || !target.enabled || !target.gameObject.activeInHierarchy) continue;
                Canvas canvas = target.canvas;
                if (canvas == null) continue;
                foreach (var g in canvas.GetComponentsInChildren<Graphic>())
                {
                    order++;
                    if (!g.enabled || !g.raycastTarget || Blocked(g.transform)) continue;
                    RectTransform rt = g.rectTransform;
                    Vector3 n = rt.forward;
                    float denom = Vector3.Dot(dir, n);
                    if (Mathf.Abs(denom) < 1e-6f || (target.ignoreReversedGraphics && denom <= 0f)) continue;
                    float dist = Vector3.Dot(rt.position - origin, n) / denom;
                    if (dist < 0f || dist > farDistance) continue;
                    Vector3 p = origin + dir * dist;
                    Vector3 local = rt.InverseTransformPoint(p);
                    if (!rt.rect.Contains(new Vector2(local.x, local.y))) continue;
                    found.Add(new RaycastResult
                    {
                        gameObject = g.gameObject, module = this, distance = dist, worldPosition = p,
                        worldNormal = -n, depth = order, screenPosition = ScreenPoint(p)
                    });
                }
            }
            if (Physics.Raycast(new Ray(origin, dir), out RaycastHit hit, farDistance, raycastMask))
                found.Add(new RaycastResult
                {
                    gameObject = hit.collider.gameObject, module = this, distance = hit.distance,
                    worldPosition = hit.point, worldNormal = hit.normal, depth = 0, screenPosition = ScreenPoint(hit.point)
                });
            // Nearest first; on one plane the graphic drawn last (deepest in the hierarchy order) is on top.
            found.Sort((a, b) => a.distance != b.distance ? a.distance.CompareTo(b.distance) : b.depth.CompareTo(a.depth));
            for (int i = 0; i < found.Count; i++)
            {
                var r = found[i];
                r.index = resultAppendList.Count;
                resultAppendList.Add(r);
            }
        }

        Vector2 ScreenPoint(Vector3 world)
        {
            Camera cam = eventCamera;
            if (cam == null) return new Vector2(0f, 0f);
            Vector3 s = cam.WorldToScreenPoint(world);
            return new Vector2(s.x, s.y);
        }

        static bool Blocked(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var cg = t.GetComponent<CanvasGroup>();
                if (cg == null) continue;
                if (!cg.blocksRaycasts) return true;
                if (cg.ignoreParentGroups) return false;
            }
            return false;
        }
    }

    /// <summary>Pointer event data of one button of a 3D pointer; the subclass tells the button state.</summary>
    public abstract class Pointer3DEventData : PointerEventData
    {
        public Pointer3DRaycaster raycaster { get; private set; }
        public Vector3 position3D;
        public Quaternion rotation;
        public Vector3 pressPosition3D;
        public float pressDistance;
        public GameObject pressEnter;
        internal GameObject lastPressed;

        protected Pointer3DEventData(Pointer3DRaycaster ownerRaycaster, EventSystem eventSystem) : base(eventSystem)
        {
            raycaster = ownerRaycaster;
        }

        public abstract bool GetPress();
        public abstract bool GetPressDown();
        public abstract bool GetPressUp();
    }

    /// <summary>Drives every enabled <see cref="Pointer3DRaycaster"/> once per frame (after Update): raycast,
    /// hover enter/exit, press, click, drag and scroll through ExecuteEvents.</summary>
    public static class Pointer3DInputModule
    {
        /// <summary>
        /// Here the module is a static class called from the host's frame update. In the VIU plugin
        /// it is an input module component that the EventSystem runs.
        /// </summary>
        const float ClickInterval = 0.3f;
        static readonly List<Pointer3DRaycaster> raycasters = new List<Pointer3DRaycaster>();
        static readonly List<RaycastResult> results = new List<RaycastResult>();

        /// <summary>Hierarchy path of an object, e.g. "Root/Child/Leaf".</summary>
        public static string PrintGOPath(GameObject go)
        {
            if (go == null) return string.Empty;
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
            return path;
        }

        internal static void AddRaycaster(Pointer3DRaycaster r)
        {
            if (!raycasters.Contains(r)) raycasters.Add(r);
            StandIn.Engine.frameUpdate -= Process;
            StandIn.Engine.frameUpdate += Process;
        }

        internal static void RemoveRaycaster(Pointer3DRaycaster r)
        {
            raycasters.Remove(r);
            foreach (var ed in r.ButtonEventDataList)
            {
                if (ed == null) continue;
                Hover(ed, null);
                if (ed.pointerPress != null) ExecuteEvents.Execute(ed.pointerPress, ed, ExecuteEvents.pointerUpHandler);
                if (ed.dragging && ed.pointerDrag != null) ExecuteEvents.Execute(ed.pointerDrag, ed, ExecuteEvents.endDragHandler);
                ed.eligibleForClick = false; ed.dragging = false;
                ed.pointerPress = null; ed.rawPointerPress = null; ed.pointerDrag = null; ed.pressEnter = null;
            }
        }

        static void Process()
        {
            foreach (var r in raycasters.ToArray())
            {
                if (r == null) { raycasters.Remove(r); continue; }
                if (r.enabled && r.gameObject.activeInHierarchy) Process(r);
            }
        }

        static void Process(Pointer3DRaycaster r)
        {
            var list = r.ButtonEventDataList;
            if (list.Count == 0 || list[0] == null) return;
            results.Clear();
            r.Raycast(list[0], results);
            RaycastResult first = results.Count > 0 ? results[0] : default(RaycastResult);
            GameObject hitGo = results.Count > 0 ? first.gameObject : null;
            for (int i = 0; i < list.Count; i++)
            {
                var ed = list[i];
                if (ed == null) continue;
                Vector2 old = ed.position;
                ed.pointerCurrentRaycast = first;
                ed.position = first.screenPosition;
                ed.delta = new Vector2(ed.position.x - old.x, ed.position.y - old.y);
                ed.position3D = r.transform.position;
                ed.rotation = r.transform.rotation;
                if (i == 0) Hover(ed, hitGo);
                Press(ed, hitGo, first);
                Drag(ed, r, hitGo, first);
            }
            Vector2 scroll = r.GetScrollDelta();
            if (hitGo != null && (scroll.x != 0f || scroll.y != 0f))
            {
                list[0].scrollDelta = scroll;
                ExecuteEvents.ExecuteHierarchy(hitGo, list[0], ExecuteEvents.scrollHandler);
            }
        }

        /// <summary>Exit from the old object's chain and enter into the new one's, up to their common parent.</summary>
        static void Hover(PointerEventData ed, GameObject enter)
        {
            GameObject old = ed.pointerEnter;
            if (old == enter) return;
            Transform common = null;
            if (old != null && enter != null)
                for (Transform t = old.transform; t != null && common == null; t = t.parent)
                    for (Transform u = enter.transform; u != null; u = u.parent)
                        if (u == t) { common = t; break; }
            if (old != null)
                for (Transform t = old.transform; t != null && t != common; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, ed, ExecuteEvents.pointerExitHandler);
                    ed.hovered.Remove(t.gameObject);
                }
            ed.pointerEnter = enter;
            if (enter != null)
                for (Transform t = enter.transform; t != null && t != common; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, ed, ExecuteEvents.pointerEnterHandler);
                    ed.hovered.Add(t.gameObject);
                }
        }

        static void Press(Pointer3DEventData ed, GameObject hitGo, RaycastResult hit)
        {
            if (ed.GetPressDown())
            {
                ed.eligibleForClick = true;
                ed.dragging = false;
                ed.useDragThreshold = true;
                ed.pressPosition = ed.position;
                ed.pointerPressRaycast = hit;
                ed.pressPosition3D = hit.worldPosition;
                ed.pressDistance = hit.distance;
                ed.pressEnter = hitGo;
                GameObject pressed = hitGo == null ? null : ExecuteEvents.ExecuteHierarchy(hitGo, ed, ExecuteEvents.pointerDownHandler);
                if (pressed == null && hitGo != null) pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hitGo);
                float now = Time.unscaledTime;
                ed.clickCount = pressed != null && pressed == ed.lastPressed && now - ed.clickTime < ClickInterval ? ed.clickCount + 1 : 1;
                ed.clickTime = now;
                ed.lastPressed = pressed;
                ed.pointerPress = pressed;
                ed.rawPointerPress = hitGo;
                ed.pointerDrag = hitGo == null ? null : ExecuteEvents.GetEventHandler<IDragHandler>(hitGo);
                if (ed.pointerDrag != null) ExecuteEvents.Execute(ed.pointerDrag, ed, ExecuteEvents.initializePotentialDrag);
            }
            if (ed.GetPressUp())
            {
                if (ed.pointerPress != null) ExecuteEvents.Execute(ed.pointerPress, ed, ExecuteEvents.pointerUpHandler);
                GameObject clickHandler = hitGo == null ? null : ExecuteEvents.GetEventHandler<IPointerClickHandler>(hitGo);
                if (ed.pointerPress != null && ed.pointerPress == clickHandler && ed.eligibleForClick)
                    ExecuteEvents.Execute(ed.pointerPress, ed, ExecuteEvents.pointerClickHandler);
                else if (ed.dragging && hitGo != null)
                    ExecuteEvents.ExecuteHierarchy(hitGo, ed, ExecuteEvents.dropHandler);
                if (ed.dragging && ed.pointerDrag != null) ExecuteEvents.Execute(ed.pointerDrag, ed, ExecuteEvents.endDragHandler);
                ed.eligibleForClick = false;
                ed.dragging = false;
                ed.pointerPress = null;
                ed.rawPointerPress = null;
                ed.pointerDrag = null;
                ed.pressEnter = null;
            }
        }

        static void Drag(Pointer3DEventData ed, Pointer3DRaycaster r, GameObject hitGo, RaycastResult hit)
        {
            if (ed.pointerDrag == null || !ed.GetPress()) return;
            if (!ed.dragging)
            {
                Vector3 d = hit.worldPosition - ed.pressPosition3D;
                bool moved = !ed.useDragThreshold || hitGo == null || d.magnitude > r.dragThreshold;
                if (!moved) return;
                ExecuteEvents.Execute(ed.pointerDrag, ed, ExecuteEvents.beginDragHandler);
                ed.dragging = true;
            }
            if (ed.pointerPress != null && ed.pointerPress != ed.pointerDrag)
            {
                ExecuteEvents.Execute(ed.pointerPress, ed, ExecuteEvents.pointerUpHandler);
                ed.eligibleForClick = false;
                ed.pointerPress = null;
                ed.rawPointerPress = null;
            }
            ExecuteEvents.Execute(ed.pointerDrag, ed, ExecuteEvents.dragHandler);
        }
    }

    /// <summary>Makes a canvas hittable by 3D pointers.</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasRaycastTarget : MonoBehaviour
    {
        internal static readonly List<CanvasRaycastTarget> targets = new List<CanvasRaycastTarget>();

        [SerializeField] bool m_IgnoreReversedGraphics = true;

        public Canvas canvas => GetComponent<Canvas>();
        public bool ignoreReversedGraphics { get => m_IgnoreReversedGraphics; set => m_IgnoreReversedGraphics = value; }

        protected virtual void OnEnable() { if (!targets.Contains(this)) targets.Add(this); }

        protected virtual void OnDisable() => targets.Remove(this);
    }
}
