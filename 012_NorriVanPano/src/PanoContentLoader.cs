/*
 * Loads panorama content over UnityWebRequest. LoadPanoFile fetches a JSON text through LoadText,
 * parses it into a PanoSrc with JsonUtility and hands it to PanoSourcePlayer.Instance. The static
 * coroutines for text, images, audio clips and asset bundles each resolve a path, send one request
 * and report the outcome. Text, image and asset-bundle loads report through done and failed
 * callbacks, while audio is assigned straight to an AudioSource. Being static IEnumerators, they
 * only run when some MonoBehaviour passes them to StartCoroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace NorriVan.Pano
{
    public class PanoContentLoader : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. The static loaders never read it; only LoadPanoFile needs an instance, to
        /// host its coroutine.
        /// </summary>
        public static PanoContentLoader Instance;
        /// <summary>
        /// The net effect is that the component whose Awake runs last becomes Instance. An earlier
        /// one is left in place, not destroyed.
        /// </summary>
        private void Awake()
        {
            if (Instance != null)
            {
                Instance = null;
            }
            Instance = this;
        }

        void Start()
        {

        }

        #region  LoadFile Methods  
        
        /// <summary>
        /// The coroutine runs on this component, so it stops if this GameObject is deactivated or
        /// destroyed. Failures show a tip built from LoadText's error text.
        /// </summary>
        public void LoadPanoFile(string path)
        {
            Debug.Log("正在加载全景文件: " + path);
            StartCoroutine(LoadText(path, ParsePanoSrc, (str) =>
            {
                TipsWinManager.Instance.ShowTips("加载全景资源失败。" + str, 0f);
            }));
        }

        /// <summary>
        /// LoadText reports empty content as a failure, so content here is never empty. A parse
        /// that yields null is logged and the player is not initialized.
        /// </summary>
        void ParsePanoSrc(string content)
        {
            PanoSrc panoSrc = JsonUtility.FromJson<PanoSrc>(content);
            if (panoSrc == null)
            {
                Debug.LogError("全景源数据解析失败");
                return;
            }
            PanoSourcePlayer.Instance.InitializePanoSource(panoSrc);
        }

        /// <summary>
        /// Invokes at most one callback per call. An empty URL, a non-Success result and an empty
        /// body go to failedAction; only a non-empty body goes to doneAction. Either callback may
        /// be null.
        /// </summary>
        public static IEnumerator LoadText(string url, System.Action<string> doneAction, System.Action<string> failedAction)
        {
            if (string.IsNullOrEmpty(url))
            {
                failedAction?.Invoke("文本文件路径为空");
                yield break;
            }

            // Text and image paths are resolved with GeneralUtility.ReplaceISVR, while audio and
            // asset-bundle paths use PanoUtility.GetFullPath.
            string fullPath = GeneralUtility.ReplaceISVR(url);

            Debug.Log("正在加载文本文件: " + fullPath);

            using (UnityWebRequest www = UnityWebRequest.Get(fullPath))
            {
                // Waits until the request finishes, so result, error and downloadHandler are
                // complete when read below.
                yield return www.SendWebRequest();
                if (www.result == UnityWebRequest.Result.Success)
                {
                    string text = www.downloadHandler.text;
                    if (string.IsNullOrEmpty(text)) {
                        failedAction?.Invoke("文本内容为空");
                        yield break;
                    }
                    doneAction?.Invoke(text);
                }
                else
                {
                    failedAction?.Invoke(www.error);
                }
            }
        }

        /// <summary>
        /// Same callback contract as LoadText, but the body is decoded into a Texture2D; a null
        /// texture counts as a failure.
        /// </summary>
        public static IEnumerator LoadImage(string url, System.Action<Texture2D> doneAction, System.Action<string> failedAction)
        {
            if (string.IsNullOrEmpty(url))
            {
                failedAction?.Invoke("图片路径为空");
                yield break;
            }

            string fullPath = GeneralUtility.ReplaceISVR(url);

            Debug.Log("正在加载图片: " + fullPath);

            using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(fullPath))
            {
                yield return www.SendWebRequest();
                if (www.result == UnityWebRequest.Result.Success)
                {
                    Texture2D texture = DownloadHandlerTexture.GetContent(www);
                    if (texture == null) {
                        failedAction?.Invoke("图片加载失败");
                        yield break;
                    }
                    doneAction?.Invoke(texture);
                }
                else
                {
                    failedAction?.Invoke(www.error);
                }
            }
        }

        /// <summary>
        /// Has no empty-path check. The clip is always decoded as MPEG. On failure only a warning
        /// is logged and the AudioSource keeps its previous clip. With willPlay false, the clip is
        /// assigned but not started.
        /// </summary>
        public static IEnumerator LoadAudioClip(string path, AudioSource targetAudioSource, bool willPlay = true)
        {
            path = PanoUtility.GetFullPath(path);
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(path, AudioType.MPEG))
            {
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.Success)
                {
                    targetAudioSource.clip = DownloadHandlerAudioClip.GetContent(request);
                    if (willPlay)
                    {
                        targetAudioSource.Play();
                    }

                }
                else
                {
                    Debug.LogWarning("背景音乐加载失败: " + request.error);
                }
            }
        }

        /// <summary>
        /// The bundle passed to doneAction stays loaded until the caller unloads it.
        /// </summary>
        public static IEnumerator LoadABModel(string url, System.Action<AssetBundle> doneAction, System.Action<string> failedAction)
        {
            if (string.IsNullOrEmpty(url))
            {
                failedAction?.Invoke("AB模型路径为空");
                yield break;
            }

            string fullPath = PanoUtility.GetFullPath(url);

            Debug.Log("正在加载AB模型: " + fullPath);

            using (UnityWebRequest www = UnityWebRequestAssetBundle.GetAssetBundle(fullPath))
            {
                yield return www.SendWebRequest();
                if (www.result == UnityWebRequest.Result.Success)
                {
                    AssetBundle ab_1 = DownloadHandlerAssetBundle.GetContent(www);
                    if (ab_1 == null)
                    {
                        failedAction?.Invoke("AB模型加载失败");
                        yield break;
                    }
                    doneAction?.Invoke(ab_1);
                }
                else
                {
                    failedAction?.Invoke(www.error);
                }
                www.Dispose();
            }
        }
        #endregion

    }
}
