/*
 * Static helpers that prepare a preset camera on a resource and measure objects, with no state of
 * their own. ParsePreCam finds the camera and removes its AudioListener. The two-argument
 * ParsePreCamTarget uses GetBounds to put a focus child in front of that camera, at the owner's
 * distance. GetScaleFactorInBounds also uses GetBounds to work out a size ratio.
 */
using UnityEngine;

namespace GeneralCtrller
{
    /// <summary>
    /// 控制器通用工具：预置机位的解析、物体包围盒及缩放计算
    /// </summary>
    public static class CtrllerUtility
    {
        /// <summary>
        /// 默认的触发摄像机：物体自身及其子物体中的第一个摄像机；场景中预置的摄像机不得包含音频监听器
        /// </summary>
        public static Camera ParsePreCam(Transform t)
        {
            if (t == null) return null;
            // Passing true includes inactive objects, so a disabled preset camera is still found.
            // The search starts with t itself, then its children.
            Camera cam = t.GetComponentInChildren<Camera>(true);
            if (cam != null && cam.GetComponent<AudioListener>() != null)
            {
                // Object.Destroy takes effect at the end of the frame, so the listener still
                // exists for the rest of this call.
                Object.Destroy(cam.GetComponent<AudioListener>());
            }
            return cam;
        }

        /// <summary>
        /// 摄像机的对焦目标：摄像机正前方distance处的点，跟随摄像机
        /// </summary>
        public static Transform ParsePreCamTarget(Camera cam, float distance = 1f)
        {
            if (cam == null) return null;
            Transform target = new GameObject(cam.name + "_Target").transform;
            target.SetParent(cam.transform, false);
            target.localPosition = new Vector3(0, 0, distance);
            return target;
        }

        /// <summary>
        /// 以资源根物体为参照的对焦目标：摄像机正前方、与根物体包围盒中心等距处
        /// </summary>
        public static Transform ParsePreCamTarget(Transform owner, Camera cam)
        {
            if (cam == null) return null;
            // Example: a camera at (0,0,0) and a bounds centre at (0,0,5) give a distance of 5, so
            // the target sits 5 units ahead. A distance of 0, with the camera on the centre, falls
            // back to 1.
            float distance = owner == null ? 1f : Vector3.Distance(cam.transform.position, GetBounds(owner.gameObject).center);
            return ParsePreCamTarget(cam, distance > 0 ? distance : 1f);
        }

        /// <summary>
        /// 物体及其子物体的世界包围盒：渲染器优先，没有渲染器时用碰撞体，都没有时为物体位置上的空包围盒
        /// </summary>
        public static Bounds GetBounds(GameObject gObj)
        {
            Renderer[] renderers = gObj.GetComponentsInChildren<Renderer>();
            if (renderers.Length > 0)
            {
                Bounds b = renderers[0].bounds;
                // Encapsulate grows b to cover each further box. Starting from renderers[0] rather
                // than an empty Bounds keeps the world origin out of the result.
                for (int i = 1; i < renderers.Length; i++) b.Encapsulate(renderers[i].bounds);
                return b;
            }
            Collider[] cols = gObj.GetComponentsInChildren<Collider>();
            if (cols.Length > 0)
            {
                Bounds b = cols[0].bounds;
                for (int i = 1; i < cols.Length; i++) b.Encapsulate(cols[i].bounds);
                return b;
            }
            return new Bounds(gObj.transform.position, Vector3.zero);
        }

        /// <summary>
        /// 使物体包围盒最长边等于targetSize的缩放系数
        /// </summary>
        public static float GetScaleFactorInBounds(GameObject gObj, float targetSize)
        {
            Vector3 size = GetBounds(gObj).size;
            float maxSide = Mathf.Max(size.x, size.y, size.z);
            // Example: a size of (2,4,1) with targetSize 1 gives 1/4 = 0.25. A zero-size bounds
            // returns 1, so the caller keeps the current scale.
            return maxSide > 0 ? targetSize / maxSide : 1f;
        }
    }
}
