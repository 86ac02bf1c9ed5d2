/*
 * Static helpers that the pano viewer shares. They keep an id-to-node lookup built from a loaded
 * source, and resolve resource paths relative to the source file. They also load a model from an
 * asset bundle in a coroutine, scale a model uniformly to fit a box, and parse comma-separated
 * vectors. ParsePanoSrc fills the lookup and links the main node and map points; GetNode reads the
 * lookup and parses on demand when it is empty. GetFullPath relies on panoSrcPath, which must hold
 * the source file's path before anything is resolved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace NorriVan.Pano
{

    public class PanoUtility: MonoBehaviour
    {
        /// <summary>
        /// Path or URL of the loaded source file; relative paths in GetFullPath and
        /// LoadAssetBundleCoroutine are resolved against it.
        /// </summary>
        public static string panoSrcPath = "";
        /// <summary>
        /// 根据转换后的极坐标（半径，经度，纬度）,计算出相对refTran的全局坐标。
        /// </summary>
        public static Vector3 GetPosFromPolar(Vector3 polarPos, Transform refTran)
        {
            return Vector3.zero;
        }




        /// <summary>
        /// Shared by every caller and never emptied by ParsePanoSrc itself, so
        /// ClearDicFromIDtoPanoNode has to run before a different source is parsed.
        /// </summary>
        private static Dictionary<string, PanoNode> dicFromIDtoPanoNode = new Dictionary<string, PanoNode>();

        /// <summary>
        /// 初始化处理游览体字典，和tansThroughPoint的目标节点
        /// </summary>
        internal static void ParsePanoSrc(PanoSrc ps)
        {
            //初始化字典
            foreach (PanoGroup pg in ps.panoGroups)
            {
                foreach(PanoNode pn in pg.panoNodes)
                {
                    // Dictionary.Add throws on a repeated id, whether the repeat is within this
                    // source or left over from an earlier parse.
                    dicFromIDtoPanoNode.Add(pn.id, pn);
                }
            }
            #region 建立关联关系
            //处理主节点关系
            if (ps.mainPanoNode==null)
            {
                if (!string.IsNullOrEmpty(ps.mainPanoNodeID))
                {
                    // The indexer throws KeyNotFoundException when the id names no node; with no
                    // id at all, the first node of the first group becomes the main node.
                    ps.mainPanoNode = dicFromIDtoPanoNode[ps.mainPanoNodeID];
                }
                else if (ps.panoGroups.Count > 0 && ps.panoGroups[0].panoNodes.Count > 0)
                {
                    ps.mainPanoNode = ps.panoGroups[0].panoNodes[0];
                }
            }
            //处理通过导览图建立的链接
            if (ps.panoMap != null)
            {
                foreach(PanoMapPoint pmp in ps.panoMap.panoMapPoints)
                {
                    // Map points whose id is empty or unknown keep whatever targetNode they
                    // already had.
                    if (!string.IsNullOrEmpty(pmp.targetNodeID) && dicFromIDtoPanoNode.TryGetValue(pmp.targetNodeID, out PanoNode target))
                    {
                        pmp.targetNode = target;
                    }
                }
            }
            //处理每个组里面的导览图关系
            foreach (PanoGroup pg in ps.panoGroups)
            {
                if (pg.panoMap != null)
                {
                    foreach (PanoMapPoint pmp in pg.panoMap.panoMapPoints)
                    {
                        if (!string.IsNullOrEmpty(pmp.targetNodeID) && dicFromIDtoPanoNode.TryGetValue(pmp.targetNodeID, out PanoNode target))
                        {
                            pmp.targetNode = target;
                        }
                    }
                }
            }
            #endregion
        }

        internal static PanoNode GetNode(PanoSrc ps, string targetNodeID)
        {
            if (dicFromIDtoPanoNode == null || dicFromIDtoPanoNode.Count == 0)
            {
                ParsePanoSrc(ps);
            }
            // An empty or null id (a hotspot with no target) gives a null target, as for map points;
            // TryGetValue itself would throw on null.
            if (!string.IsNullOrEmpty(targetNodeID) && dicFromIDtoPanoNode.TryGetValue(targetNodeID, out PanoNode target))
            {
                return target;
            }
            return null;
        }
        internal static void ClearDicFromIDtoPanoNode()
        {
            dicFromIDtoPanoNode.Clear();
        }

        /*
         * 文件资源路径根据当前PSP格式文件路径而定，当PSP格式文件为Http，那么其他所有资源都是Http路径；当PSP格式文件为普通路径，那么
         * 就用当前PSP文件路径替换掉当前后缀名，作为当前PSP格式base路径，其他资源都是基于这个base路径的相对路径。
         * */
        internal static string GetFullPath(string relativeInnerPath)
        {
            Debug.Log("relativeInnerPath:" + relativeInnerPath);
            Debug.Log("panoSrcPath:" + panoSrcPath);
            //如果是空，或者是网址，或者是本地绝对路径，返回自身
            if (string.IsNullOrEmpty(relativeInnerPath))
            {
                return relativeInnerPath;
            }
            if (relativeInnerPath.StartsWith("http://") || relativeInnerPath.StartsWith("https://"))
            {
                return relativeInnerPath;
            }
            if (Path.IsPathRooted(relativeInnerPath))
            {
                return relativeInnerPath;
            }

            //PanoSrc是网址的处理
            if (panoSrcPath.StartsWith("http://") || panoSrcPath.StartsWith("https://"))
            {
                //返回的文件夹地址是自己替换掉.pano的文件名和加__PanoSrc.
                return panoSrcPath.Replace(".pano", "_PanoSrc/")+ relativeInnerPath;
            }
            else
            {
                //获取PanoSrc存放的文件夹目录
                string dic = Path.GetDirectoryName(panoSrcPath);
                // A bare file name such as a.pano has no directory, so the relative path is
                // returned unchanged.
                if (string.IsNullOrEmpty(dic))
                {
                    return relativeInnerPath;
                }
                //获取PanoSrc文件名
                string panoSrcName = Path.GetFileNameWithoutExtension(panoSrcPath);
                // For tours/a.pano and img/m.png this gives tours/a_PanoSrc/img/m.png, with the
                // platform's directory separator.
                return Path.Combine(Path.Combine(dic, panoSrcName + "_PanoSrc"), relativeInnerPath);
            }
        }

        /// <summary>
        /// 指定主文件格式路径来获取相关路径的资源路径
        /// </summary>
        internal static string GetIntroFullPath(string relativeInnerPath, string mainSrcPath)
        {
            // Follows the same rules as GetFullPath, but against the given main path and with
            // .intro and _IntroSrc instead of .pano and _PanoSrc: tours/b.intro and v.mp4 give
            // tours/b_IntroSrc/v.mp4.
            Debug.Log("relativeInnerPath:" + relativeInnerPath);
            Debug.Log("IntroSrcPath:" + mainSrcPath);
            //如果是空，或者是网址，或者是本地绝对路径，返回自身
            if (string.IsNullOrEmpty(relativeInnerPath))
            {
                return relativeInnerPath;
            }
            if (relativeInnerPath.StartsWith("http://") || relativeInnerPath.StartsWith("https://"))
            {
                return relativeInnerPath;
            }
            if (Path.IsPathRooted(relativeInnerPath))
            {
                return relativeInnerPath;
            }

            //PanoSrc是网址的处理
            if (mainSrcPath.StartsWith("http://") || mainSrcPath.StartsWith("https://"))
            {
                //返回的文件夹地址是自己替换掉.intro的文件名和加__IntroSrc.
                return mainSrcPath.Replace(".intro", "_IntroSrc/") + relativeInnerPath;
            }
            else
            {
                //获取Intro文件格式存放的文件夹目录
                string dic = Path.GetDirectoryName(mainSrcPath);
                if (string.IsNullOrEmpty(dic))
                {
                    return relativeInnerPath;
                }
                //获取PanoSrc文件名
                string panoSrcName = Path.GetFileNameWithoutExtension(mainSrcPath);
                return Path.Combine(Path.Combine(dic, panoSrcName + "_IntroSrc"), relativeInnerPath);
            }
        }

        /// <summary>
        /// 协程加载AB包产品模型
        /// </summary>
        public static IEnumerator LoadAssetBundleCoroutine(string assetBundlePath, Transform parent, Action<Transform> doneAction, Action<string> errorAction)
        {
            // The bundle path is resolved against panoSrcPath, so a relative bundle path depends
            // on the source that is currently loaded.
            string fullAssetBundlePath = GetFullPath(assetBundlePath);
            Debug.Log("assetBundlePath:" + fullAssetBundlePath);
            UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(fullAssetBundlePath);
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                AssetBundle assetBundle = DownloadHandlerAssetBundle.GetContent(request);
                if (assetBundle == null)
                {
                    errorAction?.Invoke("资源包加载失败：资源包为空");
                    yield break;
                }

                string[] assets = assetBundle.GetAllAssetNames();
                if (assets.Length == 0)
                {
                    errorAction?.Invoke("资源包中没有找到任何资产");
                    yield break;
                }

                // 只加载第一个资产
                GameObject loadedModel = assetBundle.LoadAsset<GameObject>(assets[0]);

                // Only the first asset name is loaded, as a GameObject; when that asset is not a
                // GameObject, doneAction receives null and errorAction is not called.
                if (loadedModel != null)
                {
                    // The instance is named after the asset file without its extension and handed
                    // to doneAction.
                    Transform modelObj = Instantiate(loadedModel, parent).transform;
                    modelObj.name = Path.GetFileNameWithoutExtension(assets[0]);
                    Debug.Log("已加载并实例化模型：" + modelObj.name);
                    doneAction?.Invoke(modelObj);
                }
                else
                {
                    doneAction?.Invoke(null);
                }

                // 卸载资源包以释放内存
                assetBundle.Unload(false);
            }
            else
            {
                // Network or file errors reach errorAction together with the request's error text.
                errorAction?.Invoke("Failed to load asset bundle: " + request.error);
            }
            request.Dispose();
        }

        /// <summary>
        /// Places and rotates the object, then scales it uniformly so the combined world bounds of
        /// all its renderers fit inside boundsSize. Example: bounds of (2, 4, 1) fitted into (1, 1,
        /// 1) give ratios 0.5, 0.25 and 1, so the scale is multiplied by the smallest, 0.25, and
        /// the bounds become (0.5, 1, 0.25).
        /// </summary>
        public static void BoundTransformToTargetSpace(Transform targetTransform, Vector3 pos, Vector3 localEuler, Vector3 boundsSize)
        {
            // 设置目标对象的位置和摄像机朝向
            targetTransform.position = pos;
            targetTransform.localEulerAngles = localEuler;

            Bounds bounds= new Bounds();
            //计算包围盒缩放
            Renderer[] renderers = targetTransform.GetComponentsInChildren<Renderer>();
            // Bounds are measured after position and rotation are set, so they are world-aligned
            // boxes around the rotated model.
            if (renderers.Length > 0)
            {
                // 初始化 bounds 为第一个渲染器的 bounds
                bounds = renderers[0].bounds;

                // 遍历所有渲染器，扩展 bounds 以包含所有子对象
                for (int i = 1; i < renderers.Length; i++)
                {
                    bounds.Encapsulate(renderers[i].bounds);
                }
                Vector3 boundSize = bounds.size;
                float relativeScale = 1f; // 默认缩放比例为1
                Vector3 ratio = Vector3.one;
                // 如果模型的尺寸不为零，则计算缩放比例
                if (boundSize.x > 0 && boundSize.y > 0 && boundSize.z > 0)
                {
                    ratio.x = boundsSize.x / boundSize.x;
                    ratio.y = boundsSize.y / boundSize.y;
                    ratio.z = boundsSize.z / boundSize.z;
                }
                // If any axis of the model's bounds is zero, every ratio stays 1 and the scale is
                // left unchanged.
                relativeScale = Mathf.Min(ratio.x, ratio.y, ratio.z);


                // Multiplying keeps the existing proportions between axes and changes only the
                // overall size.
                targetTransform.localScale = new Vector3(targetTransform.localScale.x * relativeScale,
                    targetTransform.localScale.y * relativeScale,
                    targetTransform.localScale.z * relativeScale);

            }
            else
            {
                // Objects with no renderer are positioned and rotated but not scaled.
                Debug.LogWarning("目标对象没有渲染器组件，无法计算边界框");
                return;
            }
        }


        /// <summary>
        /// 解析格式为“x,y,z”的字符串,如果解析失败，则返回Vector3.zero
        /// </summary>
        public static Vector3 StringToVector3(string str)
        {
            // Exactly three comma-separated parts are required: 1,2 or 1,2,3,4 give Vector3.zero,
            // while a part that is not a number makes float.Parse throw.
            string[] strs = str.Split(',');
            if (strs.Length == 3)
            {
                // float.Parse uses the invariant culture, so "1.5" parses the same on every device.
                return new Vector3(float.Parse(strs[0], CultureInfo.InvariantCulture), float.Parse(strs[1], CultureInfo.InvariantCulture), float.Parse(strs[2], CultureInfo.InvariantCulture));
            }
            return Vector3.zero;
        }
        /// <summary>
        /// 解析格式为“x,y,z”的字符串,如果解析失败，则返回默认值
        /// </summary>
        public static Vector3 StringToVector3(string str, Vector3 defaultValue)
        {
            // Parses the same way as the one-argument form; defaultValue is returned only when the
            // part count is not three.
            string[] strs = str.Split(',');
            if (strs.Length == 3)
            {
                return new Vector3(float.Parse(strs[0], CultureInfo.InvariantCulture), float.Parse(strs[1], CultureInfo.InvariantCulture), float.Parse(strs[2], CultureInfo.InvariantCulture));
            }
            return defaultValue;
        }

    }
}
