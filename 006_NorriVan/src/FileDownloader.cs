/*
 * Checks and downloads a remote file with resume support. A HEAD request gets the Content-Length,
 * which is compared with the size of any partial file already at the save path.
 * CheckUnloadedRemotePackage only reports how much of the file is present. DownLoadRemotePackage
 * appends the missing bytes through a Range request and reports progress every frame; once one
 * request has received more than the byte threshold, it aborts that request and restarts itself,
 * so the next request resumes from the new file length. Both methods are coroutines and have to be
 * run with StartCoroutine on this component.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace NorriVan
{
    /**************************************************************************************
     * 文件下载类
**************************************************************************************/
    public class FileDownloader:MonoBehaviour
    {
        /// <summary>
        /// Number of bytes a single request may receive before it is aborted and the download
        /// restarts from the current file length; 1000*1000*1000 is 1,000,000,000 bytes.
        /// </summary>
        private double loadedBytes = 1000*1000*1000;// 网络数据缓冲

        /// <summary>
        /// Set to true while DownLoadRemotePackage is polling an active request, and back to false
        /// once the final result has been reported.
        /// </summary>
        internal bool loading = false;

        /// <summary>
        /// Reports what fraction of the file already exists: 0 if the HEAD request fails,
        /// real/total if the file is smaller, and 1 otherwise, including when the file is larger
        /// than the remote size. For example, 300 bytes on disk out of 1200 gives 0.25.
        /// </summary>
        public IEnumerator CheckUnloadedRemotePackage(string loadPath, string savePath,   RectTransform ui,  Action<float, string , RectTransform> checkedAction)
        {
            UnityWebRequest headRequest = UnityWebRequest.Head(loadPath);
            yield return headRequest.SendWebRequest();
            if (string.IsNullOrEmpty(headRequest.error) == false)
            {
                Debug.LogError("获取不到资源文件");
             
                checkedAction?.Invoke(0 ,savePath  , ui);
                yield break;
            }
            ulong totalLength = ulong.Parse(headRequest.GetResponseHeader("Content-Length"));
            Debug.Log("获取大小" + totalLength.ToString());
            headRequest.Dispose();

            Debug.Log("savePath " + savePath);
            ulong realLength = 0;
            if (System.IO.File.Exists(savePath))
            {
                System.IO.FileInfo info = new System.IO.FileInfo(savePath);
                realLength = (ulong)info.Length;            
            }
            else
            {
               
                realLength = 0;
            }
            if (realLength< totalLength)
            {
                double percent = (double)realLength / totalLength;
                checkedAction?.Invoke((float)percent, savePath, ui);
            }
            else
            {            
                checkedAction?.Invoke(1,savePath, ui);
            }
        }
        /// <summary>
        /// Calls loadedAction on success, or loadedFail with a message on HEAD failure or request
        /// error, and passes _progress a 0–1 fraction that includes bytes already on disk.
        /// </summary>
        public IEnumerator DownLoadRemotePackage(string loadPath, string savePath, Action loadedAction, Action<float> _progress = null, Action<string> loadedFail = null)
        {
            UnityWebRequest headRequest = UnityWebRequest.Head(loadPath);
            yield return headRequest.SendWebRequest();

            if (string.IsNullOrEmpty(headRequest.error) == false)
            {
                loadedFail?.Invoke("获取不到资源文件");
                Debug.LogWarning("获取不到资源文件");
                yield break;
            }
            ulong totalLength = ulong.Parse(headRequest.GetResponseHeader("Content-Length"));
            Debug.Log("获取大小" + totalLength.ToString());
            headRequest.Dispose();            
            UnityWebRequest Request = UnityWebRequest.Get(loadPath);

            // Appending means new bytes land after the existing partial file, at the same offset
            // that the Range header asks for.
            Request.downloadHandler = new DownloadHandlerFile(savePath, append: true);
            ulong fileLength = 0;
            if (System.IO.File.Exists(savePath))
            {
                System.IO.FileInfo info = new System.IO.FileInfo(savePath);
                fileLength = (ulong)info.Length;
            }
            else
            {
                fileLength = 0;
            }
            // "bytes=N-" asks the server for everything from offset N onward; with a 400-byte
            // partial file this becomes "bytes=400-".
            Request.SetRequestHeader("Range", "bytes=" + fileLength.ToString() + "-");


            if (string.IsNullOrEmpty(Request.error) == false)
            {
                Debug.LogError("下载失败" + Request.error);
                loadedFail?.Invoke("资源下载失败");
               
            }

            // If the file is already complete, the request is never sent and control goes straight
            // to the result check below.
            if (fileLength < totalLength)
            {
                var op = Request.SendWebRequest();
                while (!Request.isDone)
                {
                    // Example: 400 bytes on disk plus 200 received out of 1000 gives 0.6.
                    double percent = (double)(Request.downloadedBytes + fileLength) / (double)totalLength;                   
                    _progress?.Invoke(( float)percent);
                    // Past the threshold the request is aborted; the recursive call sends a fresh
                    // HEAD, reads the now larger file length and continues from there.
                    if (Request.downloadedBytes >= loadedBytes)
                    {

                        this.StopCoroutine("BreakpointResume");//终止下载                 
                        if (string.IsNullOrEmpty(Request.error) == false)
                        {
                            Debug.LogError("下载失败" + Request.error);
                            loadedFail?.Invoke("资源下载失败");
                        }
                        Request.Abort();                      
           
                        // Waits until the nested download has finished; that nested call invokes
                        // the callbacks itself.
                        yield return StartCoroutine(DownLoadRemotePackage(loadPath, savePath, loadedAction, _progress,loadedFail));
                        // 续传已由嵌套的下载报告结果，这个被中止的请求不再报告
                        Request.Dispose();
                        yield break;
                    }
                    loading = true;
                    // Polls once per frame until the request is done.
                    yield return null;
                }
            }
            if (string.IsNullOrEmpty(Request.error) == true)
            {
                Debug.Log("下载成功" + savePath);
                _progress?.Invoke(1f);
                loadedAction?.Invoke();
            }
            else
            {
                // Progress is pushed to 1 even on failure, so progress listeners still see an end
                // value.
                _progress?.Invoke(1f);
                loadedFail?.Invoke(Request.error);
            
            }
            loading = false;
            Request.Dispose();
        }

        /// <summary>
        /// Stops running coroutines when the application quits, so no download keeps running during
        /// shutdown.
        /// </summary>
        private void OnApplicationQuit()
        {
            this.StopAllCoroutines();
        }
    }
}
