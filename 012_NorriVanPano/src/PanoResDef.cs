/*
 * Shared enums for the pano module: where pano data comes from, which media a node shows, how
 * transitions fade, and which external events pano content can raise.
 */
namespace NorriVan.Pano
{
    /// <summary>
    /// pano数据源类型
    /// </summary>
    public enum PanoSourceType
    {
        Image,
        Video,
        LiveStream,
        PanoFile,
        Unknown
    }
    /// <summary>
    /// 全景中的媒体类型 图片|视频（本地视频|直播视频）
    /// </summary>
    [System.Serializable]
    public enum PanoMediaType
    {
        Image,  // 全景图
        Video,  // 本地视频
        Live,   // 直播视频
        Unknown
    }
    /// <summary>
    /// 全景切换动画
    /// </summary>
    [System.Serializable]
    public enum PanoTranType
    {
        FadeBlack,
        FadeTransparent,
    }

    /// <summary>
    /// ShowABModelInFront carries a pipe-separated parameter string, as its own comment lists.
    /// </summary>
    public enum PanoExtEventType
    {
        ShowIntro,
        OpenISVRSrc,
        ShowCommonMissionSrcStep,
        ShowABModelInFront,//显示模型到眼前(参数格式：type|url1|url2|缩放的倍数|是否播放动画，播放的码率)
        ShowABModelAtPos,
    }

}
