// 替身：Unity 的 AssetBundle（stand-in for UnityEngine.AssetBundle: one prefab-format XML file; a root element with a scene="Name" attribute makes it a scene bundle whose roots are the scene）
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using StandIn;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
        string m_file, m_scene;

        public bool isStreamedSceneAssetBundle => m_scene != null;

        /// <summary>Null (and an error log) when the file is missing or not a bundle, as Unity does.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            try
            {
                string full = Path.GetFullPath(path);
                XElement root = XDocument.Load(full).Root;
                if (root == null || root.Name.LocalName != "Prefab") throw new InvalidDataException("not a bundle");
                // Any XML file whose root is a Prefab element is accepted. Unlike Unity, loading
                // the same file twice gives a second bundle, where Unity logs an error and returns
                // null.
                var ab = new AssetBundle { m_file = full, m_scene = (string)root.Attribute("scene"), name = Path.GetFileName(full) };
                s_loaded.Add(ab);
                return ab;
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to open archive file: " + path + " (" + e.Message + ")");
                return null;
            }
        }

        GameObject[] Roots => isStreamedSceneAssetBundle ? new GameObject[0] : PrefabReader.Read(m_file, false);

        public string[] GetAllAssetNames() => Array.ConvertAll(Roots, r => ("assets/" + r.name + ".prefab").ToLowerInvariant());
        public string[] GetAllScenePaths() => isStreamedSceneAssetBundle ? new[] { "Assets/" + m_scene + ".unity" } : new string[0];

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type)
        {
            foreach (GameObject r in Roots)
                if (string.Equals(r.name, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals("assets/" + r.name + ".prefab", name, StringComparison.OrdinalIgnoreCase))
                    return As(r, type);
            return null;
        }
        public Object[] LoadAllAssets() => LoadAllAssets(typeof(Object));
        public T[] LoadAllAssets<T>() where T : Object => Array.ConvertAll(LoadAllAssets(typeof(T)), o => (T)o);
        public Object[] LoadAllAssets(Type type)
        {
            var l = new List<Object>();
            foreach (GameObject r in Roots) { Object o = As(r, type); if (o != null) l.Add(o); }
            return l.ToArray();
        }
        static Object As(GameObject r, Type type) => type == typeof(Object) || type == typeof(GameObject) ? r : r.GetComponent(type);

        /// <summary>
        /// The argument is ignored. Unlike Unity, Unload(true) destroys no objects already loaded
        /// from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) => s_loaded.Remove(this);

        /// <summary>No bundle loaded (StandIn.Engine.Reset, as at a new start).</summary>
        internal static void Reset() => s_loaded.Clear();

        internal static string FindSceneFile(string sceneNameOrPath)
        {
            foreach (AssetBundle ab in s_loaded)
                if (ab.isStreamedSceneAssetBundle && (ab.m_scene == sceneNameOrPath || ab.GetAllScenePaths()[0] == sceneNameOrPath)) return ab.m_file;
            return null;
        }
    }
}
