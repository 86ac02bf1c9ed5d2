using UnityEngine;

namespace NorriVan.Course
{
    #region 教材产品 相关类型定义

    /// <summary>
    /// 素材类型
    /// </summary>
    public enum SrcType
    {
        //基本类型
        Undefine,
        /// <summary>
        /// Values are implicit and count up from Undefine as 0. Inserting a member renumbers every
        /// later one, and a default SrcType is Undefine.
        /// </summary>
        Course/*课程类型*/, Subject/*学科类型*/, CourseLine/*课表目录*/,
        Picture/*单图片*/, Pics/*多图片*/, Text/*文本*/,
        Video/*视频*/, Audio/*音频*/,
        PPT, WebPage, InterAni/*交互课件*/, SimpleAni/*巴士动画*/,
        TaskFlow/*学程任务流*/, GeneralTaskFlow, //通用类型
        QuizLib,/*习题库*/ KMap/*知识地图*/,
        Struct,//章节结构		
        CustomScene,/*自定义类型*/CustomObj,
        Pano/*全景图*/,
        Url,/*链接*/
        EXE,
        UPK,
        Zip,
        LocalApp,
        PPTXFile, DOCXFile, XLSXFile,
        CoursePackage, CourseLinePackage, SubjectPackage,
        // 014 结构、015 任务流附加媒体按钮所用的小写名
        audio = Audio, text = Text, picture = Picture, pictures = Pics, video = Video, none = Undefine,
        // 011 交互动画附加媒体按钮所用的名
        None = Undefine, Image = Picture, Images = Pics
    }
    #endregion

    #region 教材 相关路径处理

    /// <summary>
    /// 路径类型-扩展版本
    /// </summary>
    public enum PathType
    {
        /// <summary>
        /// HTTPPath is 0, so a default PathType is HTTPPath.
        /// </summary>
        HTTPPath,//http 远程url路径
        ISVRPath,//相对于isvr的路径
        RelativePath,//相对于素材的路径
        ISVRStreamingPath,//ISVR流媒体路径
        WindowsLocalPath,//相对于windows local的路径
        AndroidLocalPath,WebGLLocalPath,LinuxLocalPath,MacOSLocalPath,IOSLocalPath//针对特定平台的本地资源路径
    }
    #endregion


}
