/*
 * Static helpers for preset cameras. One disables each camera and removes its AudioListener. The
 * other takes the first camera and returns it with a look target child, using the existing first
 * child or creating one.
 */
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 实用功能函数集
    /// </summary>
    public class CommonTriggerUtility
    {
        /// <summary>
        /// 将所有预置机位上的声音侦听器销毁，以供第二人称录像的时候使用自己当前的摄像机即可
        /// </summary>
        /// <param name="preCams"></param>
        public static void DestroyAudioListenerAtCam(Camera[] preCams)
        {
            for (int i = 0; i < preCams.Length; i++)
            {
                // Each camera is disabled whether or not it has a listener.
                preCams[i].enabled = false;
                if (preCams[i].GetComponent<AudioListener>())
                {
                    GameObject.Destroy(preCams[i].GetComponent<AudioListener>());
                }
            }
        }

        /// <summary>
        /// 解析预置机位，获取机位上的目标中心参考系（头部观看始终指向该目标点）
        /// </summary>
        /// <returns></returns>
        public static void ParsePreCameras(Camera[] preCams, out Camera triggerCam, out Transform triggerCamTarget)
        {
            // Only the first camera is used, so the array must not be empty.
            triggerCam = preCams[0];
            if (triggerCam.transform.childCount > 0)
            {
                triggerCamTarget = triggerCam.transform.GetChild(0);
                // An existing target keeps its depth but moves onto the camera's forward axis:
                // (0.3, -0.2, 2) becomes (0, 0, 2).
                triggerCamTarget.localPosition = new Vector3(0, 0, triggerCamTarget.localPosition.z);
            }
            else
            {
                // Without a child, a new target is created one unit straight ahead of the camera.
                GameObject tempGo = new GameObject();
                triggerCamTarget = tempGo.transform;
                triggerCamTarget.SetParent(triggerCam.transform);
                triggerCamTarget.localPosition = new Vector3(0, 0, 1);
            }
        }
    }
}
