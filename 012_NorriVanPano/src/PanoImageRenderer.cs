/*
 * Downloads a panorama image from a path resolved by PanoUtility.GetFullPath and puts it on a
 * renderer's material, then reports success or the request error through the callbacks.
 * RenderImage is a coroutine, so callers must run it with StartCoroutine; HideScreen only
 * deactivates the renderer's object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace NorriVan.Pano
{
    /// <summary>
    /// 播放贴图全景图片
    /// </summary>
    public class PanoImageRenderer : MonoBehaviour
    {
        public Renderer targetRenderer;
        /// <summary>
        /// Texture from the last successful load, kept so it can be destroyed when a newer image
        /// replaces it.
        /// </summary>
        private Texture2D loadedTexture;

        internal IEnumerator RenderImage(string url, System.Action doneAction, System.Action<string> failedAction)
        {
            string fullPath = PanoUtility.GetFullPath(url);
            Debug.Log("RenderImage:" + fullPath);
            // Falls back to a Renderer on this same object when none is assigned; the screen is
            // shown before the download starts.
            if (targetRenderer == null)
            {
                targetRenderer = GetComponent<Renderer>();
            }
            if (targetRenderer != null)
            {
                targetRenderer.gameObject.SetActive(true);
            }
            using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(fullPath))
            {
                yield return www.SendWebRequest();
                if (www.result == UnityWebRequest.Result.Success)
                {
                    Texture2D wwwTexture  = ((DownloadHandlerTexture)www.downloadHandler).texture;
                    // 第一次加载图片时赋值，由于在editor状态下（而不是play状态下）script也会运行Start方法，会导致多余的editor状态的图片运行时打包到了游戏。
                    if (targetRenderer == null)
                    {
                        targetRenderer = GetComponent<Renderer>();
                    }
                    if (targetRenderer != null)
                    {
                        // Destroying the old texture before the swap keeps one downloaded texture
                        // alive at a time instead of one per image.
                        if (loadedTexture != null)
                        {
                            Destroy(loadedTexture);
                        }
                        loadedTexture = wwwTexture;
                        targetRenderer.material.mainTexture = wwwTexture;
                    }
                    // Runs on success even when no renderer was found; on failure the earlier
                    // texture stays on the material.
                    doneAction?.Invoke();
                }
                else
                {
                    failedAction?.Invoke(www.error);
                }
            }

            yield return null;
        }
        internal void HideScreen()
        {
            if (targetRenderer != null)
            {
                targetRenderer.gameObject.SetActive(false);
            }
        }
    }
}
