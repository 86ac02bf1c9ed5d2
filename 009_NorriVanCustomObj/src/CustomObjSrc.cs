/*
 * Root script of a CustomObj package. On Awake it caches every Actor below it, inactive ones
 * included. SetSrcUrl stores the package URL and gives each GeneralSourceActor below it a URL
 * prefix derived from that address.
 */
using GeneralCtrller;
using NorriVan.Course;
using UnityEngine;

namespace NorriVan.CustomObj
{
    /// <summary>
    /// 课程资源CustomObj的根物体脚本，挂接在资源包的物体上：收集其中的Actor，记录资源来源地址
    /// </summary>
    public class CustomObjSrc : MonoBehaviour, ITFSrcCellInfo
    {
        /// <summary>
        /// 物体组包含的Actor
        /// </summary>
        [HideInInspector]
        public Actor[] cusoActors;

        protected string srcUrl = "";
        public string GetSrcUrl()
        {
            return srcUrl;
        }

        protected virtual void Awake()
        {
            //Actor读取
            cusoActors = transform.GetComponentsInChildren<Actor>(true);
        }

        /// <summary>
        /// 记录资源地址，资源链接按资源包所在目录打开
        /// </summary>
        public void SetSrcUrl(string _srcUrl)
        {
            srcUrl = _srcUrl;
            // The actors are looked up on each call, inactive ones included, so any added after
            // Awake still get the prefix.
            foreach (GeneralSourceActor gsa in transform.GetComponentsInChildren<GeneralSourceActor>(true))
            {
                gsa.urlPrefix = CourseSrcUtility.GetUrlPrefix(srcUrl);
            }
        }
    }
}
