// 替身：Unity 播放器的帧循环与场景（stand-in for the Unity player loop: scene registry, life cycle, coroutines, Invoke, Destroy）
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>The frame loop the host and the tests drive, and the scene it runs.</summary>
    public static class Engine
    {
        /// <summary>Frame length of Step() in seconds.</summary>
        public static float fixedStep = 1f / 60f;
        /// <summary>Set by Application.Quit().</summary>
        public static bool quitRequested;
        /// <summary>Application.isEditor.</summary>
        public static bool isEditor;
        /// <summary>Raised each frame after all Update calls and before LateUpdate.</summary>
        public static event Action frameUpdate;

        static readonly List<GameObject> s_objects = new List<GameObject>();      // every scene object
        static readonly List<Transform> s_roots = new List<Transform>();          // scene roots in order
        static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float due)> s_pendingDestroy = new List<(Object, float)>();
        static bool s_quitNotified;
        static int s_tick;

        sealed class InvokeEntry { public MonoBehaviour owner; public string method; public float due, rate; public bool dead; }
        enum Phase { Fixed, Normal, EndOfFrame }

        static Engine()
        {
            string data = Path.Combine(AppContext.BaseDirectory, "Data");
            // Environment.SpecialFolder.ApplicationData is the roaming AppData folder on Windows,
            // while the Unity player keeps persistentDataPath under AppData/LocalLow there; on
            // Linux both resolve to ~/.config/unity3d/company/product.
            string persistent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d",
                Application.companyName, Application.productName);
            SetPaths(data, Path.Combine(data, "StreamingAssets"), persistent);
            Time.Reset(fixedStep);
        }

        /// <summary>Runs the static constructor (default folders) before Application is first read.</summary>
        internal static void Init() { }

        // =================== host API ===================

        /// <summary>Sets Application.dataPath, streamingAssetsPath, persistentDataPath (temporaryCachePath = persistent/TemporaryCache).</summary>
        public static void SetFolders(string dataPath, string streamingAssetsPath, string persistentDataPath)
        {
            SetPaths(dataPath, streamingAssetsPath, persistentDataPath);
            try { Directory.CreateDirectory(Application.s_persistentDataPath); Directory.CreateDirectory(Application.s_temporaryCachePath); }
            catch (Exception) { }
        }

        static void SetPaths(string dataPath, string streamingAssetsPath, string persistentDataPath)
        {
            static string Norm(string p) => Path.GetFullPath(p).Replace('\\', '/').TrimEnd('/');
            Application.s_dataPath = Norm(dataPath);
            Application.s_streamingAssetsPath = Norm(streamingAssetsPath);
            Application.s_persistentDataPath = Norm(persistentDataPath);
            // Unlike the Unity player, which on desktop platforms puts temporaryCachePath in the
            // system temp folder (company/product under it), this stub nests it inside
            // persistentDataPath, so clearing one folder here also clears the other.
            Application.s_temporaryCachePath = Application.s_persistentDataPath + "/TemporaryCache";
        }

        public static void Step() => Frame(fixedStep);
        public static void Step(int frames) { for (int i = 0; i < frames; i++) Frame(fixedStep); }
        /// <summary>Steps whole frames of fixedStep until at least s seconds have passed (at least one frame).</summary>
        public static void StepSeconds(float s) => Step(Math.Max(1, (int)Math.Ceiling(s / fixedStep - 1e-4)));

        /// <summary>Real-time loop. idle is called before every frame (the host reads its input there; return false
        /// to end the loop). Ends when Application.Quit() is called.</summary>
        public static void RunUntilQuit(Func<bool> idle)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!quitRequested)
            {
                if (idle != null && !idle()) break;
                if (quitRequested) break;
                double now = clock.Elapsed.TotalSeconds;
                float dt = last == 0 ? fixedStep : (float)(now - last);
                last = now;
                Frame(Math.Max(1e-4f, Math.Min(dt, Time.maximumDeltaTime)));
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double wait = now + 1.0 / fps - clock.Elapsed.TotalSeconds;
                if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            NotifyQuit();
        }

        /// <summary>Destroys every scene object and clears coroutines, Invokes, Time, Input, Screen and asset caches.</summary>
        public static void Reset()
        {
            for (int pass = 0; pass < 5 && s_roots.Count > 0; pass++)
                foreach (Transform root in s_roots.ToArray()) DestroyNow(root.m_gameObject);
            foreach (GameObject go in s_objects) MarkDestroyed(go);
            s_objects.Clear(); s_roots.Clear(); s_behaviours.Clear();
            s_coroutines.Clear(); s_invokes.Clear(); s_pendingDestroy.Clear();
            quitRequested = false; s_quitNotified = false;
            Time.Reset(fixedStep);
            Input.Reset();
            Screen.Reset();
            Application.targetFrameRate = -1;
            PrefabReader.ClearCache();
            PlayerPrefs.Forget();
            UnityEngine.SceneManagement.SceneManager.Reset();
            AssetBundle.Reset();
        }

        /// <summary>The root GameObjects of the scene, in hierarchy order.</summary>
        public static GameObject[] SceneRoots()
        {
            var l = new List<GameObject>();
            foreach (Transform t in s_roots) if (Object.IsAlive(t.m_gameObject)) l.Add(t.m_gameObject);
            return l.ToArray();
        }

        /// <summary>True when DontDestroyOnLoad was called on the object's root.</summary>
        public static bool IsDontDestroyOnLoad(GameObject go) => Object.IsAlive(go) && go.transform.root.gameObject.m_dontDestroyOnLoad;

        // =================== the frame ===================

        static void Frame(float dt)
        {
            Time.Advance(dt);
            Input.BeginFrame();
            try
            {
                s_behaviours.RemoveAll(b => b.m_destroyed);
                RunStarts();
                Time.inFixedTimeStep = true;
                // FixedUpdate runs exactly once per frame here, whatever dt is, whereas Unity runs
                // it zero or more times per frame, once for each whole fixed step the elapsed time
                // covers. With Step() and fixedStep 1/60 the two agree, but in RunUntilQuit a 50
                // ms frame still gets a single FixedUpdate, and WaitForFixedUpdate coroutines
                // resume at most once per frame.
                CallAll(c => c.FixedUpdate);
                Time.inFixedTimeStep = false;
                RunCoroutines(Phase.Fixed);
                CallAll(c => c.Update);
                RunCoroutines(Phase.Normal);
                RunInvokes();
                if (frameUpdate != null)
                    foreach (Action a in frameUpdate.GetInvocationList())
                    {
                        try { a(); } catch (Exception e) { Debug.LogException(e); }
                    }
                CallAll(c => c.LateUpdate);
                RunCoroutines(Phase.EndOfFrame);
                ProcessDestroys();
                if (quitRequested) NotifyQuit();
            }
            finally { Input.EndFrame(); }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (Behaviour b in s_behaviours.ToArray())
                {
                    if (!b.m_running || b.m_started || b.m_destroyed) continue;
                    any = true;
                    b.m_started = true;
                    object r = Call(b, Messages.For(b.GetType()).Start);
                    if (r is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e, "Start");
                }
                if (!any) break;
            }
        }

        static void CallAll(Func<Messages.Callbacks, MethodInfo> pick)
        {
            foreach (Behaviour b in s_behaviours.ToArray())
            {
                if (!b.m_running || !b.m_started || b.m_destroyed) continue;
                MethodInfo m = pick(Messages.For(b.GetType()));
                if (m != null) Call(b, m);
            }
        }

        static void NotifyQuit()
        {
            if (s_quitNotified || !quitRequested) return;
            s_quitNotified = true;
            foreach (Behaviour b in s_behaviours.ToArray())
                if (b.m_awoken && !b.m_destroyed) Call(b, Messages.For(b.GetType()).OnApplicationQuit);
        }

        internal static object Call(object target, MethodInfo m, object[] args = null)
        {
            if (m == null) return null;
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        // =================== scene registry ===================

        /// <summary>A new lone GameObject joins the scene.</summary>
        internal static void AddToScene(GameObject go)
        {
            go.m_inScene = true;
            s_objects.Add(go);
            if (go.m_transform.m_parent is null) s_roots.Add(go.m_transform);
        }

        /// <summary>A built hierarchy (clone, prefab read into the scene) joins the scene, then wakes up.</summary>
        internal static void AddHierarchyToScene(GameObject root) => AddHierarchiesToScene(new[] { root });

        /// <summary>Several built hierarchies join the scene together; Awake/OnEnable run once all are registered.</summary>
        internal static void AddHierarchiesToScene(IList<GameObject> roots)
        {
            var joined = new List<GameObject>();
            foreach (GameObject root in roots)
            {
                if (root.m_inScene) continue;
                joined.Add(root);
                foreach (GameObject go in root.Hierarchy(true))
                {
                    go.m_inScene = true;
                    s_objects.Add(go);
                    foreach (Component c in go.m_components) if (c is Behaviour b) s_behaviours.Add(b);
                }
                if (root.m_transform.m_parent is null) s_roots.Add(root.m_transform);
            }
            foreach (GameObject root in joined) if (root.activeInHierarchy && !root.m_destroyed) Activate(root);
        }

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            foreach (GameObject go in s_objects.ToArray()) if (!go.m_destroyed) yield return go;
        }

        internal static IEnumerable<Object> FindSceneObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in AllSceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name == null) return null;
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject go in AllSceneObjects()) if (go.name == name && go.activeInHierarchy) return go;
                return null;
            }
            bool rooted = name.StartsWith("/");
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash), rest = slash < 0 ? "" : path.Substring(slash + 1);
            foreach (GameObject go in AllSceneObjects())
            {
                if (go.name != first || (rooted && !(go.m_transform.m_parent is null))) continue;
                Transform t = rest.Length == 0 ? go.m_transform : go.m_transform.Find(rest);
                if (!(t is null) && t.m_gameObject.activeInHierarchy) return t.m_gameObject;
            }
            return null;
        }

        internal static List<Transform> Siblings(Transform t)
        {
            if (!(t.m_parent is null)) return t.m_parent.m_children;
            return t.m_gameObject.m_inScene ? s_roots : new List<Transform> { t };
        }

        /// <summary>Moves t under p in the lists only (no values, no callbacks).</summary>
        internal static void Reparent(Transform t, Transform p)
        {
            bool inScene = t.m_gameObject.m_inScene;
            if (!(t.m_parent is null)) t.m_parent.m_children.Remove(t);
            else if (inScene) s_roots.Remove(t);
            t.m_parent = p;
            if (!(p is null)) p.m_children.Add(t);
            else if (inScene) s_roots.Add(t);
        }

        // =================== components and life cycle ===================

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(go, type);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true))
                foreach (Component c in go.m_components)
                    if (c.GetType() == type)
                    {
                        Debug.LogWarning("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
                        return null;
                    }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && go.GetComponent(req) == null) AddComponent(go, req);
            Component comp = AttachComponent(go, type);
            if (comp is Behaviour b && go.m_inScene && go.activeInHierarchy) Awaken(b);
            return comp;
        }

        /// <summary>Constructs a component on go without callbacks (clone and prefab building).</summary>
        internal static Component AttachComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(go, type);
            Component comp;
            try { comp = (Component)Activator.CreateInstance(type, true); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); return null; }
            comp.m_gameObject = go;
            go.m_components.Add(comp);
            if (comp is Behaviour b && go.m_inScene) s_behaviours.Add(b);
            return comp;
        }

        // A RectTransform (or other Transform type) replaces the plain Transform, keeping values and links.
        static Transform ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.m_transform;
            if (type.IsInstanceOfType(old)) return old;
            var nt = (Transform)Activator.CreateInstance(type, true);
            nt.m_gameObject = go;
            nt.m_localPosition = old.m_localPosition; nt.m_localRotation = old.m_localRotation; nt.m_localScale = old.m_localScale;
            nt.m_parent = old.m_parent;
            nt.m_children = old.m_children;
            foreach (Transform c in nt.m_children) c.m_parent = nt;
            List<Transform> sib = Siblings(old);
            int i = sib.IndexOf(old);
            if (i >= 0) sib[i] = nt;
            go.m_components[0] = nt;
            go.m_transform = nt;
            old.m_children = new List<Transform>();
            old.m_parent = null;
            old.m_destroyed = true;
            return nt;
        }

        static void Awaken(Behaviour b)
        {
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                Call(b, Messages.For(b.GetType()).Awake);
            }
            if (b.m_enabled && !b.m_running && !b.m_destroyed && b.m_gameObject.activeInHierarchy)
            {
                b.m_running = true;
                Call(b, Messages.For(b.GetType()).OnEnable);
            }
        }

        static void Disable(Behaviour b)
        {
            if (!b.m_running) return;
            b.m_running = false;
            Call(b, Messages.For(b.GetType()).OnDisable);
        }

        /// <summary>After SetActive/SetParent: calls Awake/OnEnable or OnDisable where activeInHierarchy changed.</summary>
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (!go.m_inScene || go.m_destroyed) return;
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now) Activate(go); else Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (!go.activeInHierarchy || go.m_destroyed) return;
                if (c is Behaviour b && !b.m_destroyed) Awaken(b);
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf && go.activeInHierarchy) Activate(child.m_gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is Behaviour b) Disable(b);
                if (c is MonoBehaviour mb) StopCoroutines(mb, _ => true);
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf) Deactivate(child.m_gameObject);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            GameObject go = b.m_gameObject;
            if (go is null || !go.m_inScene || b.m_destroyed || !go.activeInHierarchy) return;
            if (b.m_enabled) Awaken(b); else Disable(b);
        }

        // =================== destruction ===================

        internal static void ScheduleDestroy(Object obj, float t) => s_pendingDestroy.Add((obj, Time.time + Math.Max(0f, t)));

        static void ProcessDestroys()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var due = s_pendingDestroy.FindAll(p => p.due <= Time.time);
                if (due.Count == 0) break;
                s_pendingDestroy.RemoveAll(p => p.due <= Time.time);
                foreach (var p in due) DestroyNow(p.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.m_inScene && go.activeInHierarchy) Deactivate(go);
                    foreach (GameObject g in new List<GameObject>(go.Hierarchy(true)))
                        foreach (Component c in g.m_components.ToArray())
                            if (c is Behaviour b && b.m_awoken && !b.m_destroyed) Call(b, Messages.For(b.GetType()).OnDestroy);
                    if (!(go.m_transform.m_parent is null)) go.m_transform.m_parent.m_children.Remove(go.m_transform);
                    else s_roots.Remove(go.m_transform);
                    go.m_transform.m_parent = null;
                    foreach (GameObject g in new List<GameObject>(go.Hierarchy(true))) MarkDestroyed(g);
                    s_objects.RemoveAll(g => g.m_destroyed);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component comp:
                    if (comp is Behaviour cb)
                    {
                        if (comp.m_gameObject.m_inScene) Disable(cb);
                        if (cb.m_awoken) Call(cb, Messages.For(cb.GetType()).OnDestroy);
                    }
                    comp.m_gameObject.m_components.Remove(comp);
                    MarkComponentDestroyed(comp);
                    break;
                default:
                    obj.m_destroyed = true;
                    break;
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Component c in go.m_components) MarkComponentDestroyed(c);
            go.m_destroyed = true;
        }

        static void MarkComponentDestroyed(Component c)
        {
            c.m_destroyed = true;
            if (c is Behaviour b) b.m_running = false;
            if (c is MonoBehaviour mb) { StopCoroutines(mb, _ => true); CancelInvoke(mb, null); }
        }

        // =================== coroutines ===================

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            GameObject go = owner.m_gameObject;
            if (owner.m_destroyed || go is null || !go.m_inScene || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = owner, m_root = routine, m_methodName = methodName };
            c.m_stack.Push(routine);
            s_coroutines.Add(c);
            Resume(c);
            return c;
        }

        static void Resume(Coroutine c)
        {
            while (!c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.m_done) return;
                if (!moved)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.m_stack.Push(nested); continue; }
                if (y is Coroutine other)
                {
                    if (other.m_done || ReferenceEquals(other, c)) continue;
                    (other.m_waiters ??= new List<Coroutine>()).Add(c);
                }
                c.m_wait = y;
                c.m_waitFrame = Time.frameCount;
                c.m_waitTick = s_tick;
                if (y is WaitForSeconds w) c.m_waitUntil = Time.time + w.m_Seconds;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.m_done = true;
            if (c.m_waiters == null) return;
            foreach (Coroutine w in c.m_waiters.ToArray())
                if (!w.m_done && ReferenceEquals(w.m_wait, c)) { w.m_wait = null; Resume(w); }
            c.m_waiters = null;
        }

        static void RunCoroutines(Phase phase)
        {
            s_tick++;
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_done) continue;
                if (!Object.IsAlive(c.m_owner)) { c.m_done = true; continue; }
                if (!Ready(c, phase)) continue;
                c.m_wait = null;
                Resume(c);
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        static bool Ready(Coroutine c, Phase phase)
        {
            object w = c.m_wait;
            bool later = Time.frameCount > c.m_waitFrame;
            switch (phase)
            {
                case Phase.Fixed: return w is WaitForFixedUpdate && later;
                case Phase.EndOfFrame: return w is WaitForEndOfFrame && c.m_waitTick < s_tick;
                default:
                    switch (w)
                    {
                        case WaitForFixedUpdate _:
                        case WaitForEndOfFrame _: return false;
                        case WaitForSeconds _: return later && Time.time >= c.m_waitUntil;
                        case AsyncOperation op: return later && op.isDone;
                        case Coroutine other: return other.m_done;
                        default: return later;
                    }
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_coroutines)
                if (!c.m_done && ReferenceEquals(c.m_owner, owner) && match(c)) c.m_done = true;
        }

        // =================== Invoke ===================

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            s_invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + Math.Max(0f, time), rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in s_invokes)
                if (ReferenceEquals(e.owner, owner) && (method == null || e.method == method)) e.dead = true;
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in s_invokes)
                if (!e.dead && ReferenceEquals(e.owner, owner) && (method == null || e.method == method)) return true;
            return false;
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_invokes.ToArray())
            {
                if (e.dead) continue;
                if (!Object.IsAlive(e.owner)) { e.dead = true; continue; }
                if (Time.time < e.due) continue;
                if (e.rate > 0f) e.due += e.rate; else e.dead = true;
                Messages.CallByName(e.owner, e.method);
            }
            s_invokes.RemoveAll(e => e.dead);
        }
    }
}
