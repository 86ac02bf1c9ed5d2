using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace NorriVan
{
    /// <summary>
    /// 资源加载：文本、图片、资源包中的对象与场景。
    /// 相对地址在 StreamingAssets（或 persistentDataPath）中，绝对路径与 http(s)/file 地址原样使用；
    /// 网络上的资源包缓存在 persistentDataPath/SrcCache/&lt;Hash128(原地址)&gt;（SystemSetting.ClearCache(url) 删除它）
    /// </summary>
    public class ResManager : MonoBehaviour
    {
        public static ResManager Instance;

        private void Awake()
        {
            // Set in Awake, so Instance refers to the last ResManager to wake.
            Instance = this;
        }

        static bool IsWebUrl(string url)
        {
            return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        static string FullUrl(string root, string url)
        {
            if (IsWebUrl(url) || url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || Path.IsPathRooted(url))
            {
                return url;
            }
            return Path.Combine(root, url);
        }

        /// <summary>
        /// 读取文本（不缓存），相对地址在 StreamingAssets 中
        /// </summary>
        public IEnumerator LoadOnceTxtFromStreamingAssetsPath(string url, Action<string> loadedAction, Action<string> failAction)
        {
            // Returns the coroutine without starting it; the caller must run it, e.g. with
            // StartCoroutine.
            return LoadTxt(FullUrl(Application.streamingAssetsPath, url), loadedAction, failAction);
        }

        /// <summary>
        /// 读取文本（不缓存），相对地址在 persistentDataPath 中
        /// </summary>
        public IEnumerator LoadOnceTxtFrompPersistentDataPathPath(string url, Action<string> loadedAction, Action<string> failAction)
        {
            return LoadTxt(FullUrl(Application.persistentDataPath, url), loadedAction, failAction);
        }

        IEnumerator LoadTxt(string fullUrl, Action<string> loadedAction, Action<string> failAction)
        {
            // The using block disposes the request after the callbacks run, so the text has to be
            // read inside it.
            using (UnityWebRequest www = UnityWebRequest.Get(fullUrl))
            {
                yield return www.SendWebRequest();
                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log("文本加载失败：" + fullUrl + " " + www.error);
                    failAction?.Invoke(www.error);
                }
                else
                {
                    Debug.Log("文本已加载：" + fullUrl);
                    loadedAction?.Invoke(www.downloadHandler.text);
                }
            }
        }

        /// <summary>
        /// 同步读取文本，相对地址在 StreamingAssets 中
        /// </summary>
        public void LoadTxtSync(string url, Action<string> loadedAction)
        {
            string fullUrl = FullUrl(Application.streamingAssetsPath, url);
            try
            {
                string text = IsWebUrl(fullUrl) ? new System.Net.Http.HttpClient().GetStringAsync(fullUrl).Result : File.ReadAllText(fullUrl.Replace("file://", ""));
                loadedAction?.Invoke(text);
            }
            catch (Exception e)
            {
                // Failures are only logged: loadedAction is not called and there is no failure
                // callback.
                Debug.Log("文本加载失败：" + fullUrl + " " + e.Message);
            }
        }

        /// <summary>
        /// 读取图片；失败时以 null 回调
        /// </summary>
        public IEnumerator LoadImgFromStreamingAssetsPath(string url, Action<Texture2D> loadedAction)
        {
            string fullUrl = FullUrl(Application.streamingAssetsPath, url);
            using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(fullUrl))
            {
                yield return www.SendWebRequest();
                // A failed request yields null instead of reading the handler, so loadedAction
                // always runs, with null on failure.
                Texture2D tex = www.result == UnityWebRequest.Result.Success ? DownloadHandlerTexture.GetContent(www) : null;
                if (tex == null)
                {
                    Debug.Log("图片加载失败：" + fullUrl + " " + www.error);
                }
                loadedAction?.Invoke(tex);
            }
        }

        /// <summary>
        /// 从资源包中取出第一个对象并实例化到场景
        /// </summary>
        public void LoadBundleObjFromStreamingAssetsPath(string url, Action<UnityEngine.Object> loadedAction, Action<float> progressAction, Action<string> failAction)
        {
            StartCoroutine(LoadBundleObj(url, loadedAction, progressAction, failAction));
        }

        IEnumerator LoadBundleObj(string url, Action<UnityEngine.Object> loadedAction, Action<float> progressAction, Action<string> failAction)
        {
            AssetBundle ab = null;
            // The nested yield runs LoadBundle to completion inside this coroutine. ab is set only
            // if LoadBundle reaches doneAction, and LoadBundle has already reported any failure.
            yield return LoadBundle(url, progressAction, failAction, b => ab = b);
            if (ab == null)
            {
                yield break;
            }
            GameObject[] objs = ab.LoadAllAssets<GameObject>();
            // Unload(false) releases the bundle but keeps the loaded prefabs, so objs can still be
            // instantiated.
            ab.Unload(false);
            if (objs.Length == 0)
            {
                failAction?.Invoke("资源包中没有对象：" + url);
                yield break;
            }
            // Only objs[0] is instantiated; the order of LoadAllAssets decides which prefab that
            // is.
            loadedAction?.Invoke(Instantiate(objs[0]));
        }

        /// <summary>
        /// 加载资源包中的场景（替换当前场景中未保留的对象），过程中显示 CussesManager 的转场门
        /// </summary>
        public void LoadBundleSceneFromStreamingAssetsPath(string url, Texture2D thumbnail, Action loadedAction, Action<float> progressAction, Action<string> failAction)
        {
            StartCoroutine(LoadBundleScene(url, thumbnail, loadedAction, progressAction, failAction));
        }

        IEnumerator LoadBundleScene(string url, Texture2D thumbnail, Action loadedAction, Action<float> progressAction, Action<string> failAction)
        {
            CussesManager cm = CussesManager.Instance;
            // The portal is created only when a CussesManager with a transition prefab exists; the
            // later steps check cm and portal for null.
            Transform portal = cm != null && cm.transitionScenePrefab != null ? cm.LoadTransitionScene(thumbnail) : null;
            AssetBundle ab = null;
            yield return LoadBundle(url, progressAction, failAction, b => ab = b);
            // A failed bundle load gives an empty scene list, so the scene steps are skipped
            // without a second failure message.
            string[] scenes = ab != null ? ab.GetAllScenePaths() : new string[0];
            if (scenes.Length > 0)
            {
                // Loads by the scene path stored in the bundle. The default single mode replaces
                // the current scene.
                AsyncOperation async = SceneManager.LoadSceneAsync(scenes[0]);
                if (cm != null)
                {
                    cm.WaitCussUnit(async);
                }
                while (!async.isDone)
                {
                    // Reports async.progress once per frame until the load is done.
                    progressAction?.Invoke(async.progress);
                    yield return null;
                }
                // 场景载入完成：进度报满，进度窗随之关闭（循环里报的最后一个值不到 1）
                progressAction?.Invoke(1f);
            }
            else if (ab != null)
            {
                failAction?.Invoke("资源包中没有场景：" + url);
            }
            if (ab != null)
            {
                // The bundle is released only after the scene has finished loading, or straight
                // away when it has no scene.
                ab.Unload(false);
            }
            if (portal != null)
            {
                // Started only after the load and the unload, so the portal stays up for the whole
                // transition.
                StartCoroutine(cm.UnloadTransitionScene(portal, 1f));
            }
            if (scenes.Length > 0)
            {
                // Runs only when a scene was loaded. It is called once the portal removal has
                // started, not after it ends.
                loadedAction?.Invoke();
            }
        }

        /// <summary>
        /// 打开资源包：网络地址先下载到 SrcCache（已缓存则直接用缓存）
        /// </summary>
        IEnumerator LoadBundle(string url, Action<float> progressAction, Action<string> failAction, Action<AssetBundle> doneAction)
        {
            // 以 [tag] 结尾的包目录地址换成当前操作系统的包文件 <包>[tag]/<OS>/<名>.<扩展名>
            string fullUrl = FullUrl(Application.streamingAssetsPath, GeneralUtility.ReplacePlatformTagIfBeingBundleSrc(url));
            string path = fullUrl.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(fullUrl).LocalPath : fullUrl;
            if (IsWebUrl(fullUrl))
            {
                // The cache name hashes the original url, not fullUrl, so one address always maps
                // to the same cache file.
                path = Path.Combine(Application.persistentDataPath, "SrcCache", Hash128.Compute(url).ToString());
                // An existing cache file is used without contacting the server, so a changed
                // bundle is fetched again only after its cache file is removed.
                if (!File.Exists(path))
                {
                    using (UnityWebRequest www = UnityWebRequest.Get(fullUrl))
                    {
                        // The operation is not yielded on directly, so the loop below can report
                        // downloadProgress every frame.
                        www.SendWebRequest();
                        while (!www.isDone)
                        {
                            progressAction?.Invoke(www.downloadProgress);
                            yield return null;
                        }
                        if (www.result != UnityWebRequest.Result.Success)
                        {
                            failAction?.Invoke("资源包下载失败：" + www.error);
                            yield break;
                        }
                        // Creates SrcCache on first use. The file is written only after a
                        // successful download, so a failed download leaves no cache file.
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllBytes(path, www.downloadHandler.data);
                    }
                }
            }
            // A missing local file and a bundle that cannot be opened both end in failAction, and
            // doneAction is then never called.
            AssetBundle ab = File.Exists(path) ? AssetBundle.LoadFromFile(path) : null;
            if (ab == null)
            {
                failAction?.Invoke("资源包无法打开：" + url);
                yield break;
            }
            // Progress is reported as complete before doneAction, even for local files that never
            // reported any progress.
            progressAction?.Invoke(1f);
            doneAction(ab);
        }
    }
}
