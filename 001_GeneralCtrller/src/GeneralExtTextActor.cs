/*
 * Text variant of the media actor. The click action hands extText, a plain text asset with its
 * name, to the platform loader and raises closeExtMediaEvent when the platform reports it closed.
 * Without a loader it only logs the media name.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

namespace GeneralCtrller
{

    [DisallowMultipleComponent]
    public class GeneralExtTextActor : GeneralExtMediaActor
    {
        /// <summary>
        /// 附加文字对象，包括媒体名称与纯文本文件
        /// </summary>
        public ExtText extText;

        protected override void SetClickAction()
        {
            clickAction = new System.Action(() =>
            {
                //传入附加媒体的对象
                if (CtrllerManager.instance.LoadExtSourceAction != null)
                    CtrllerManager.instance.LoadExtSourceAction?.Invoke(extText, () =>
                    {
                        closeExtMediaEvent?.Invoke();

                    });
                //内外运行测试用
                else
                    Debug.Log("平台加载资源：" + extText.mediaName);
            });
        }

    }////////////End Class/////////
}
