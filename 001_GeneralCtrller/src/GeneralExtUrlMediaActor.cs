/*
 * URL media variant of the media actor. The click action passes extUrlMedia to the platform loader
 * with a callback that raises closeExtMediaEvent on close.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

namespace GeneralCtrller
{
    /// <summary>
    /// 附加带网址的媒体时，使用该脚本。附加媒体对象包括名称和网址
    /// </summary>
    [DisallowMultipleComponent]
    public class GeneralExtUrlMediaActor : GeneralExtMediaActor
    {
        /// <summary>
        /// 附加媒体对象，包括媒体名称与媒体绝对路径
        /// </summary>
        public ExtUrlMedia extUrlMedia;

        protected override void SetClickAction()
        {
            clickAction = new System.Action(() =>
            {
                if (CtrllerManager.instance.LoadExtSourceAction != null)
                {
                    // When the field is null, nothing is requested and closeExtMediaEvent never
                    // fires.
                    if (extUrlMedia != null)
                        CtrllerManager.instance.LoadExtSourceAction?.Invoke(extUrlMedia, () =>
                        {
                            closeExtMediaEvent?.Invoke();
                        });
                }
                else
                {
                    // The null-conditional keeps logging working without a media object;
                    // concatenating null yields only the prefix.
                    Debug.Log("平台加载资源：" + extUrlMedia?.mediaName);

                }

            });
        }

    }////////////End Class/////////
}
