// 替身：Unity 编辑器（stand-in for UnityEditor: EditorWindow, MenuItem, EditorApplication, EditorUtility, EditorGUILayout as plain state;
// open windows get Update each frame, OnInspectorUpdate ten times a second and OnGUI when repainted, drawing text lines the host prints）
using System;
using System.Collections.Generic;
using System.Reflection;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MenuItem : Attribute
    {
        public string menuItem; public bool validate; public int priority;
        public MenuItem(string itemName) : this(itemName, false, 1000) { }
        public MenuItem(string itemName, bool isValidateFunction) : this(itemName, isValidateFunction, 1000) { }
        public MenuItem(string itemName, bool isValidateFunction, int priority) { menuItem = itemName; validate = isValidateFunction; this.priority = priority; }
    }

    public class EditorWindow : Object
    {
        static readonly List<EditorWindow> s_Open = new List<EditorWindow>();
        static bool s_Hooked;
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        readonly GUISurface m_Surface = new GUISurface();
        bool m_Dirty;
        float m_NextInspectorUpdate;

        public GUIContent titleContent { get; set; } = new GUIContent();

        /// <summary>Host: the windows that are shown, in opening order.</summary>
        public static EditorWindow[] standInOpenWindows => s_Open.ToArray();
        /// <summary>Host: the lines the last OnGUI pass drew.</summary>
        public IReadOnlyList<string> standInLines => m_Surface.lines;
        /// <summary>Host: a click on the control with that label, seen by the next OnGUI pass.</summary>
        public void StandInClick(string label) { m_Surface.clicks.Add(label ?? ""); m_Dirty = true; }
        /// <summary>Host: text typed into the next text field the next OnGUI pass draws.</summary>
        public void StandInType(string text) { m_Surface.typed.Enqueue(text ?? ""); m_Dirty = true; }

        public static T CreateWindow<T>() where T : EditorWindow
        {
            var w = (T)Activator.CreateInstance(typeof(T), true);
            w.name = typeof(T).Name;
            w.titleContent = new GUIContent(typeof(T).Name);
            w.Send("OnEnable");
            w.Show();
            return w;
        }

        public static T GetWindow<T>() where T : EditorWindow
        {
            foreach (EditorWindow w in s_Open) if (w is T t) return t;
            return CreateWindow<T>();
        }

        public void Show()
        {
            if (!s_Open.Contains(this)) s_Open.Add(this);
            if (!s_Hooked) { s_Hooked = true; Engine.frameUpdate += Tick; }
            m_Dirty = true;
        }

        public void Repaint() => m_Dirty = true;

        /// <summary>Runs one OnGUI pass now (the host calls it to print a window at once).</summary>
        public void StandInDrawGUI()
        {
            m_Dirty = false;
            GUISurface previous = GUISurface.current;
            GUISurface.current = m_Surface;
            m_Surface.BeginPass();
            try { Send("OnGUI"); }
            finally { m_Surface.EndPass(); GUISurface.current = previous; }
        }

        void Send(string message)
        {
            for (Type t = GetType(); t != null && t != typeof(EditorWindow); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, Any | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { Engine.Call(this, m); return; }
            }
        }

        static void Tick()
        {
            foreach (EditorWindow w in s_Open.ToArray())
            {
                w.Send("Update");
                if (Time.unscaledTime >= w.m_NextInspectorUpdate)
                {
                    w.m_NextInspectorUpdate = Time.unscaledTime + 0.1f;
                    w.Send("OnInspectorUpdate");
                }
                if (w.m_Dirty) w.StandInDrawGUI();
            }
        }
    }

    public static class EditorGUILayout
    {
        /// <summary>Returns the text the host typed for this field, else the value drawn.</summary>
        public static string TextField(string text, params GUILayoutOption[] options)
        {
            GUISurface s = GUISurface.Get();
            if (s.typed.Count > 0) text = s.typed.Dequeue();
            s.Emit("<" + text + ">");
            return text;
        }
    }

    public static class EditorApplication
    {
        /// <summary>Play mode is the running loop; setting false ends it, as stopping play mode does.</summary>
        public static bool isPlaying
        {
            get => !Engine.quitRequested;
            set { if (!value && !Engine.quitRequested) { Debug.Log("EditorApplication: play mode stopped"); Engine.quitRequested = true; } }
        }

        /// <summary>Runs the static [MenuItem] method with that path; false when there is none.</summary>
        public static bool ExecuteMenuItem(string menuItemPath)
        {
            foreach (MethodInfo m in MenuMethods())
                foreach (MenuItem a in m.GetCustomAttributes<MenuItem>())
                    if (!a.validate && a.menuItem == menuItemPath) { Engine.Call(null, m); return true; }
            Debug.LogError("ExecuteMenuItem failed because there is no menu named '" + menuItemPath + "'");
            return false;
        }

        /// <summary>Host: the paths of every menu item, for a menu listing.</summary>
        public static List<string> StandInMenuPaths()
        {
            var l = new List<string>();
            foreach (MethodInfo m in MenuMethods())
                foreach (MenuItem a in m.GetCustomAttributes<MenuItem>()) if (!a.validate) l.Add(a.menuItem);
            return l;
        }

        static IEnumerable<MethodInfo> MenuMethods()
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // only assemblies that can hold menu items: this one and those built against it
                if (asm != typeof(MenuItem).Assembly && !Array.Exists(asm.GetReferencedAssemblies(), n => n.Name == typeof(MenuItem).Assembly.GetName().Name)) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                    if (t != null)
                        foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (m.IsDefined(typeof(MenuItem), false)) yield return m;
            }
        }
    }

    public static class EditorUtility
    {
        /// <summary>Host/test: the answers of the next dialogs (true = ok); an empty queue answers ok.</summary>
        public static readonly Queue<bool> standInAnswers = new Queue<bool>();

        public static bool DisplayDialog(string title, string message, string ok, string cancel = "")
        {
            bool answer = standInAnswers.Count == 0 || standInAnswers.Dequeue();
            Debug.Log("Dialog \"" + title + "\": " + message + " [" + ok + (string.IsNullOrEmpty(cancel) ? "" : " / " + cancel) + "] -> " + (answer ? ok : cancel));
            return answer;
        }
    }
}
