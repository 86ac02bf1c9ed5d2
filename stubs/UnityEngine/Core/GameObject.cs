// 替身：Unity 的 GameObject（stand-in for UnityEngine.GameObject）
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_inScene;            // false for prefab assets (no callbacks)
        internal bool m_dontDestroyOnLoad;
        string m_tag = "Untagged";
        int m_layer;

        public GameObject() : this("New Game Object", true) { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            if (components != null) foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool inScene)
        {
            this.name = name ?? "";
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            if (inScene) Engine.AddToScene(this);
        }

        public GameObject gameObject => this;
        public Transform transform => m_transform;
        /// <summary>
        /// Any int is stored, unlike Unity, which only accepts layers 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer { get => m_layer; set => m_layer = value; }
        /// <summary>
        /// Any non-empty string is accepted as a tag, unlike Unity, which throws for a tag that is
        /// not defined in the project.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool CompareTag(string tag) => m_tag == tag;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; !(t is null); t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }
        public bool isStatic { get; set; }

        public void SetActive(bool value)
        {
            if (m_destroyed || m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            Engine.ActiveChanged(this, was);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        public T GetComponent<T>() { foreach (Component c in m_components) if (c is T t && !c.m_destroyed) return t; return default; }
        public Component GetComponent(Type type) { foreach (Component c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c; return null; }
        public Component GetComponent(string type)
        {
            foreach (Component c in m_components)
                for (Type t = c.GetType(); t != null; t = t.BaseType)
                    if (t.Name == type || t.FullName == type) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }

        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); foreach (Component c in m_components) if (c is T t && !c.m_destroyed) results.Add(t); }
        public Component[] GetComponents(Type type) { var l = new List<Component>(); foreach (Component c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) l.Add(c); return l.ToArray(); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject go in Hierarchy(includeInactive)) { T c = go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (GameObject go in Hierarchy(includeInactive)) { Component c = go.GetComponent(type); if (c != null) return c; }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (GameObject go in Hierarchy(includeInactive))
                foreach (Component c in go.m_components) if (c is T t && !c.m_destroyed) results.Add(t);
        }
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            foreach (GameObject go in Hierarchy(includeInactive)) l.AddRange(go.GetComponents(type));
            return l.ToArray();
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_transform; !(t is null); t = t.m_parent)
                if (includeInactive || t.m_gameObject.activeInHierarchy) { T c = t.m_gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_transform; !(t is null); t = t.m_parent)
                if (includeInactive || t.m_gameObject.activeInHierarchy) { Component c = t.m_gameObject.GetComponent(type); if (c != null) return c; }
            return null;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInParent(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (Transform t = m_transform; !(t is null); t = t.m_parent)
                if (includeInactive || t.m_gameObject.activeInHierarchy)
                    foreach (Component c in t.m_gameObject.m_components) if (c is T x && !c.m_destroyed) results.Add(x);
        }
        public Component[] GetComponentsInParent(Type type) => GetComponentsInParent(type, false);
        public Component[] GetComponentsInParent(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            for (Transform t = m_transform; !(t is null); t = t.m_parent)
                if (includeInactive || t.m_gameObject.activeInHierarchy) l.AddRange(t.m_gameObject.GetComponents(type));
            return l.ToArray();
        }

        // this object and its descendants, depth first; inactive branches skipped unless asked
        internal IEnumerable<GameObject> Hierarchy(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            var stack = new Stack<Transform>();
            stack.Push(m_transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                yield return t.m_gameObject;
                for (int i = t.m_children.Count - 1; i >= 0; i--)
                    if (includeInactive || t.m_children[i].m_gameObject.m_activeSelf) stack.Push(t.m_children[i]);
            }
        }

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool got = Messages.Send(this, methodName, value);
            if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName) => SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, object value) => SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool got = false;
            for (Transform t = m_transform; !(t is null); t = t.m_parent) got |= Messages.Send(t.m_gameObject, methodName, value);
            if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool got = false;
            foreach (GameObject go in new List<GameObject>(Hierarchy(false))) got |= Messages.Send(go, methodName, parameter);
            if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        // ---- finding ----
        public static GameObject Find(string name) => Engine.FindGameObject(name);
        /// <summary>
        /// A tag that is not defined just matches nothing and gives null in this stub, unlike
        /// Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.AllSceneObjects()) if (go.activeInHierarchy && go.m_tag == tag) return go;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            Mesh mesh = Mesh.StandInPrimitive(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Plane:
                case PrimitiveType.Quad: go.AddComponent<MeshCollider>().sharedMesh = mesh; break;
                default: go.AddComponent<BoxCollider>().size = mesh.bounds.size; break;   // capsule and cylinder as a box
            }
            return go;
        }
    }
}
