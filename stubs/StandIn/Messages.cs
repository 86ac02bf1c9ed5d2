// 替身：Unity 的消息调用（stand-in for Unity's message dispatch: life-cycle methods and SendMessage by name, cached per type）
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace StandIn
{
    internal static class Messages
    {
        internal sealed class Callbacks
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit;
        }

        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, Callbacks> s_callbacks = new Dictionary<Type, Callbacks>();
        static readonly Dictionary<(Type, string), MethodInfo[]> s_byName = new Dictionary<(Type, string), MethodInfo[]>();

        internal static Callbacks For(Type t)
        {
            lock (s_callbacks)
            {
                if (s_callbacks.TryGetValue(t, out Callbacks cb)) return cb;
                cb = new Callbacks
                {
                    Awake = Find0(t, "Awake"), OnEnable = Find0(t, "OnEnable"), Start = Find0(t, "Start"),
                    Update = Find0(t, "Update"), LateUpdate = Find0(t, "LateUpdate"), FixedUpdate = Find0(t, "FixedUpdate"),
                    OnDisable = Find0(t, "OnDisable"), OnDestroy = Find0(t, "OnDestroy"), OnApplicationQuit = Find0(t, "OnApplicationQuit"),
                };
                s_callbacks[t] = cb;
                return cb;
            }
        }

        static MethodInfo Find0(Type t, string name)
        {
            foreach (MethodInfo m in Methods(t, name)) if (m.GetParameters().Length == 0) return m;
            return null;
        }

        /// <summary>Instance methods of that name with at most one parameter, most derived first, any access.</summary>
        static MethodInfo[] Methods(Type t, string name)
        {
            lock (s_byName)
            {
                if (s_byName.TryGetValue((t, name), out MethodInfo[] found)) return found;
                var list = new List<MethodInfo>();
                for (Type c = t; c != null && c != typeof(Component) && c != typeof(UnityEngine.Object) && c != typeof(object); c = c.BaseType)
                    foreach (MethodInfo m in c.GetMethods(Declared))
                        if (m.Name == name && !m.IsGenericMethodDefinition && !m.IsAbstract && m.GetParameters().Length <= 1
                            && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition() && x.GetParameters().Length == m.GetParameters().Length))
                            list.Add(m);
                found = list.ToArray();
                s_byName[(t, name)] = found;
                return found;
            }
        }

        /// <summary>The method a message with this value reaches, or null.</summary>
        static MethodInfo Pick(Type t, string name, object value, out object[] args)
        {
            MethodInfo zero = null, one = null;
            foreach (MethodInfo m in Methods(t, name))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0) zero ??= m;
                else if (one == null)
                {
                    Type pt = ps[0].ParameterType;
                    if (value == null ? (!pt.IsValueType || Nullable.GetUnderlyingType(pt) != null) : pt.IsInstanceOfType(value)) one = m;
                }
            }
            if (one != null && (value != null || zero == null)) { args = new[] { value }; return one; }
            args = null;
            return zero;
        }

        /// <summary>SendMessage on one GameObject: every MonoBehaviour with the method gets it. True if any did.</summary>
        internal static bool Send(GameObject go, string method, object value)
        {
            if (!UnityEngine.Object.IsAlive(go) || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (Component c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_destroyed) continue;
                MethodInfo m = Pick(c.GetType(), method, value, out object[] args);
                if (m == null) continue;
                any = true;
                Engine.Call(c, m, args);
            }
            return any;
        }

        /// <summary>Invoke(): the parameterless method by name.</summary>
        internal static void CallByName(MonoBehaviour mb, string method)
        {
            MethodInfo m = Find0(mb.GetType(), method);
            if (m == null) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + method + " couldn't be called."); return; }
            Engine.Call(mb, m);
        }

        /// <summary>StartCoroutine(string[, value]): calls the IEnumerator method by name.</summary>
        internal static IEnumerator CallForEnumerator(MonoBehaviour mb, string method, object value)
        {
            MethodInfo m = Pick(mb.GetType(), method, value, out object[] args);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) return null;
            return Engine.Call(mb, m, args) as IEnumerator;
        }
    }
}
