// 替身：Unity 的 EventSystem、UIBehaviour、输入模块与射线检测器基类（stand-in for UnityEngine.EventSystems.EventSystem, UIBehaviour, BaseInputModule, BaseRaycaster, PhysicsRaycaster）
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => enabled && gameObject.activeInHierarchy;
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnBeforeTransformParentChanged() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnDidApplyAnimationProperties() { }
        protected virtual void OnCanvasGroupChanged() { }
        protected virtual void OnCanvasHierarchyChanged() { }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();
        public virtual void Process() { }
        public virtual bool IsPointerOverGameObject(int pointerId) => eventSystem != null && eventSystem.IsPointerOverGameObject(pointerId);
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        public const int kMouseMiddleId = -3;
    }

    /// <summary>Present for scenes that add it; the pointer work is done by EventSystem.Update.</summary>
    public class StandaloneInputModule : PointerInputModule
    {
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;
        public BaseRaycaster rootRaycaster
        {
            get
            {
                BaseRaycaster root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    BaseRaycaster r = t.GetComponent<BaseRaycaster>();
                    if (r != null) root = r;
                }
                return root;
            }
        }

        protected override void OnEnable() { base.OnEnable(); if (!s_Raycasters.Contains(this)) s_Raycasters.Add(this); }
        protected override void OnDisable() { s_Raycasters.Remove(this); base.OnDisable(); }

        public override string ToString() => "Name: " + gameObject + "\neventCamera: " + eventCamera + "\nsortOrderPriority: " + sortOrderPriority + "\nrenderOrderPriority: " + renderOrderPriority;
    }

    /// <summary>Raycasts the scene's colliders from the camera on the same object.</summary>
    [RequireComponent(typeof(Camera))]
    public class PhysicsRaycaster : BaseRaycaster
    {
        [SerializeField] protected LayerMask m_EventMask = -1;
        public override Camera eventCamera => GetComponent<Camera>();
        public virtual int finalEventMask => eventCamera != null ? eventCamera.cullingMask & m_EventMask : -1;

        /// <summary>
        /// Unlike Unity's PhysicsRaycaster, no ray is skipped when the screen point lies outside
        /// the camera's pixel rect, and the ray length is the far clip plane alone rather than a
        /// length Unity derives from both clip planes.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Camera cam = eventCamera;
            if (cam == null) return;
            Ray ray = cam.ScreenPointToRay(new Vector3(eventData.position.x, eventData.position.y, 0));
            RaycastHit[] hits = Physics.RaycastAll(ray, cam.farClipPlane, finalEventMask);
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (RaycastHit hit in hits)
            {
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hit.collider.gameObject,
                    module = this,
                    distance = hit.distance,
                    worldPosition = hit.point,
                    worldNormal = hit.normal,
                    screenPosition = eventData.position,
                    index = resultAppendList.Count,
                });
            }
        }
    }

    /// <summary>
    /// The event system. The first enabled one is <see cref="current"/>; its Update drives the mouse pointer
    /// (left button) from Input: enter/exit, down, up, click, drag and scroll, and sends update/submit/cancel
    /// to the selected object.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        public static EventSystem current
        {
            get
            {
                s_EventSystems.RemoveAll(e => e == null);
                return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            }
            set
            {
                int index = s_EventSystems.IndexOf(value);
                if (index >= 0) { s_EventSystems.RemoveAt(index); s_EventSystems.Insert(0, value); }
            }
        }

        [SerializeField] GameObject m_FirstSelected;
        [SerializeField] bool m_sendNavigationEvents = true;
        [SerializeField] int m_DragThreshold = 10;

        [System.NonSerialized] GameObject m_CurrentSelected;
        [System.NonSerialized] bool m_SelectionGuard;
        BaseEventData m_DummyData;
        PointerEventData m_Pointer;
        readonly List<RaycastResult> m_RaycastCache = new List<RaycastResult>();

        public GameObject currentSelectedGameObject => m_CurrentSelected;
        [System.Obsolete("lastSelectedGameObject is no longer supported")]
        public GameObject lastSelectedGameObject => null;
        public bool alreadySelecting => m_SelectionGuard;
        /// <summary>
        /// In Unity this reflects whether the application has focus; this stub always reports true.
        /// </summary>
        public bool isFocused => true;
        /// <summary>
        /// Unity uses the module it picked from the object's enabled input modules; here it is just
        /// the first BaseInputModule on the object, enabled or not.
        /// </summary>
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_EventSystems.Contains(this)) s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_FirstSelected != null && m_CurrentSelected == null) SetSelectedGameObject(m_FirstSelected);
        }

        BaseEventData baseEventDataCache => m_DummyData ??= new BaseEventData(this);

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, baseEventDataCache);

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_SelectionGuard = false; }
        }

        /// <summary>
        /// Unlike Unity, hits from different raycasters are not first ordered by their event
        /// cameras' depth, and sortingLayer is compared as the stored number, where Unity compares
        /// the layers' sort values.
        /// </summary>
        static int RaycastComparer(RaycastResult lhs, RaycastResult rhs)
        {
            if (lhs.module != rhs.module)
            {
                if (lhs.module.sortOrderPriority != rhs.module.sortOrderPriority)
                    return rhs.module.sortOrderPriority.CompareTo(lhs.module.sortOrderPriority);
                if (lhs.module.renderOrderPriority != rhs.module.renderOrderPriority)
                    return rhs.module.renderOrderPriority.CompareTo(lhs.module.renderOrderPriority);
            }
            if (lhs.sortingLayer != rhs.sortingLayer) return rhs.sortingLayer.CompareTo(lhs.sortingLayer);
            if (lhs.sortingOrder != rhs.sortingOrder) return rhs.sortingOrder.CompareTo(lhs.sortingOrder);
            if (lhs.depth != rhs.depth && lhs.module.rootRaycaster == rhs.module.rootRaycaster) return rhs.depth.CompareTo(lhs.depth);
            if (lhs.distance != rhs.distance) return lhs.distance.CompareTo(rhs.distance);
            return lhs.index.CompareTo(rhs.index);
        }

        /// <summary>Asks every active raycaster and sorts the hits top-most first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            BaseRaycaster.s_Raycasters.RemoveAll(r => r == null);
            foreach (BaseRaycaster module in BaseRaycaster.s_Raycasters.ToArray())
                if (module != null && module.IsActive()) module.Raycast(eventData, raycastResults);
            raycastResults.Sort(RaycastComparer);
        }

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(PointerInputModule.kMouseLeftId);

        /// <summary>True when the mouse is over a raycast-target Graphic of an active canvas (or a collider
        /// seen by an active PhysicsRaycaster). Only the mouse ids -1..-3 exist here.</summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            if (pointerId > PointerInputModule.kMouseLeftId || pointerId < PointerInputModule.kMouseMiddleId) return false;
            Vector3 mp = Input.mousePosition;
            Vector2 pos = new Vector2(mp.x, mp.y);
            foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>())
            {
                if (canvas == null || !canvas.enabled || !canvas.gameObject.activeInHierarchy) continue;
                if (GraphicRaycaster.RaycastCanvas(canvas, GraphicRaycaster.EventCameraOf(canvas), pos, true, null) > 0) return true;
            }
            var data = new PointerEventData(this) { position = pos };
            var hits = new List<RaycastResult>();
            foreach (BaseRaycaster module in BaseRaycaster.s_Raycasters.ToArray())
                if (module is PhysicsRaycaster && module != null && module.IsActive()) module.Raycast(data, hits);
            return hits.Count > 0;
        }

        protected virtual void Update()
        {
            if (current != this) return;
            bool used = false;
            if (m_CurrentSelected != null)
            {
                BaseEventData data = baseEventDataCache;
                data.Reset();
                ExecuteEvents.Execute(m_CurrentSelected, data, ExecuteEvents.updateSelectedHandler);
                used = data.used;
            }
            // Unlike Unity's StandaloneInputModule, no move events are sent, so axis or arrow
            // input does not navigate between selectables; only submit and cancel reach the
            // selected object.
            if (!used && m_sendNavigationEvents && m_CurrentSelected != null)
            {
                BaseEventData data = baseEventDataCache;
                data.Reset();
                if (Input.GetButtonDown("Submit"))
                    ExecuteEvents.Execute(m_CurrentSelected, data, ExecuteEvents.submitHandler);
                if (Input.GetButtonDown("Cancel"))
                    ExecuteEvents.Execute(m_CurrentSelected, data, ExecuteEvents.cancelHandler);
            }
            ProcessMouse();
        }

        // ---- the mouse pointer (left button), as Unity's StandaloneInputModule does it ----
        void ProcessMouse()
        {
            Vector3 mp = Input.mousePosition;
            Vector2 pos = new Vector2(mp.x, mp.y);
            if (m_Pointer == null) m_Pointer = new PointerEventData(this) { pointerId = PointerInputModule.kMouseLeftId, position = pos };
            PointerEventData pd = m_Pointer;
            pd.Reset();
            pd.delta = pos - pd.position;
            pd.position = pos;
            pd.scrollDelta = Input.mouseScrollDelta;
            pd.button = PointerEventData.InputButton.Left;

            RaycastAll(pd, m_RaycastCache);
            RaycastResult first = default;
            foreach (RaycastResult r in m_RaycastCache) if (r.gameObject != null) { first = r; break; }
            m_RaycastCache.Clear();
            pd.pointerCurrentRaycast = first;
            GameObject currentOverGo = first.gameObject;

            if (Input.GetMouseButtonDown(0)) Press(pd, currentOverGo);
            if (Input.GetMouseButtonUp(0)) Release(pd, currentOverGo);
            HandlePointerExitAndEnter(pd, currentOverGo);
            if (Input.GetMouseButton(0)) Drag(pd);

            if (pd.scrollDelta.sqrMagnitude > 0f)
            {
                GameObject scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(currentOverGo);
                ExecuteEvents.ExecuteHierarchy(scrollHandler, pd, ExecuteEvents.scrollHandler);
            }
        }

        void Press(PointerEventData pd, GameObject currentOverGo)
        {
            pd.eligibleForClick = true;
            pd.delta = Vector2.zero;
            pd.dragging = false;
            pd.useDragThreshold = true;
            pd.pressPosition = pd.position;
            pd.pointerPressRaycast = pd.pointerCurrentRaycast;

            GameObject selectHandlerGo = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
            if (selectHandlerGo != m_CurrentSelected) SetSelectedGameObject(null, pd);

            GameObject newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, pd, ExecuteEvents.pointerDownHandler);
            if (newPressed == null) newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);

            float time = Time.time;
            if (newPressed == pd.lastPress && newPressed != null)
                pd.clickCount = time - pd.clickTime < 0.3f ? pd.clickCount + 1 : 1;
            else
                pd.clickCount = 1;
            pd.pointerPress = newPressed;
            pd.rawPointerPress = currentOverGo;
            pd.clickTime = time;

            pd.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);
            if (pd.pointerDrag != null) ExecuteEvents.Execute(pd.pointerDrag, pd, ExecuteEvents.initializePotentialDrag);
        }

        void Release(PointerEventData pd, GameObject currentOverGo)
        {
            ExecuteEvents.Execute(pd.pointerPress, pd, ExecuteEvents.pointerUpHandler);
            GameObject pointerUpHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
            if (pd.pointerPress != null && pd.pointerPress == pointerUpHandler && pd.eligibleForClick)
                ExecuteEvents.Execute(pd.pointerPress, pd, ExecuteEvents.pointerClickHandler);
            else if (pd.pointerDrag != null && pd.dragging)
                ExecuteEvents.ExecuteHierarchy(currentOverGo, pd, ExecuteEvents.dropHandler);

            pd.eligibleForClick = false;
            pd.pointerPress = null;
            pd.rawPointerPress = null;
            if (pd.pointerDrag != null && pd.dragging) ExecuteEvents.Execute(pd.pointerDrag, pd, ExecuteEvents.endDragHandler);
            pd.dragging = false;
            pd.pointerDrag = null;

            if (currentOverGo != pd.pointerEnter)
            {
                HandlePointerExitAndEnter(pd, null);
                HandlePointerExitAndEnter(pd, currentOverGo);
            }
        }

        void Drag(PointerEventData pd)
        {
            // Unity also skips drag handling while Cursor.lockState is Locked; this stub does not
            // check the cursor lock.
            if (!pd.IsPointerMoving() || pd.pointerDrag == null) return;
            if (!pd.dragging && (!pd.useDragThreshold || (pd.pressPosition - pd.position).sqrMagnitude >= (float)m_DragThreshold * m_DragThreshold))
            {
                ExecuteEvents.Execute(pd.pointerDrag, pd, ExecuteEvents.beginDragHandler);
                pd.dragging = true;
            }
            if (pd.dragging)
            {
                if (pd.pointerPress != pd.pointerDrag)
                {
                    ExecuteEvents.Execute(pd.pointerPress, pd, ExecuteEvents.pointerUpHandler);
                    pd.eligibleForClick = false;
                    pd.pointerPress = null;
                    pd.rawPointerPress = null;
                }
                ExecuteEvents.Execute(pd.pointerDrag, pd, ExecuteEvents.dragHandler);
            }
        }

        static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null) return null;
            for (Transform t1 = g1.transform; t1 != null; t1 = t1.parent)
                for (Transform t2 = g2.transform; t2 != null; t2 = t2.parent)
                    if (t1 == t2) return t1.gameObject;
            return null;
        }

        static void HandlePointerExitAndEnter(PointerEventData pd, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || pd.pointerEnter == null)
            {
                foreach (GameObject h in pd.hovered.ToArray()) ExecuteEvents.Execute(h, pd, ExecuteEvents.pointerExitHandler);
                pd.hovered.Clear();
                if (newEnterTarget == null) { pd.pointerEnter = null; return; }
            }
            if (pd.pointerEnter == newEnterTarget && newEnterTarget != null) return;

            GameObject commonRoot = FindCommonRoot(pd.pointerEnter, newEnterTarget);
            if (pd.pointerEnter != null)
            {
                for (Transform t = pd.pointerEnter.transform; t != null; t = t.parent)
                {
                    if (commonRoot != null && commonRoot.transform == t) break;
                    ExecuteEvents.Execute(t.gameObject, pd, ExecuteEvents.pointerExitHandler);
                    pd.hovered.Remove(t.gameObject);
                }
            }
            pd.pointerEnter = newEnterTarget;
            for (Transform t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, pd, ExecuteEvents.pointerEnterHandler);
                pd.hovered.Add(t.gameObject);
            }
        }

        public override string ToString() => "<b>Selected:</b>" + currentSelectedGameObject + "\n" + (m_Pointer != null ? m_Pointer.ToString() : "");
    }
}
