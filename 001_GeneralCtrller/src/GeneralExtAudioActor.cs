/*
 * Audio variant of the media actor. Its click action hands extAudio to the platform loader
 * registered on CtrllerManager, together with a callback that fires closeExtMediaEvent once the
 * platform closes the media. Without a registered loader it only logs the media name.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

namespace GeneralCtrller
{
    /// <summary>
    /// 附加音频时，使用该脚本
    /// </summary>
    [DisallowMultipleComponent]
    public class GeneralExtAudioActor : GeneralExtMediaActor
    {
        /// <summary>
        /// 附加音频对象，包括媒体名称与音频片段
        /// </summary>
        public ExtAudio extAudio;

        protected override void SetClickAction()
        {
            clickAction = new System.Action(() =>
            {
                //传入附加媒体的对象
                if (CtrllerManager.instance.LoadExtSourceAction != null)
                    CtrllerManager.instance.LoadExtSourceAction?.Invoke(extAudio, () =>
                    {
                        //平台关闭附加媒体后执行的回调函数
                        closeExtMediaEvent?.Invoke();
                    });
                //内外运行测试用
                else
                    Debug.Log("平台加载资源：" + extAudio.mediaName);
            });
        }

    }////////////End Class/////////
}
