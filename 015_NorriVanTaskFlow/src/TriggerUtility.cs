/*
 * Provides static helpers for camera arrays used in trigger guidance: one disables cameras and
 * strips their AudioListener, the other picks the first camera and a target transform in front of
 * it.
 */
using UnityEngine;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// TaskFlow编程生成相机引导箭头时所使用的工具类，主要用于解析XML文件中pre_camera相机集合
    /// </summary>
    public class TriggerUtility
    {
        /// <summary>
        /// 禁用相机并销毁相机中的监听器
        /// </summary>
        /// <param name="preCams"></param>
        public static void DestroyAudioListenerAtCam(Camera[] preCams)
        {
            // Every camera is disabled, whether or not it had a listener.
            foreach (var cam in preCams)
            {
                cam.enabled = false;
                if (cam.GetComponent<AudioListener>())
                {
                    GameObject.Destroy(cam.GetComponent<AudioListener>());
                }
            }
        }

        /// <summary>
        /// 解析pre_cameras标签
        /// 1. 如果第一个相机没有子物体，那么就新建一个子物体作为箭头目标相机的指向目标
        /// 2. 如果第一个相机拥有子物体，那么就把第一个子物体作为箭头目标相机的指向目标
        /// </summary>
        /// <param name="preCams"></param>
        /// <param name="triggerCam"></param>
        /// <param name="triggerCamTarget"></param>
        public static void ParsePreCameras(Camera[] preCams, out Camera triggerCam, out Transform triggerCamTarget)
        {
            // preCams must hold at least one camera; only the first is used.
            triggerCam = preCams[0];
            if (triggerCam.transform.childCount > 0)
            {
                triggerCamTarget = triggerCam.transform.GetChild(0);
                // An existing first child keeps its depth but is moved onto the camera's local z
                // axis.
                triggerCamTarget.localPosition = new Vector3(0, 0, triggerCamTarget.localPosition.z);
            }
            else
            {
                var go = new GameObject();
                triggerCamTarget = go.transform;
                triggerCamTarget.SetParent(triggerCam.transform);
                // A new child is created one unit ahead along the camera's local z axis.
                triggerCamTarget.localPosition = new Vector3(0, 0, 1);
            }
        }
    }
}
