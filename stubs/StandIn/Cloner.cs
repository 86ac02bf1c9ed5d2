// 替身：Unity 的 Instantiate 深拷贝（stand-in for Unity's object cloning and serialized-field rules）
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace StandIn
{
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_serializable = new Dictionary<Type, bool>();
        static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        // ---------------- serialization rules ----------------

        static bool IsEngineBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(object);

        /// <summary>The fields Unity would serialize on t (walking base classes): public or [SerializeField], not static,
        /// const, readonly or [NonSerialized], of a serializable type. Stand-in engine types also keep their private state.</summary>
        internal static FieldInfo[] SerializedFields(Type t)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(t, out FieldInfo[] found)) return found;
                var list = new List<FieldInfo>();
                for (Type c = t; c != null && !IsEngineBase(c); c = c.BaseType)
                    foreach (FieldInfo f in c.GetFields(Declared))
                    {
                        if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        bool marked = f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false)
                                      || c.Assembly == typeof(Object).Assembly;
                        if (marked && IsSerializableType(f.FieldType)) list.Add(f);
                    }
                found = list.ToArray();
                s_fields[t] = found;
                return found;
            }
        }

        internal static bool IsSerializableType(Type t)
        {
            lock (s_serializable)
            {
                if (s_serializable.TryGetValue(t, out bool ok)) return ok;
                s_serializable[t] = false;   // guards recursion
                ok = Compute(t);
                s_serializable[t] = ok;
                return ok;
            }
            static bool Compute(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
                if (typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
                if (t.IsPointer || t.IsByRef || typeof(Delegate).IsAssignableFrom(t)) return false;
                // An array or List whose element type is itself an array or List passes this
                // check, so such a field is copied here; Unity does not serialize nested
                // containers like these and leaves them out of a copy.
                if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
                // Every struct counts as serializable here, whether or not it has [Serializable];
                // Unity does not serialize a field of a custom struct that lacks [Serializable],
                // so its clone keeps default values there, while here the value is copied.
                if (t.IsValueType) return true;
                // A [SerializeReference] field of an interface or abstract type is rejected here,
                // so it is not copied; Unity serializes such a field by reference and copies its
                // value into the clone.
                if (t.IsInterface || t.IsAbstract || t == typeof(object)) return false;
                return IsCustomSerializable(t);
            }
        }

        static bool IsCustomSerializable(Type t) =>
            t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly
            && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);

        internal static object NewInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // ---------------- value copy with remapping ----------------

        internal static object CopyValue(object v, Func<Object, Object> remap, int depth = 0)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return remap(o);
                case string _: return v;
                case UnityEventBase ev:
                {
                    var copy = (UnityEventBase)s_memberwiseClone.Invoke(ev, null);
                    copy.CloneRemapped(remap);
                    return copy;
                }
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t == typeof(decimal)) return v;
            if (depth > 10) return null;
            if (v is Array arr)
            {
                Array na = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), remap, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) nl.Add(CopyValue(item, remap, depth + 1));
                return nl;
            }
            if (IsCustomSerializable(t))
            {
                object n = t.IsValueType ? v : NewInstance(t);
                foreach (FieldInfo f in SerializedFields(t)) f.SetValue(n, CopyValue(f.GetValue(v), remap, depth + 1));
                return n;
            }
            return v;   // plain structs (Vector3 …) are copied by value
        }

        internal static void CopyFields(object src, object dst, Func<Object, Object> remap)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
            {
                try { f.SetValue(dst, CopyValue(f.GetValue(src), remap)); }
                catch (Exception e) { Debug.LogWarning("Instantiate: field " + f.DeclaringType.Name + "." + f.Name + " not copied: " + e.Message); }
            }
        }

        // ---------------- Instantiate ----------------

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.m_gameObject;
            if (srcGo is null)
            {
                // a non-scene object (Material, ScriptableObject …): member copy, own identity
                Object asset = (Object)NewInstance(original.GetType());
                // Every instance field that is not static or readonly is copied shallowly,
                // serialized or not. Unity's Instantiate of an asset copies only serialized data,
                // so the other fields of its copy keep the values they got at construction.
                foreach (Type c in Chain(original.GetType()))
                    foreach (FieldInfo f in c.GetFields(Declared)) if (!f.IsStatic && !f.IsInitOnly) f.SetValue(asset, f.GetValue(original));
                CopyFields(original, asset, o => o);
                asset.name = original.name + "(Clone)";
                return asset;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(srcGo, map);
            Object Remap(Object o) => !(o is null) && map.TryGetValue(o, out Object r) ? r : o;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (!(pair.Key is Component sc)) continue;
                if (sc is Behaviour sb) ((Behaviour)pair.Value).m_enabled = sb.m_enabled;
                CopyFields(sc, pair.Value, Remap);
            }
            copy.name = srcGo.name + "(Clone)";

            Transform st = srcGo.m_transform, ct = copy.m_transform;
            if (!(parent is null)) Engine.Reparent(ct, parent);
            if (position.HasValue)
            {
                ct.position = position.Value;
                ct.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent is null || worldSpace)
            {
                Vector3 lossy = st.lossyScale, ps = parent is null ? Vector3.one : parent.lossyScale;
                ct.position = st.position;
                ct.rotation = st.rotation;
                if (!(parent is null)) ct.localScale = new Vector3(Div(lossy.x, ps.x), Div(lossy.y, ps.y), Div(lossy.z, ps.z));
            }
            if (parent is null || parent.m_gameObject.m_inScene) Engine.AddHierarchyToScene(copy);
            return map[original];
        }

        static float Div(float a, float b) => Math.Abs(b) < 1e-12f ? a : a / b;

        static IEnumerable<Type> Chain(Type t)
        {
            for (Type c = t; c != null && c != typeof(Object) && c != typeof(object); c = c.BaseType) yield return c;
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false) { layer = src.layer, tag = src.tag, isStatic = src.isStatic };
            go.m_activeSelf = src.m_activeSelf;
            map[src] = go;
            Transform st = src.m_transform;
            Transform ct = st.GetType() == typeof(Transform) ? go.m_transform : (Transform)Engine.AttachComponent(go, st.GetType());
            ct.m_localPosition = st.m_localPosition; ct.m_localRotation = st.m_localRotation; ct.m_localScale = st.m_localScale;
            map[st] = ct;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component n = Engine.AttachComponent(go, c.GetType());
                if (!(n is null)) map[c] = n;
            }
            foreach (Transform child in st.m_children)
                Engine.Reparent(CopyTree(child.m_gameObject, map).m_transform, ct);
            return go;
        }
    }
}
