/*
 * Base component for pano trigger sources that exposes a source URL and, when run in the editor
 * without a SystemSetting instance, runs an editor heartbeat check that ends play mode and shows a
 * dialog when the check fails.
 */
using UnityEngine;

namespace NorriVan.Pano
{
    public class PanoTriggerSrc : MonoBehaviour, GeneralCtrller.ITFSrcCellInfo
    {
        protected string srcUrl = "";
        public PanoSrc panoSrc;

        public string GetSrcUrl()
        {
            return srcUrl;
        }

        protected virtual void Awake()
        {
            // Outside the editor, or once SystemSetting exists, the check is skipped and only a
            // log line is written.
            if (Application.isEditor && SystemSetting.Instance == null)
            {
                Debug.Log("ImageSpace资源运行检测编辑插件权限");
                GeneralBehaviour.EditorAuthCheck.EditorHeartBeat(this, "pano", () =>
                {
                    Debug.Log("ImageSpace授权用户正常使用");
                }
                , (str) =>
                {
                    // Both failure callbacks stop play mode and show the same dialog; this one
                    // only adds a tag to the log.
                    Debug.LogError("【pano】" + str);
                    UnityEditor.EditorApplication.isPlaying = false;
                    UnityEditor.EditorUtility.DisplayDialog("错误", "授权检测失败: " + str, "确定");
                }
                , (str) =>
                {
                    Debug.LogError(str);
                    UnityEditor.EditorApplication.isPlaying = false;
                    UnityEditor.EditorUtility.DisplayDialog("错误", "授权检测失败: " + str, "确定");
                }
                );

            }
            else
            {
                Debug.Log("非编辑器中或资源非根物体，无需做ImageSpace编辑插件心跳检测");
            }
        }
    }
}
