/*
 * Marks a post-submit task, and a static property lets callers ask whether any such task in the
 * scene already has CommonDatum data under its write node.
 */
using NorriVan.CommonStep;
using UnityEngine;

namespace MyCourseSystem
{
    /// <summary>
    /// 后置提交任务源：其写入节点下的数据是语音识别等结果的去处
    /// </summary>
    public class MyCommonPostMissionSrc : MonoBehaviour
    {
        [Header("识别结果写入的数据所在节点")]
        public Transform writeTransform;

        /// <summary>
        /// 场景中的后置提交任务在写入节点下有数据（CommonDatum）
        /// </summary>
        public static bool HasPostDatumInWriteTransform
        {
            get
            {
                // Scans the scene's active instances on every read and skips instances with no
                // write node; the first one holding a CommonDatum child ends the search.
                foreach (MyCommonPostMissionSrc src in FindObjectsOfType<MyCommonPostMissionSrc>())
                {
                    if (src.writeTransform != null && src.writeTransform.GetComponentInChildren<CommonDatum>() != null)
                        return true;
                }
                return false;
            }
        }
    }
}
