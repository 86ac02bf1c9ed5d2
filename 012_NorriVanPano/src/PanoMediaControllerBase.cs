/*
 * Base for pano media bars. Subclasses override InitializeUI, which Awake runs when the object
 * first becomes active, for example through ShowController.
 */
using UnityEngine;

namespace NorriVan.Pano
{
    /// <summary>
    /// 全景媒体控制条的基类：控制条显示（激活）时初始化其按钮
    /// </summary>
    public class PanoMediaControllerBase : MonoBehaviour
    {
        protected virtual void Awake()
        {
            InitializeUI();
        }

        protected virtual void InitializeUI()
        {
        }

        /// <summary>
        /// 显示控制条
        /// </summary>
        public void ShowController()
        {
            gameObject.SetActive(true);
        }
    }
}
