/*
 * Extra-media actor for a video. Its click action hands extVideo to the platform's
 * LoadExtSourceAction and passes the platform's close notification on to closeExtMediaEvent.
 */
using UnityEngine;

namespace GeneralCtrller
{
    /// <summary>
    /// 附加视频时，使用该脚本
    /// </summary>
    [DisallowMultipleComponent]
    public class GeneralExtVideoActor : GeneralExtMediaActor
    {
        /// <summary>
        /// 附加视频对象，包括媒体名称与视频链接
        /// </summary>
        public ExtVideo extVideo;

        protected override void SetClickAction()
        {
            // Only the delegate is built here; it runs later, whenever clickAction is invoked.
            // Without a platform handler, only the media name is logged and closeExtMediaEvent
            // never fires.
            clickAction = new System.Action(() =>
            {
                //传入附加媒体的对象
                if (CtrllerManager.instance.LoadExtSourceAction != null)
                    CtrllerManager.instance.LoadExtSourceAction?.Invoke(extVideo, () =>
                    {
                        //平台关闭附加媒体后执行的回调函数
                        closeExtMediaEvent?.Invoke();
                    });
                //内外运行测试用
                else
                    Debug.Log("平台加载资源：" + extVideo.mediaName);
            });
        }

    }////////////End Class/////////
}
