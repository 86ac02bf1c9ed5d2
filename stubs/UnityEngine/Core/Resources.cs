// 替身：Unity 的 Resources 与 TextAsset（stand-in for UnityEngine.Resources/TextAsset: files under dataPath/Resources）
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using StandIn;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] m_bytes;
        string m_text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_text = text ?? ""; m_bytes = Encoding.UTF8.GetBytes(m_text); }
        internal TextAsset(byte[] bytes)
        {
            m_bytes = bytes ?? new byte[0];
            m_text = new UTF8Encoding(false).GetString(m_bytes);
            if (m_text.Length > 0 && m_text[0] == '\uFEFF') m_text = m_text.Substring(1);
        }
        public string text => m_text;
        public byte[] bytes => m_bytes;
        public override string ToString() => m_text;
    }

    public static class Resources
    {
        static string Root => Path.Combine(Application.dataPath ?? ".", "Resources");

        /// <summary>The file for a Resources path (no extension), prefabs for scene types, other files otherwise.</summary>
        internal static string FindFile(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string rel = path.Replace('\\', '/').Trim('/');
            string dir = PathUtil.ResolveDirectory(Root, Path.GetDirectoryName(rel)?.Replace('\\', '/'));
            if (dir == null) return null;
            string baseName = Path.GetFileName(rel);
            string prefab = null, other = null;
            foreach (string f in Directory.GetFiles(dir))
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.Equals(Path.GetFileNameWithoutExtension(f), baseName, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(Path.GetFileName(f), baseName, StringComparison.OrdinalIgnoreCase)) continue;
                if (f.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)) prefab ??= f; else other ??= f;
            }
            if (PrefabReader.IsSceneType(type)) return prefab;
            if (type == typeof(Object)) return prefab ?? other;
            return other;
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = FindFile(path, systemTypeInstance);
            return file == null ? null : PrefabReader.LoadAsset(file, systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T))) if (o is T t) list.Add(t);
            return list.ToArray();
        }
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var list = new List<Object>();
            string dir = PathUtil.ResolveDirectory(Root, (path ?? "").Replace('\\', '/').Trim('/'));
            if (dir == null) return list.ToArray();
            var files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            bool scene = PrefabReader.IsSceneType(systemTypeInstance);
            foreach (string f in files)
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                bool isPrefab = f.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase);
                if (systemTypeInstance != typeof(Object) && isPrefab != scene) continue;
                Object o = PrefabReader.LoadAsset(f, isPrefab && systemTypeInstance == typeof(Object) ? typeof(GameObject) : systemTypeInstance);
                if (o != null) list.Add(o);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Nothing is freed, and the operation is already done when it is returned, while Unity
        /// unloads unused assets in the background.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }
    }
}
