//##################################################
//##    附加媒体统一类格式，附加媒体统一采用该格式定义
//##################################################

using UnityEngine;

namespace GeneralCtrller
{
    /// <summary>
    /// 附加媒体的统一接口，规范所有附加媒体对象的格式
    /// </summary>
    public abstract class ExtMedia 
    {
        /// <summary>
        /// 附加媒体名称字段用于表示其本身，同时与场景中的触发GameObject关联，把该触发物体作为加载本资源的触发物体
        /// </summary>
        public string mediaName;

    }

    /// <summary>
    /// 附加媒体的统一接口，所有且url的附加媒体对象的基类
    /// </summary>
    public abstract class ExtUrlMedia:ExtMedia
    {
        /// <summary>
        /// 本对象对应的媒体文件绝对路径
        /// </summary>
        public string absoluteUrl;
    }


    /// <summary>
    /// 附加图片对象
    /// </summary>
    [System.Serializable]
    public class ExtPicture : ExtMedia
    {
        /// <summary>
        /// 需要打开的图片对象
        /// </summary>
        public Texture2D picture;
    }
    /// <summary>
    /// 附加一组图片对象
    /// </summary>
    [System.Serializable]
    public class ExtPictures : ExtMedia
    {
        /// <summary>
        /// 需要打开的图片对象
        /// </summary>
        public Texture2D[] pictures;
    }
    /// <summary>
    /// A video is referenced by its absolute URL field, not by a Unity asset.
    /// </summary>
    [System.Serializable]
    public class ExtVideo : ExtMedia
    {
        /// <summary>
        /// 视频链接
        /// </summary>
        public string absoluteUrl;
    }

    /// <summary>
    /// An audio attachment carries the clip itself, so the host receives the loaded asset rather
    /// than a path.
    /// </summary>
    [System.Serializable]
    public class ExtAudio : ExtMedia
    {
        /// <summary>
        /// 音频片段
        /// </summary>
        public AudioClip audio;
    }

    /// <summary>
    /// 附加文字对象
    /// </summary>
    [System.Serializable]
    public class ExtText : ExtMedia
    {
        /// <summary>
        /// 附加纯文本文件
        /// </summary>
        public TextAsset textAsset;
    }

    /// <summary>
    /// 附加媒体容器的统一接口，相当于新建的附加媒体类型的接口
    /// </summary>
    public abstract class ExtMediaContainer : MonoBehaviour
    {
        /// <summary>
        /// 附加媒体名称字段用于表示其本身，同时与场景中的触发GameObject关联，把该触发物体作为加载本资源的触发物体
        /// </summary>
        public string mediaName;
    }

    /// <summary>
    /// 附加图片对象
    /// </summary>
    public class ExtPictureContainer : ExtMediaContainer
    {
        /// <summary>
        /// 需要打开的图片对象
        /// </summary>
        public Texture2D picture;
    }

    /// <summary>
    /// 附加一组图片对象
    /// </summary>
    public class ExtPicturesContainer : ExtMediaContainer
    {
        /// <summary>
        /// 需要打开的图片对象
        /// </summary>
        public Texture2D[] pictures;
    }
 
    /// <summary>
    /// 附加文字对象附件后的容器
    /// </summary>
    public class ExtTextContainer : ExtMediaContainer
    {
        /// <summary>
        /// 附加纯文本文件
        /// </summary>
        public TextAsset textAsset;
    }

    /// <summary>
    /// Scene-side container holding a video URL under a media name.
    /// </summary>
    public class ExtVideoContainer : ExtMediaContainer
    {
        /// <summary>
        /// 视频链接
        /// </summary>
        public string absoluteUrl;
    }

    /// <summary>
    /// Scene-side container holding an audio clip under a media name.
    /// </summary>
    public class ExtAudioContainer : ExtMediaContainer
    {
        /// <summary>
        /// 音频片段
        /// </summary>
        public AudioClip audioClip;
    }




}//////End Namespace/////
