// 替身：Unity 的预制体/资源反序列化（stand-in for Unity's prefab and asset import: the XML prefab format of the stand-in）
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>Reads prefab files (the format is in the README's stand-ins section); loads asset files for Resources, bundles and scenes.</summary>
    public static class PrefabReader
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Dictionary<string, GameObject[]> s_prefabs = new Dictionary<string, GameObject[]>();
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        sealed class Context
        {
            public string dir;
            public readonly List<GameObject> roots = new List<GameObject>();
            public readonly HashSet<Component> made = new HashSet<Component>();
            public readonly List<(object target, XElement element)> fieldJobs = new List<(object, XElement)>();
        }

        // =================== prefabs ===================

        /// <summary>Reads a prefab file. intoScene=false: the asset hierarchy (cached per file, no callbacks);
        /// intoScene=true: new roots in the scene, woken (Awake/OnEnable) after every field of every object is set.</summary>
        public static GameObject[] Read(string file, bool intoScene)
        {
            string full = PathUtil.ResolveFile(Path.GetFullPath(file)) ?? Path.GetFullPath(file);
            if (!intoScene && s_prefabs.TryGetValue(full, out GameObject[] cached) && Array.TrueForAll(cached, g => g != null)) return cached;
            XDocument doc = XDocument.Load(full);
            var ctx = new Context { dir = Path.GetDirectoryName(full) };
            foreach (XElement ge in doc.Root.Elements("GameObject")) ctx.roots.Add(Build(ge, null, ctx));
            foreach (var (target, element) in ctx.fieldJobs)
            {
                try { ApplyFields(target, element, ctx); }
                catch (Exception e) { Debug.LogWarning("PrefabReader: " + full + ": " + e.Message); }
            }
            foreach (Component c in ctx.made) if (c.GetType().Assembly != typeof(Object).Assembly) FillUnsetFields(c, 0);
            GameObject[] roots = ctx.roots.ToArray();
            if (intoScene) Engine.AddHierarchiesToScene(roots);
            else s_prefabs[full] = roots;
            return roots;
        }

        static GameObject Build(XElement ge, Transform parent, Context ctx)
        {
            var go = new GameObject((string)ge.Attribute("name") ?? "GameObject", false);
            go.m_activeSelf = ParseBool((string)ge.Attribute("active"), true);
            string layer = (string)ge.Attribute("layer");
            if (!string.IsNullOrEmpty(layer)) go.layer = int.TryParse(layer, out int l) ? l : Math.Max(0, LayerMask.NameToLayer(layer));
            if (ge.Attribute("tag") != null) go.tag = (string)ge.Attribute("tag");
            if (!(parent is null)) Engine.Reparent(go.m_transform, parent);
            foreach (XElement e in ge.Elements())
            {
                switch (e.Name.LocalName)
                {
                    case "Transform": SetTransform(go.m_transform, e); break;
                    case "RectTransform":
                        Type rtType = FindType("UnityEngine.RectTransform");
                        SetTransform(rtType == null ? go.m_transform : (Transform)Engine.AttachComponent(go, rtType), e);
                        break;
                    case "GameObject": Build(e, go.m_transform, ctx); break;
                    case "Component": AddComponent(go, e, ctx); break;
                }
            }
            return go;
        }

        static void SetTransform(Transform t, XElement e)
        {
            foreach (XAttribute a in e.Attributes())
            {
                string v = a.Value;
                switch (a.Name.LocalName)
                {
                    case "position": t.localPosition = (Vector3)ParseValue(typeof(Vector3), v); break;
                    case "rotation": t.localRotation = (Quaternion)ParseValue(typeof(Quaternion), v); break;
                    case "scale": t.localScale = (Vector3)ParseValue(typeof(Vector3), v); break;
                    default:
                        MemberInfo m = FindMember(t.GetType(), a.Name.LocalName);
                        if (m == null) Debug.LogWarning("PrefabReader: " + t.GetType().Name + " has no member '" + a.Name.LocalName + "'");
                        else SetMember(t, m, ParseValue(MemberType(m), v));
                        break;
                }
            }
        }

        static void AddComponent(GameObject go, XElement e, Context ctx)
        {
            string typeName = (string)e.Attribute("type");
            Type type = FindType(typeName);
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogWarning("PrefabReader: unknown component type '" + typeName + "' on " + go.name);
                return;
            }
            Component comp = null;
            if (typeof(Transform).IsAssignableFrom(type)) comp = Engine.AttachComponent(go, type);
            else
            {
                // a component added earlier only because another one required it is taken over
                foreach (Component c in go.m_components)
                    if (c.GetType() == type && !ctx.made.Contains(c)) { comp = c; break; }
                comp ??= Engine.AddComponent(go, type);
            }
            if (comp is null) return;
            ctx.made.Add(comp);
            if (comp is Behaviour b && e.Attribute("enabled") != null) b.m_enabled = ParseBool((string)e.Attribute("enabled"), true);
            ctx.fieldJobs.Add((comp, e));
        }

        // =================== fields ===================

        /// <summary>As Unity's deserializer, a serialized field the file leaves out is never null: "" for strings, empty arrays
        /// and lists, a new UnityEvent or [Serializable] class (whose own fields are filled the same way).</summary>
        static void FillUnsetFields(object target, int depth)
        {
            // Nesting stops once depth passes 7, so Serializable objects are filled at most eight
            // levels deep, while Unity's serializer goes down to ten levels.
            if (depth > 7) return;
            foreach (FieldInfo f in Cloner.SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                object v = f.GetValue(target);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (!typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null) v = Activator.CreateInstance(t);
                    else continue;
                    f.SetValue(target, v);
                }
                if (v is IList list && !(v is string)) { foreach (object item in list) if (item != null && IsPlainSerializable(item.GetType())) FillUnsetFields(item, depth + 1); }
                else if (IsPlainSerializable(t)) FillUnsetFields(v, depth + 1);
            }
        }

        static bool IsPlainSerializable(Type t) => !t.IsValueType && !typeof(Object).IsAssignableFrom(t) && !typeof(UnityEventBase).IsAssignableFrom(t)
            && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;

        static void ApplyFields(object target, XElement parent, Context ctx)
        {
            foreach (XElement fe in parent.Elements("Field"))
            {
                string name = (string)fe.Attribute("name");
                MemberInfo m = FindMember(target.GetType(), name);
                if (m == null) { Debug.LogWarning("PrefabReader: " + target.GetType().Name + " has no field '" + name + "'"); continue; }
                try
                {
                    object current = m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).CanRead ? ((PropertyInfo)m).GetValue(target) : null;
                    SetMember(target, m, FieldValue(MemberType(m), fe, current, ctx));
                }
                catch (Exception ex) { Debug.LogWarning("PrefabReader: field " + target.GetType().Name + "." + name + ": " + ex.Message); }
            }
        }

        static object FieldValue(Type type, XElement e, object current, Context ctx)
        {
            string refPath = (string)e.Attribute("ref"), asset = (string)e.Attribute("asset"), value = (string)e.Attribute("value");
            if (refPath != null) return ObjectFor(Resolve(refPath, ctx), type);
            if (asset != null)
            {
                string path = Path.Combine(ctx.dir, asset.Replace('\\', '/'));
                if (type == typeof(string)) return File.Exists(path) ? File.ReadAllText(path) : "";
                if (type == typeof(byte[])) return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
                return LoadAsset(path, type);
            }
            if (typeof(UnityEventBase).IsAssignableFrom(type))
            {
                var ev = current as UnityEventBase ?? (UnityEventBase)Cloner.NewInstance(type);
                foreach (XElement call in e.Elements("Call")) AddCall(ev, call, ctx);
                return ev;
            }
            Type elem = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (elem != null && value == null)
            {
                var items = new List<object>();
                foreach (XElement item in e.Elements("Item")) items.Add(FieldValue(elem, item, null, ctx));
                if (type.IsArray)
                {
                    Array arr = Array.CreateInstance(elem, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object o in items) list.Add(o);
                return list;
            }
            if (e.Element("Field") != null)
            {
                object obj = current ?? Cloner.NewInstance(type);
                ApplyFields(obj, e, ctx);
                return obj;
            }
            if (value != null) return ParseValue(type, value);
            return current ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
        }

        static void AddCall(UnityEventBase ev, XElement call, Context ctx)
        {
            GameObject go = Resolve((string)call.Attribute("target"), ctx);
            string typeName = (string)call.Attribute("type"), method = (string)call.Attribute("method"), arg = (string)call.Attribute("arg");
            Object target = go;
            if (!string.IsNullOrEmpty(typeName) && !(go is null))
            {
                Type t = FindType(typeName);
                target = t == null ? null : ObjectFor(go, t);
            }
            if (target is null) { Debug.LogWarning("PrefabReader: listener target '" + call.Attribute("target") + "' not found"); return; }
            object argument = null;
            if (arg != null)
            {
                argument = arg;
                for (Type c = target.GetType(); c != null && argument is string; c = c.BaseType)
                    foreach (MethodInfo mi in c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        ParameterInfo[] ps = mi.GetParameters();
                        if (mi.Name != method || ps.Length != 1) continue;
                        Type pt = ps[0].ParameterType;
                        // the overload whose parameter type the text reads as (SetActiveParamItem "ref": string, not int)
                        try { argument = typeof(Object).IsAssignableFrom(pt) ? ObjectFor(Resolve(arg, ctx), pt) : ParseValue(pt, arg); }
                        catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException) { continue; }
                        break;
                    }
            }
            ev.AddPersistentListener(target, method, argument);
        }

        static GameObject Resolve(string path, Context ctx)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string p = path.Replace('\\', '/').Trim('/');
            int slash = p.IndexOf('/');
            string first = slash < 0 ? p : p.Substring(0, slash);
            foreach (GameObject root in ctx.roots)
            {
                if (root.name != first) continue;
                Transform t = slash < 0 ? root.m_transform : root.m_transform.Find(p.Substring(slash + 1));
                if (!(t is null)) return t.m_gameObject;
            }
            Debug.LogWarning("PrefabReader: no object at '" + path + "'");
            return null;
        }

        static Object ObjectFor(GameObject go, Type type)
        {
            if (go is null) return null;
            if (type.IsAssignableFrom(typeof(GameObject))) return go;
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface) return go.GetComponent(type);
            return null;
        }

        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MemberInfo> s_members = new Dictionary<(Type, string), MemberInfo>();

        /// <summary>A serialized field of that name (walking base classes), else a settable public property.</summary>
        static MemberInfo FindMember(Type t, string name)
        {
            if (name == null) return null;
            lock (s_members)
            {
                if (s_members.TryGetValue((t, name), out MemberInfo found)) return found;
                for (Type c = t; c != null && found == null; c = c.BaseType)
                {
                    FieldInfo f = c.GetField(name, AnyInstance);
                    if (f != null && !f.IsStatic && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false) || c.Assembly == typeof(Object).Assembly))
                        found = f;
                }
                if (found == null)
                {
                    PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
                    if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0) found = p;
                }
                s_members[(t, name)] = found;
                return found;
            }
        }
        static Type MemberType(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
        static void SetMember(object target, MemberInfo m, object v)
        {
            if (m is FieldInfo f) f.SetValue(target, v); else ((PropertyInfo)m).SetValue(target, v);
        }

        // =================== values ===================

        static bool ParseBool(string s, bool def) =>
            string.IsNullOrEmpty(s) ? def : s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);

        static float[] Numbers(string s)
        {
            string[] parts = s.Trim().Trim('(', ')').Split(',');
            var r = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++) r[i] = float.Parse(parts[i].Trim(), NumberStyles.Float, Inv);
            return r;
        }

        /// <summary>Text to a value of type t: numbers, bool, string, enum by name, vectors "x,y,z", Color "r,g,b,a"
        /// or "#RRGGBB[AA]", Rect "x,y,w,h", Quaternion as euler "x,y,z", Bounds "cx,cy,cz,sx,sy,sz", LayerMask.</summary>
        public static object ParseValue(Type t, string s)
        {
            if (t == typeof(string) || t == typeof(object)) return s;
            Type under = Nullable.GetUnderlyingType(t);
            if (under != null) return string.IsNullOrEmpty(s) ? null : ParseValue(under, s);
            if (t == typeof(bool)) return ParseBool(s, false);
            if (t.IsEnum)
                return long.TryParse(s, out long n) ? Enum.ToObject(t, n) : Enum.Parse(t, s.Replace('|', ','), true);
            if (t == typeof(char)) return s.Length > 0 ? s[0] : '\0';
            if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(s.Trim(), t, Inv);
            if (t == typeof(LayerMask))
            {
                if (int.TryParse(s, out int mask)) return (LayerMask)mask;
                return (LayerMask)LayerMask.GetMask(s.Split('|', ','));
            }
            if (t == typeof(Color) && s.StartsWith("#"))
                return ColorUtilityParse(s);
            if (typeof(Object).IsAssignableFrom(t)) return null;
            float[] f = Numbers(s);
            if (t == typeof(Quaternion))
                return f.Length == 4 ? new Quaternion(f[0], f[1], f[2], f[3]) : Quaternion.Euler(f[0], f[1], f.Length > 2 ? f[2] : 0f);
            if (t == typeof(Bounds))
                return new Bounds(new Vector3(f[0], f[1], f[2]), new Vector3(f[3], f[4], f[5]));
            foreach (ConstructorInfo c in t.GetConstructors())
            {
                ParameterInfo[] ps = c.GetParameters();
                if (ps.Length != f.Length || !Array.TrueForAll(ps, p => p.ParameterType.IsPrimitive)) continue;
                var args = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++) args[i] = Convert.ChangeType(f[i], ps[i].ParameterType, Inv);
                return c.Invoke(args);
            }
            throw new FormatException("cannot read '" + s + "' as " + t.Name);
        }

        static Color ColorUtilityParse(string s)
        {
            string h = s.TrimStart('#');
            float B(int i) => Convert.ToInt32(h.Substring(i, 2), 16) / 255f;
            return new Color(B(0), B(2), B(4), h.Length >= 8 ? B(6) : 1f);
        }

        // =================== types ===================

        /// <summary>A type by full name from any loaded assembly (also the host's referenced ones).</summary>
        public static Type FindType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName)) return null;
            lock (s_types)
            {
                if (s_types.TryGetValue(fullName, out Type t)) return t;
                t = Search(fullName);
                if (t == null)
                {
                    Assembly entry = Assembly.GetEntryAssembly();
                    if (entry != null)
                        foreach (AssemblyName an in entry.GetReferencedAssemblies())
                            try { Assembly.Load(an); } catch (Exception) { }
                    t = Search(fullName);
                }
                s_types[fullName] = t;
                return t;
            }
            static Type Search(string name)
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type t = a.GetType(name, false);
                    if (t != null) return t;
                }
                return null;
            }
        }

        // =================== assets ===================

        internal static bool IsSceneType(Type t) => t != null && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t));

        static readonly string[] ImageExt = { ".png", ".jpg", ".jpeg", ".bmp", ".tga", ".gif", ".psd" };
        static readonly string[] AudioExt = { ".wav", ".mp3", ".ogg", ".aif", ".aiff" };

        /// <summary>An asset file as an object of the asked type (cached by path and type); a missing file gives a
        /// blank placeholder (null for prefab types).</summary>
        public static Object LoadAsset(string fullPath, Type type)
        {
            string path = Path.GetFullPath(fullPath);
            path = PathUtil.ResolveFile(path) ?? path;
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (type == null || type == typeof(Object))
                type = ext == ".prefab" ? typeof(GameObject)
                     : Array.IndexOf(ImageExt, ext) >= 0 ? FindType("UnityEngine.Texture2D")
                     : Array.IndexOf(AudioExt, ext) >= 0 ? typeof(AudioClip)
                     : ext == ".mat" ? typeof(Material) : typeof(TextAsset);
            bool exists = File.Exists(path);
            if (IsSceneType(type))
            {
                if (!exists) return null;
                GameObject[] roots = Read(path, false);
                return roots.Length == 0 ? null : type == typeof(GameObject) ? roots[0] : roots[0].GetComponent(type);
            }
            string key = path + "|" + type.FullName;
            if (s_assets.TryGetValue(key, out Object cached) && cached != null) return cached;
            byte[] bytes = exists ? File.ReadAllBytes(path) : null;
            string name = Path.GetFileNameWithoutExtension(path);
            Object result = MakeAsset(type, path, name, bytes);
            if (result is null) return null;
            result.name = name;
            s_assets[key] = result;
            return result;
        }

        static Object MakeAsset(Type type, string path, string name, byte[] bytes)
        {
            if (typeof(TextAsset).IsAssignableFrom(type)) return new TextAsset(bytes ?? new byte[0]);
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                var tex = new Texture2D(2, 2);
                if (bytes != null && !tex.LoadImage(bytes)) Debug.LogWarning("PrefabReader: cannot decode image " + path);
                return tex;
            }
            if (type == typeof(Sprite))
            {
                var tex = (Texture2D)LoadAsset(path, typeof(Texture2D));
                // The file's import settings (pivot, border, sprite mode, pixels per unit) are not
                // read: every sprite covers the whole texture with its pivot at the centre. Unity
                // builds sprites from those settings.
                return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            if (type == typeof(AudioClip))
            {
                // Only the length and format come from the file; AudioClip.Create is given no
                // sample data. The clip therefore holds no decoded sound, unlike a clip Unity
                // imports from the same file.
                ReadWav(bytes, out int samples, out int channels, out int frequency);
                return AudioClip.Create(name, samples, channels, frequency, false);
            }
            // The .mat file's contents are never read: each material is new, on whatever
            // Shader.Find returns for "Standard". Unity instead restores the saved shader and
            // property values.
            if (type == typeof(Material)) return new Material(Shader.Find("Standard"));
            // The shader is looked up by the asset's file name. Unity names a shader by the name
            // declared inside its source, so the two can differ.
            if (type == typeof(Shader)) return Shader.Find(name);
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
            return (Object)Cloner.NewInstance(type);
        }

        /// <summary>Length and format from a WAV header; other audio files are estimated at 128 kbit/s.</summary>
        internal static void ReadWav(byte[] b, out int samples, out int channels, out int frequency)
        {
            samples = 1; channels = 1; frequency = 44100;
            if (b == null) return;
            if (b.Length >= 12 && Encoding.ASCII.GetString(b, 0, 4) == "RIFF" && Encoding.ASCII.GetString(b, 8, 4) == "WAVE")
            {
                int bits = 16, pos = 12;
                while (pos + 8 <= b.Length)
                {
                    string id = Encoding.ASCII.GetString(b, pos, 4);
                    int size = BitConverter.ToInt32(b, pos + 4);
                    if (id == "fmt " && pos + 24 <= b.Length)
                    {
                        channels = Math.Max(1, (int)BitConverter.ToInt16(b, pos + 10));
                        frequency = Math.Max(1, BitConverter.ToInt32(b, pos + 12));
                        bits = Math.Max(8, (int)BitConverter.ToInt16(b, pos + 22));
                    }
                    else if (id == "data")
                    {
                        int data = Math.Min(size, b.Length - pos - 8);
                        samples = Math.Max(1, data / (channels * (bits / 8)));
                        return;
                    }
                    pos += 8 + size + (size & 1);
                }
                return;
            }
            // Files that are not WAV are not decoded; their length is estimated as if they were
            // 128 kbit/s audio at the default 44100 Hz, mono. For example, a 160000-byte MP3 gives
            // 160000 * 44100 / 16000 = 441000 samples, about 10 seconds, whatever its real length.
            // Unity reads the true length from the decoded file.
            samples = Math.Max(1, (int)(b.LongLength * frequency / 16000));
        }

        internal static void Forget(Object asset)
        {
            foreach (string k in new List<string>(s_assets.Keys)) if (ReferenceEquals(s_assets[k], asset)) s_assets.Remove(k);
            foreach (string k in new List<string>(s_prefabs.Keys))
                if (Array.Exists(s_prefabs[k], g => ReferenceEquals(g, asset) || (asset is Component c && ReferenceEquals(c.m_gameObject, g))))
                    s_prefabs.Remove(k);
        }

        internal static void ClearCache() { s_assets.Clear(); s_prefabs.Clear(); }
    }

    /// <summary>Case-insensitive path lookup (the project's paths were written on Windows).</summary>
    internal static class PathUtil
    {
        internal static string ResolveDirectory(string root, string relative)
        {
            string dir = root;
            if (!Directory.Exists(dir)) return null;
            if (string.IsNullOrEmpty(relative)) return dir;
            foreach (string part in relative.Split('/'))
            {
                if (part.Length == 0 || part == ".") continue;
                string next = Path.Combine(dir, part);
                if (!Directory.Exists(next))
                {
                    next = null;
                    foreach (string d in Directory.GetDirectories(dir))
                        if (string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase)) { next = d; break; }
                    if (next == null) return null;
                }
                dir = next;
            }
            return dir;
        }

        /// <summary>The existing file matching path (ignoring case), or null.</summary>
        internal static string ResolveFile(string path)
        {
            if (File.Exists(path)) return path;
            string dir = Path.GetDirectoryName(path);
            string root = Path.GetPathRoot(path);
            string found = ResolveDirectory(root, dir.Substring(root.Length).Replace('\\', '/'));
            if (found == null) return null;
            foreach (string f in Directory.GetFiles(found))
                if (string.Equals(Path.GetFileName(f), Path.GetFileName(path), StringComparison.OrdinalIgnoreCase)) return f;
            return null;
        }
    }
}
