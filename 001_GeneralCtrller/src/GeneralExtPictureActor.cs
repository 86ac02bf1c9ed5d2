/*
 * Picture variant of the media actor. Its click action passes extPicture to the platform loader on
 * CtrllerManager, with a callback that raises closeExtMediaEvent when the platform closes the
 * picture. When no loader is registered it only logs the media name.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

namespace GeneralCtrller
{
    /// <summary>
    /// 附加图片时，使用该脚本。附加图片对象包括名称和图片
    /// </summary>
    [DisallowMultipleComponent]
    public class GeneralExtPictureActor : GeneralExtMediaActor
    {
        /// <summary>
        /// 附加图片对象，包括媒体名称与图片
        /// </summary>
        public ExtPicture extPicture;

        protected override void SetClickAction()
        {
                  clickAction = new System.Action(() =>
                    {
                        //传入附加媒体的对象，平台关闭附加媒体后执行回调函数
                        if (CtrllerManager.instance.LoadExtSourceAction != null)
                            CtrllerManager.instance.LoadExtSourceAction?.Invoke(extPicture, () =>
                            {
                                closeExtMediaEvent?.Invoke();
                            });
                        //内外运行测试用
                        else
                            Debug.Log("平台加载资源：" + extPicture.mediaName);
                    });
        }

    }////////////End Class/////////
}
