// 替身：Unity 的 SceneManager 与 Scene（stand-in for UnityEngine.SceneManagement: scenes come from loaded scene AssetBundles）
using System;
using System.IO;
using StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        public string name { get; internal set; }
        public string path { get; internal set; }
        public bool isLoaded { get; internal set; }
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        static Scene s_active = new Scene { name = "StartScene", path = "", isLoaded = true };

        /// <summary>Back to the start scene (StandIn.Engine.Reset).</summary>
        internal static void Reset() => s_active = new Scene { name = "StartScene", path = "", isLoaded = true };

        public static Scene GetActiveScene() => s_active;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The scene is read before this call returns. In Unity, LoadScene finishes only in the
        /// next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Load(sceneName, mode);

        /// <summary>Loads the scene in the next frame (after Update); the operation is done then.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (AssetBundle.FindSceneFile(sceneName) == null) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded"); return null; }
            var op = new SceneLoadOperation();
            Action step = null;
            step = () => { Engine.frameUpdate -= step; Load(sceneName, mode); op.Finish(); };
            Engine.frameUpdate += step;
            return op;
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            string file = AssetBundle.FindSceneFile(sceneName);
            if (file == null) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded"); return; }
            if (mode == LoadSceneMode.Single)
                foreach (GameObject root in Engine.SceneRoots())
                    if (!Engine.IsDontDestroyOnLoad(root)) Object.Destroy(root);
            PrefabReader.Read(file, true);
            Scene s = new Scene { name = Path.GetFileNameWithoutExtension(sceneName), path = sceneName.EndsWith(".unity") ? sceneName : "Assets/" + sceneName + ".unity", isLoaded = true };
            if (mode == LoadSceneMode.Single) s_active = s;
        }

        sealed class SceneLoadOperation : AsyncOperation { internal void Finish() => SetDone(); }
    }
}
