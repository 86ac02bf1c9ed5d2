namespace NorriVan.InterAni
{
    /// <summary>InterAni（交互动画）单元播放模式</summary>
    public enum InterAniPlayMode
    {
        /// <summary>播放一次</summary>
        Once,
        /// <summary>单向重复循环</summary>
        Loop,
        /// <summary>往复循环播放</summary>
        PingPong
    }
}
