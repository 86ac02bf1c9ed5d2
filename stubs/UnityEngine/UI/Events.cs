// 替身：Unity 的 UnityEvent 系列（stand-in for UnityEngine.Events: UnityEvent, UnityEvent<T..>, UnityAction, persistent calls）
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum PersistentListenerMode { EventDefined = 0, Void = 1, Object = 2, Int = 3, Float = 4, String = 5, Bool = 6 }
    public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

    /// <summary>One Inspector listener: a target object, a method name and an optional fixed argument.</summary>
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal UnityEngine.Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal object m_Argument;
        [SerializeField] internal PersistentListenerMode m_Mode = PersistentListenerMode.EventDefined;
        [SerializeField] internal UnityEventCallState m_CallState = UnityEventCallState.RuntimeOnly;

        [NonSerialized] object m_ResolvedTarget;
        [NonSerialized] MethodInfo m_Method;
        [NonSerialized] object[] m_FixedArgs;
        [NonSerialized] bool m_Dynamic, m_Resolved;

        public UnityEngine.Object target => m_Target;
        public string methodName => m_MethodName;
        public PersistentListenerMode mode => m_Mode;

        internal PersistentCall Copy(Func<UnityEngine.Object, UnityEngine.Object> remap) => new PersistentCall
        {
            m_Target = remap != null && !ReferenceEquals(m_Target, null) ? remap(m_Target) : m_Target,
            m_MethodName = m_MethodName,
            m_Argument = m_Argument is UnityEngine.Object o && remap != null ? remap(o) : m_Argument,
            m_Mode = m_Mode,
            m_CallState = m_CallState,
        };

        static IEnumerable<MethodInfo> MethodsNamed(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition) yield return m;
        }

        internal static bool TryConvert(object value, Type to, out object result)
        {
            result = null;
            if (value == null) { result = to.IsValueType ? Activator.CreateInstance(to) : null; return true; }
            if (to.IsInstanceOfType(value)) { result = value; return true; }
            try
            {
                if (value is string s)
                {
                    if (to.IsEnum) { result = Enum.Parse(to, s.Trim(), true); return true; }
                    if (to == typeof(bool)) { result = s.Trim() == "1" || bool.Parse(s.Trim()); return true; }
                    if (typeof(IConvertible).IsAssignableFrom(to)) { result = Convert.ChangeType(s.Trim(), to, CultureInfo.InvariantCulture); return true; }
                    return false;
                }
                if (to == typeof(string)) { result = Convert.ToString(value, CultureInfo.InvariantCulture); return true; }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(to))
                {
                    result = to.IsEnum ? Enum.ToObject(to, value) : Convert.ChangeType(value, to, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Unity chooses the method from m_Mode and the parameter type stored with the call. This
        /// stub never reads m_Mode. It chooses only by whether m_Argument is null and by what the
        /// target declares.
        /// </summary>
        bool Resolve(Type[] eventTypes)
        {
            if (m_Resolved) return m_Method != null;
            m_Resolved = true;
            if (ReferenceEquals(m_Target, null) || string.IsNullOrEmpty(m_MethodName)) return false;
            var candidates = new List<object> { m_Target };
            // When the target is a GameObject, this stub also searches its components in order,
            // and the first object with a fitting method wins. Unity calls the method only on the
            // serialized target object itself.
            if (m_Target is GameObject go) candidates.AddRange(go.GetComponents<Component>());
            foreach (object t in candidates)
            {
                MethodInfo zero = null, dynamic = null;
                var ones = new List<MethodInfo>();
                foreach (MethodInfo m in MethodsNamed(t.GetType(), m_MethodName))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) zero ??= m;
                    if (ps.Length == 1) ones.Add(m);
                    if (dynamic == null && ps.Length == eventTypes.Length && ps.Length > 0)
                    {
                        bool ok = true;
                        for (int i = 0; i < ps.Length; i++) ok &= ps[i].ParameterType.IsAssignableFrom(eventTypes[i]);
                        if (ok) dynamic = m;
                    }
                }
                if (m_Argument != null)
                {
                    // This stub accepts any one-parameter overload that the stored argument
                    // converts to, for example the string "1" for a bool parameter. Unity binds
                    // only a parameter of the type that the call's mode names, with no conversion.
                    foreach (MethodInfo m in ones)
                        if (TryConvert(m_Argument, m.GetParameters()[0].ParameterType, out object arg)) { m_Method = m; m_FixedArgs = new[] { arg }; break; }
                }
                else if (dynamic != null) { m_Method = dynamic; m_Dynamic = true; }
                // This stub falls back to a zero-parameter method even when an argument was given
                // but no overload took it. In Unity, only a call in Void mode binds a method with
                // no parameters.
                if (m_Method == null && zero != null) { m_Method = zero; m_FixedArgs = Array.Empty<object>(); }
                // No argument given for a one-parameter method: Unity passes the argument type's default value.
                if (m_Method == null && m_Argument == null && ones.Count > 0 && TryConvert(null, ones[0].GetParameters()[0].ParameterType, out object def))
                { m_Method = ones[0]; m_FixedArgs = new[] { def }; }
                if (m_Method != null) { m_ResolvedTarget = t; return true; }
            }
            Debug.LogWarning("UnityEvent: no method '" + m_MethodName + "' on " + m_Target.name + " (" + m_Target.GetType().Name + ")");
            return false;
        }

        internal void Invoke(Type[] eventTypes, object[] args)
        {
            // This stub runs both EditorAndRuntime and RuntimeOnly calls at all times. Unity skips
            // RuntimeOnly calls outside Play Mode.
            if (m_CallState == UnityEventCallState.Off || m_Target == null) return;   // destroyed targets are skipped
            if (!Resolve(eventTypes)) return;
            if (m_ResolvedTarget is UnityEngine.Object uo && uo == null) return;
            try { m_Method.Invoke(m_ResolvedTarget, m_Dynamic ? args : m_FixedArgs); }
            catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    /// <summary>Base of all UnityEvents: persistent (Inspector/prefab) calls first, then runtime listeners.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] List<Delegate> m_RuntimeCalls = new List<Delegate>();

        protected abstract Type[] EventArgumentTypes { get; }

        List<Delegate> Runtime => m_RuntimeCalls ??= new List<Delegate>();
        List<PersistentCall> Persistent => m_PersistentCalls ??= new List<PersistentCall>();

        protected void AddCall(Delegate call) { if (call != null) Runtime.Add(call); }
        protected void RemoveCall(Delegate call) { Runtime.RemoveAll(d => d.Equals(call)); }
        public void RemoveAllListeners() => Runtime.Clear();

        public int GetPersistentEventCount() => Persistent.Count;
        public UnityEngine.Object GetPersistentTarget(int index) => index >= 0 && index < Persistent.Count ? Persistent[index].m_Target : null;
        public string GetPersistentMethodName(int index) => index >= 0 && index < Persistent.Count ? Persistent[index].m_MethodName : string.Empty;

        /// <summary>StandIn hook (prefab reader): adds an Inspector-style listener. A null argument means the
        /// event's own arguments (or none); otherwise it is converted to the method's parameter type.</summary>
        public void AddPersistentListener(UnityEngine.Object target, string methodName, object argument)
        {
            Persistent.Add(new PersistentCall
            {
                m_Target = target,
                m_MethodName = methodName,
                m_Argument = argument,
                m_Mode = argument == null ? PersistentListenerMode.EventDefined : ModeOf(argument),
            });
        }

        static PersistentListenerMode ModeOf(object a) => a switch
        {
            UnityEngine.Object _ => PersistentListenerMode.Object,
            int _ => PersistentListenerMode.Int,
            float _ => PersistentListenerMode.Float,
            bool _ => PersistentListenerMode.Bool,
            _ => PersistentListenerMode.String,
        };

        /// <summary>StandIn hook (Instantiate): after a member copy, give this event its own persistent-call list
        /// with targets passed through remap; runtime listeners are not copied, as in Unity.</summary>
        public void CloneRemapped(Func<UnityEngine.Object, UnityEngine.Object> remap)
        {
            var calls = new List<PersistentCall>();
            if (m_PersistentCalls != null)
                foreach (PersistentCall c in m_PersistentCalls) if (c != null) calls.Add(c.Copy(remap));
            m_PersistentCalls = calls;
            m_RuntimeCalls = new List<Delegate>();
        }

        static bool AllowInvoke(Delegate d)
        {
            object target = d.Target;
            if (target is UnityEngine.Object uo) return uo != null;
            return true;
        }

        protected void InvokeAll(object[] args, Action<Delegate> runtimeInvoke)
        {
            Type[] types = EventArgumentTypes;
            foreach (PersistentCall c in Persistent.ToArray()) c.Invoke(types, args);
            foreach (Delegate d in Runtime.ToArray()) if (AllowInvoke(d)) runtimeInvoke(d);
        }

        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        static readonly Type[] s_Types = Type.EmptyTypes;
        protected override Type[] EventArgumentTypes => s_Types;
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() => InvokeAll(Array.Empty<object>(), d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        static readonly Type[] s_Types = { typeof(T0) };
        protected override Type[] EventArgumentTypes => s_Types;
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        static readonly Type[] s_Types = { typeof(T0), typeof(T1) };
        protected override Type[] EventArgumentTypes => s_Types;
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        static readonly Type[] s_Types = { typeof(T0), typeof(T1), typeof(T2) };
        protected override Type[] EventArgumentTypes => s_Types;
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => InvokeAll(new object[] { arg0, arg1, arg2 }, d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2));
    }
}
