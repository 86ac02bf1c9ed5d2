/*
 * Picture-set variant of the media actor. The click action sends extPictures to the platform
 * loader with a close callback that raises closeExtMediaEvent. With no loader registered it logs
 * the number of pictures instead.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

namespace GeneralCtrller
{

    [DisallowMultipleComponent]
    public class GeneralExtPicturesActor : GeneralExtMediaActor
    {
        /// <summary>
        /// 附加一组图片对象，包括媒体名称与图片数组
        /// </summary>
        public ExtPictures extPictures;

        protected override void SetClickAction()
        {
            clickAction = new System.Action(() =>
            {
                //传入附加媒体的对象
                if (CtrllerManager.instance.LoadExtSourceAction != null)
                    CtrllerManager.instance.LoadExtSourceAction?.Invoke(extPictures, () =>
                    {
                        closeExtMediaEvent?.Invoke();
                    });
                //内外运行测试用
                else
                    Debug.Log("平台一组图片："+extPictures.pictures.Length);
            });
        }

    }////////////End Class/////////
}
