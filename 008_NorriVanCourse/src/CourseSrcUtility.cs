/*
 * Classifies resource paths into SrcType and PathType values, and uses that one classification to
 * build resource cells, pick icons and Chinese type labels, open resources, and decide file
 * layouts on disk. ParseType(string) is the hub: MakeSrcCell, GeneralLoad, GetIcon, GetTypeName,
 * IsBundleSrc, IsCoursesTypeSrc, the delete and copy routines and GetUrlPrefix all branch on its
 * result. Course authorization combines the static network licence dictionary, filled by
 * AddNetCourseLics, with LicenseUtility's local licence list. Licences must be loaded before
 * course cells are built, because MakeSrcCell verifies a course as soon as it creates it. Import,
 * copy and delete all work under persistentDataPath/Custom and report through the done/fail
 * callbacks and the TipsWinManager and MsgWinManager windows when those exist. Awake publishes the
 * component as the static instance, while the url-to-cell cache belongs to that instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using GeneralLicense.Utility;
using Ionic.Zip;
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.Course
{
    /// <summary>
    /// 处理course源文件相关对象和工具
    /// 就是为了取得资源图标(缩略图)而设置这个类的,对结构目录树界面的处理,以此到最后成为一个全面的资源管理.
    /// </summary>
    public class CourseSrcUtility : MonoBehaviour
    {
        #region 变量
        /// <summary>
        /// 唯一实例
        /// </summary>
        public static CourseSrcUtility instance;
        
        /// <summary>
        /// 不同类型资源的图标
        /// </summary>
        [Space]
        public Sprite courseIcon;
        /// <summary>
        /// Assigned in the Inspector; GetIcon returns these three for the Course, Subject and
        /// CourseLine types when no thumbnail key is given.
        /// </summary>
        public Sprite subjectIcon;
        public Sprite courseLineIcon;
        [Space]
        public Sprite defaultSrcIcon;
        /// <summary>
        /// Type icons returned by GetIcon's type switch; TaskFlow and GeneralTaskFlow both map to
        /// taskFlowIcon.
        /// </summary>
        public Sprite ImgIcon;
        public Sprite imgsIcon;
        public Sprite textIcon;
        public Sprite videoIcon;
        public Sprite audioIcon;
        public Sprite pptIcon;
        public Sprite webIcon;
        public Sprite interAniIcon;
        public Sprite simpleAniIcon;
        public Sprite quizIcon;
        public Sprite kMapIcon;
        public Sprite structIcon;
        public Sprite taskFlowIcon;
        public Sprite customSceneIcon;
        public Sprite customObjIcon;
        public Sprite panoIcon;
        
        [Space]
        public Sprite generalEXEIcon;
        public Sprite unityIcon;
        public Sprite urlIcon;
        public Sprite zipIcon;
        public Sprite pptxFileIcon;
        public Sprite docxFileIcon;
        public Sprite xlsxFileIcon;
        /// <summary>
        /// Returned only for SrcType.Undefine, so an unrecognised path shows a different icon from
        /// a known type that has no case in GetIcon, which gets defaultSrcIcon.
        /// </summary>
        public Sprite errorFile;
        
        /// <summary>
        /// 遥知软件包里面的资源缩略图
        /// </summary>
        [Space]
        public Sprite imageSpaceSrcIcon;
        /// <summary>
        /// GetIcon returns imageSpaceSrcIcon for thumbnail "is" and this sprite for "tf"
        /// (case-insensitive); either key replaces the type-based icon entirely.
        /// </summary>
        public Sprite teachForwardSrcIcon;

        /// <summary>
        /// 与实体部件相关的资源图标
        /// </summary>
        [Space]
        public Sprite solidPartIcon;//部件流程seg的坞形图片
        public Sprite foldSprite;
        public Sprite unfoldSprite;
        public Sprite visibleSprite;
        public Sprite unvisibleSprite;
        public Sprite asmSprite;
        public Sprite disasmSprite;

        /// <summary>
        /// 与研究触发器相关的资源图标
        /// </summary>
        public Sprite generalTriggerIcon;
        
        [Space(5)]
        public Sprite windowsIcon;
        public Sprite webglIcon;
        public Sprite WMRIcon;
        public Sprite RhinoXIcon;
        public Sprite stereoIcon;
        public Sprite caveIcon;
        public Sprite androidIcon;
        #endregion

        [Space]
        /// <summary>
        /// 执行资源缩略图点击后面的方法
        /// </summary>
        public Action<TFSrcCell, RectTransform> platformLoadAction;

        /// <summary>
        /// 从url到资源的字典，保证资源唯一
        /// </summary>
        private Dictionary<string, TFSrcCell> dicFromIDToSrcCell = new Dictionary<string, TFSrcCell>();

        /// <summary>
        /// 网络课程授权字典
        /// </summary>
        public static Dictionary<string, NetCourseLic> dicFromStrToCourseLic = new Dictionary<string, NetCourseLic>();

        /// <summary>
        /// Publishes this component through the static instance field. If several components exist,
        /// the one whose Awake runs last becomes the instance.
        /// </summary>
        private void Awake()
        {
            if (instance != null) { instance = null; }
            instance = this;
        }

        #region 资源循环获取
        /// <summary>
        /// 按照资源的url，查询数据字典，如果没有就新建，如果有，就返回。  为了实现资源唯一性.
        /// </summary>
        /// <param name="_url"></param>
        /// <returns></returns>
        public TFSrcCell MakeSrcCell(string _url, string _id = "", string _name = "", string _intro = "")
        {
            // The cache key is the _url argument exactly as passed, before the XmlNode overload
            // replaces placeholders and backslashes. For example, "a\\b.png" and "a/b.png" produce
            // two separate cells. On a cache hit, the _id, _name and _intro of the later call are
            // ignored.
            if (dicFromIDToSrcCell.ContainsKey(_url))
            {
                return dicFromIDToSrcCell[_url];
            }
            else
            {
                // Builds a detached <src> element with id, name and url attributes so the cell is
                // constructed exactly as it would be from a course file's src node.
                XmlDocument newXmlDoc = new XmlDocument();
                XmlElement srcElement = newXmlDoc.CreateElement("src");
                srcElement.SetAttribute("id", _id);
                srcElement.SetAttribute("name", _name);
                srcElement.SetAttribute("url", _url);
                // The intro child is added only for non-empty text, so an empty intro and a
                // missing intro give the same element.
                if (!string.IsNullOrEmpty(_intro))
                {
                    XmlElement introEle = newXmlDoc.CreateElement("intro");
                    introEle.InnerText = _intro;
                    srcElement.AppendChild(introEle);
                }
                // The XmlNode overload never reads or writes the cache; only this string overload
                // stores the new cell under _url.
                TFSrcCell _src = MakeSrcCell(srcElement);
                dicFromIDToSrcCell.Add(_url, _src);
                return _src;
            }
        }

        /// <summary>
        /// xml描述的结构树 递归出图标的方法，
        /// 要细致到书本,某科等条目的读取，必须能精确到课程的内部，可以在这里进一步调优加快速度
        /// 在本方法中必定创建SrcCell
        /// </summary>
        /// <param name="xn">src类型的XmlNode节点</param>
        /// <param name="oriUrl">原本的路径，</param>
        /// <returns>新建的资源</returns>
        public TFSrcCell MakeSrcCell(XmlNode xn, string oriUrl = "")//根据xn的信息确定生成哪种类型的src
        {
            // xn must be an element. A missing url attribute gives an empty string, which sends
            // the method to the oriUrl fallback below.
            string url = (xn as XmlElement).GetAttribute("url");

            // Restores placeholder tokens before classification. For example, a stored
            // "page?a#equal#1#split#b#equal#2" becomes "page?a=1&b=2".
            url = url.Replace("#equal#", "=");
            url = url.Replace("#split#", "&");
            // oriUrl is used only when the attribute is empty. With the default oriUrl of "", the
            // next Replace runs on an empty string; a null oriUrl would throw there.
            if (url == null || url == "")
            {
                url = oriUrl;
            }
            // Backslashes become slashes before ParseType, so Windows-style paths classify the
            // same way as forward-slash ones.
            url = url.Replace('\\', '/');
            // With no url at all, the element's local name decides between subject and courseLine.
            // Any other name falls through to ParseType(""), which returns Undefine and so
            // produces a TFGeneralSrc.
            if (url == null || url == "")
            {
                switch (xn.LocalName)
                {
                    case "subject":
                        return new TFSubject(xn);
                    case "courseLine":
                        return new TFCourseLine(xn);
                }
            }

            // The concrete cell class is chosen from the url alone. Url, EXE, UPK, Zip, the
            // package types and Undefine all end up as TFGeneralSrc.
            switch (ParseType(url))
            {
                case SrcType.Course:
                    // Only courses are verified at construction, so network and local licences
                    // must already be loaded. Otherwise a course with a non-sample ID and no
                    // licence entry is built unverified.
                    TFCourse courseSrc = new TFCourse(xn);
                    VerifiedCourse(courseSrc);
                    return courseSrc;
                case SrcType.Subject:
                    return new TFSubject(xn);
                case SrcType.CourseLine:
                    return new TFCourseLine(xn);

                case SrcType.Picture:
                    return new TFPicture(xn);
                case SrcType.Pics:
                    return new TFPics(xn);
                case SrcType.Text:
                    return new TFText(xn);
                case SrcType.Video:
                    return new TFVideo(xn);
                case SrcType.Audio:
                    return new TFAudio(xn);
                case SrcType.PPT:
                    return new TFPPT(xn);
                case SrcType.WebPage:
                    return new TFWeb(xn);

                case SrcType.InterAni:
                    return new TFInterAni(xn);
                case SrcType.SimpleAni:
                    return new TFSimpleAni(xn);
                case SrcType.TaskFlow:
                    return new TFTaskFlow(xn);
                case SrcType.GeneralTaskFlow:
                    return new TFGeneralTaskFlow(xn);
                case SrcType.QuizLib:
                    return new TFQuiz(xn);
                case SrcType.KMap:
                    return new TFKnowledgeMap(xn);
                case SrcType.Pano:
                    return new TFPano(xn);
                case SrcType.Struct:
                    return new WelviNix(xn);
                case SrcType.CustomScene:
                    return new TFCustomScene(xn);
                case SrcType.CustomObj:
                    return new TFCustomObj(xn);

                case SrcType.Url:
                    return new TFGeneralSrc(xn);
                case SrcType.LocalApp:
                    return new TFLocalApp(xn);
                case SrcType.EXE:
                    return new TFGeneralSrc(xn);
                case SrcType.UPK:
                    return new TFGeneralSrc(xn);
                case SrcType.Zip:
                    return new TFGeneralSrc(xn);
                case SrcType.PPTXFile:
                    return new PPTXFileSrc(xn);
                case SrcType.DOCXFile:
                    return new DOCXFileSrc(xn);
                case SrcType.XLSXFile:
                    return new XLSXFileSrc(xn);
                default:
                    return new TFGeneralSrc(xn);
            }
        }

        /// <summary>
        /// 从SrcCell出发,当需要形成一个资源网络时我们必须保证唯一性.
        /// 即同一个URL,必须出现的是同一个SrcCell实例 
        /// </summary>
        public static void BindUniqueSrc()
        {
        }

        /// <summary>
        /// 添加网络授权信息
        /// </summary>
        /// <param name="_netCourseLics"></param>
        public static void AddNetCourseLics(NetCourseLic _netCourseLics)
        {
            // Keys are lower-cased, so "PHY01" and "phy01" share one entry. A later licence for
            // the same course replaces the earlier one rather than merging with it. courseID must
            // not be null.
            if (!dicFromStrToCourseLic.ContainsKey(_netCourseLics.courseID.ToLower()))
            {
                dicFromStrToCourseLic.Add(_netCourseLics.courseID.ToLower(), _netCourseLics);
            }
            else
            {
                dicFromStrToCourseLic[_netCourseLics.courseID.ToLower()] = _netCourseLics;
            }
        }
        
        /// <summary>
        /// 验证资源
        /// </summary>
        /// <param name="targetSrcUrl"></param>
        /// <returns></returns>
        public bool IsVerifiedSrc(string targetSrcUrl)
        {
            if (targetSrcUrl.StartsWith("http://www")
                || targetSrcUrl.StartsWith("https://www"))
            {
                return true;
            }
            // After normalising, the comparison against each entry's url attribute is exact and
            // case-sensitive, so list entries must use forward slashes to match.
            targetSrcUrl = targetSrcUrl.Replace("\\", "/");//将windows风格转成linux|unix风格路径
            // Entries are read from the static verifiedSourcesListXDoc under root/src. A matching
            // entry counts only if it carries a "v" attribute, whatever that attribute's value.
            XmlNodeList xnList = TFSrcCell.verifiedSourcesListXDoc.SelectNodes("root/src");
            for (int i = 0; i < xnList.Count; i++)
            {
                XmlElement srcEle = xnList[i] as XmlElement;
                if (srcEle != null && srcEle.GetAttribute("url") == targetSrcUrl && srcEle.HasAttribute("v"))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region 通用载入functions

        /// <summary>
        /// 直接打开任意标准格式的资源.
        /// </summary>
        /// <param name="targetSrcUrl"></param>
        /// <param name="targetSrcPara"></param>
        public void GeneralLoad(string targetSrcUrl, string targetSrcPara = "")
        {
            // A null or empty url is only logged; nothing is opened and no tip is shown.
            if (string.IsNullOrEmpty(targetSrcUrl))
            {
                Debug.Log("string .IsNullOrEmpty ( targetSrcUrl)");
                return;
            }
            Debug.Log("targetSrcUrl : " + targetSrcUrl);
            // Structured types receive url, "|" and the parameter in one string, for example
            // "bio.course" with "ch2" becomes "bio.course|ch2" and an empty parameter gives
            // "bio.course|". Media, office and link types further down receive the bare url, and
            // targetSrcPara is dropped for them.
            SrcType _type = CourseSrcUtility.ParseType(targetSrcUrl);
            switch (_type)
            {
                case SrcType.Course:
                    // Cells created here bypass the MakeSrcCell cache, and this method does not
                    // pass the course to VerifiedCourse.
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFCourse(targetSrcUrl + "|" + targetSrcPara), null, null);
                    break;
                case SrcType.Subject:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFSubject(targetSrcUrl + "|" + targetSrcPara), null, null);
                    break;
                case SrcType.CourseLine:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFCourseLine(targetSrcUrl + "|" + targetSrcPara), null, null);
                    break;
                case SrcType.InterAni:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFInterAni(targetSrcUrl + "|" + targetSrcPara), null, null);
                    break;
                case SrcType.SimpleAni:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFSimpleAni(targetSrcUrl + "|" + targetSrcPara), null, null);
                    break;
                case SrcType.TaskFlow:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFTaskFlow(targetSrcUrl + "|" + targetSrcPara), null, null);
                    break;
                case SrcType.GeneralTaskFlow:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFGeneralTaskFlow(targetSrcUrl + "|" + targetSrcPara), null, null);
                    break;
                case SrcType.Struct:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new WelviNix(targetSrcUrl + "|" + targetSrcPara), null, null);
                    break;
                case SrcType.CustomScene:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFCustomScene(targetSrcUrl + "|" + targetSrcPara), null, null);
                    break;
                case SrcType.CustomObj:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFCustomObj(targetSrcUrl + "|" + targetSrcPara), null, null);
                    break;
                case SrcType.KMap:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFKnowledgeMap(targetSrcUrl + "|" + targetSrcPara), null, null);
                    break;
                case SrcType.Pano:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFPano(targetSrcUrl + "|" + targetSrcPara), null, null);
                    break;

                case SrcType.PPT:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFPPT(targetSrcUrl), null, null);
                    break;
                case SrcType.Video:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFVideo(targetSrcUrl), null, null);
                    break;
                case SrcType.Audio:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFAudio(targetSrcUrl), null, null);
                    break;
                case SrcType.Picture:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFPicture(targetSrcUrl), null, null);
                    break;
                case SrcType.Pics:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFPics(targetSrcUrl), null, null);
                    break;
                case SrcType.Text:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFText(targetSrcUrl), null, null);
                    break;
                case SrcType.QuizLib:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFQuiz(targetSrcUrl), null, null);
                    break;

                case SrcType.Url:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFGeneralSrc(targetSrcUrl), null, null);
                    break;
                case SrcType.LocalApp:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new TFLocalApp(targetSrcUrl), null, null);
                    break;
                case SrcType.DOCXFile:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new DOCXFileSrc(targetSrcUrl), null, null);
                    break;
                case SrcType.PPTXFile:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new PPTXFileSrc(targetSrcUrl), null, null);
                    break;
                case SrcType.XLSXFile:
                    GeneralSourceViewAPI.Instance.OpenTFSrcCell(new XLSXFileSrc(targetSrcUrl), null, null);
                    break;
                // Reached by EXE, UPK, Zip, WebPage, Undefine and the three package types. The
                // user gets a tip only when TipsWinManager exists, and the log always records the
                // type.
                default:
                    TipsWinManager.Instance?.ShowTips("暂时不支持该类型的资源", 0f);
                    Debug.Log("暂时不支持该类型的资源： " + _type.ToString());
                    break;
            }
        }
        #endregion

        #region 解析路径
        /// <summary>
        /// 识别解析资源路径类型
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static PathType ParsePathType(string path)
        {
            // The checks run in a fixed order. Any "http" prefix, including https, wins first.
            // Next comes the "[ISVR]" marker, then a drive letter in the second character, such as
            // "D:/x.course", which is Windows regardless of the running platform. Paths must have
            // at least two characters once the first two tests fail, because path[1] is indexed
            // directly.
            if (path.StartsWith("http"))
            {
                return PathType.HTTPPath;
            }
            else if (path.StartsWith("[ISVR]"))
            {
                return PathType.ISVRPath;
            }
            else if (path[1] == ':')
            {
                return PathType.WindowsLocalPath;
            }
            else if (path.StartsWith($"/storage/emulated/"))//用来替代Application.persistentDataPath
            {
                return PathType.AndroidLocalPath;
            }
            else if (path.StartsWith("/"))
            {
                // Other rooted paths are labelled by the running platform. For example,
                // "/home/u/a.course" is LinuxLocalPath in a Linux player, while on Windows,
                // Android or WebGL the default labels it AndroidLocalPath.
                switch (Application.platform)
                {
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.OSXPlayer:
                        return PathType.MacOSLocalPath;
                    case RuntimePlatform.IPhonePlayer:
                        return PathType.IOSLocalPath;
                    case RuntimePlatform.LinuxPlayer:
                    case RuntimePlatform.LinuxEditor:
                        return PathType.LinuxLocalPath;
                    default:
                        return PathType.AndroidLocalPath;
                }
            }
            else
            {
                // On Windows only, a relative path is checked against StreamingAssets: an existing
                // file there is ISVRStreamingPath, anything else RelativePath. Other platforms
                // never touch the file system here.
                if (Application.platform == RuntimePlatform.WindowsPlayer
                    || Application.platform == RuntimePlatform.WindowsEditor)
                {
                    if (File.Exists(Path.Combine(Application.streamingAssetsPath, path)))
                    {
                        return PathType.ISVRStreamingPath;
                    }
                    else
                    {
                        return PathType.RelativePath;
                    }
                }
                else
                {
                    return PathType.RelativePath;
                }
            }
        }

        /// <summary>
        /// 解析某种路径是否在目前的平台有效,
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsEffectiveSrcPath(string path)
        {
            // ISVR, HTTP, relative and streaming paths are always accepted. Local path kinds are
            // accepted only when they match the platform case below; for example, "D:/a.png" on
            // Android returns false, and WebGL rejects every local kind.
            PathType _pathType = ParsePathType(path);
            switch (_pathType)
            {
                case PathType.ISVRPath:
                case PathType.HTTPPath:
                case PathType.RelativePath:
                case PathType.ISVRStreamingPath://如果是ISVRStreaming,那么它就是某个平台上的ISVR路径,就会判断相应平台的可用性
                    return true;
                default:
                    switch (Application.platform)
                    {
                        case RuntimePlatform.Android:
                            if (_pathType == PathType.AndroidLocalPath)
                            {
                                return true;
                            }

                            return false;
                        case RuntimePlatform.WebGLPlayer:
                            return false;
                        case RuntimePlatform.LinuxPlayer:
                            if (_pathType == PathType.LinuxLocalPath)
                            {
                                return true;
                            }

                            return false;
                        case RuntimePlatform.OSXPlayer:
                            if (_pathType == PathType.MacOSLocalPath)
                            {
                                return true;
                            }

                            return false;
                        case RuntimePlatform.IPhonePlayer:
                            if (_pathType == PathType.IOSLocalPath)
                            {
                                return true;
                            }

                            return false;
                        case RuntimePlatform.WindowsEditor:
                        case RuntimePlatform.WindowsPlayer:
                            if (_pathType == PathType.WindowsLocalPath)
                            {
                                return true;
                            }

                            return false;
                        default:
                            return false;
                    }
            }
        }

        /// <summary>
        /// 传入xmlnode 返回枚举类型
        /// </summary>
        /// <param name="xn"></param>
        /// <returns></returns>
        public static SrcType ParseType(XmlNode xn)
        {
            // Compares xn.Name, the qualified name with any prefix, whereas MakeSrcCell switches
            // on LocalName. Only "subject" and "courseLine" are recognised; "course", "src" and
            // everything else return Undefine.
            switch (xn.Name)
            {
                case "subject":
                    return SrcType.Subject;
                case "courseLine":
                    return SrcType.CourseLine;
                default:
                    return SrcType.Undefine;
            }
        }

        /// <summary>
        /// 返回资源类型
        /// </summary>
        /// <param name="targetPath"></param>
        /// <returns></returns>
        public static SrcType ParseType(string targetPath)
        {
            // The bracket-tag form needs a "[" anywhere and a closing "]" at the end. For example,
            // "lib/pump[iani]" is InterAni. Any other tag, such as "a[x]", returns Undefine at
            // once without looking at an extension.
            if (targetPath.Contains("[") && targetPath.EndsWith("]"))
            {
                if (targetPath.EndsWith("[struct]"))//此时文件后缀名为[struct]
                {
                    return SrcType.Struct;
                }
                else if (targetPath.EndsWith("[iani]"))
                {
                    return SrcType.InterAni;
                }
                else if (targetPath.EndsWith("[sani]"))
                {
                    return SrcType.SimpleAni;
                }
                else if (targetPath.EndsWith("[tfw]"))
                {
                    return SrcType.TaskFlow;
                }
                else if (targetPath.EndsWith("[gtf]"))
                {
                    return SrcType.GeneralTaskFlow;
                }
                else if (targetPath.EndsWith("[cuss]"))
                {
                    return SrcType.CustomScene;
                }
                else if (targetPath.EndsWith("[cuso]"))
                {
                    return SrcType.CustomObj;
                }
                else if (targetPath.EndsWith("[kmap]"))
                {
                    return SrcType.KMap;
                }
                else
                {
                    return SrcType.Undefine;
                }
            }
            SrcType _type;
            switch (Path.GetExtension(targetPath).ToLower())
            {
                case ".course":
                    _type = SrcType.Course;
                    break;
                case ".subject":
                    _type = SrcType.Subject;
                    break;
                case ".courseline":
                    _type = SrcType.CourseLine;
                    break;
                case ".jpg":
                case ".png":
                    _type = SrcType.Picture;
                    break;
                case ".pics":
                    _type = SrcType.Pics;
                    break;
                case ".txt":
                    _type = SrcType.Text;
                    break;
                case ".mp4":
                case ".wmv":
                case ".avi":
                    _type = SrcType.Video;
                    break;
                case ".mp3":
                case ".wav":
                case ".ogg":
                    _type = SrcType.Audio;
                    break;
                case ".tfppt":
                    _type = SrcType.PPT;
                    break;
                case ".interani":
                case ".iani":
                case "[iani]":
                    _type = SrcType.InterAni;
                    break;
                case ".simani":
                case ".sani":
                case "[sani]":
                    _type = SrcType.SimpleAni;
                    break;
                case ".taskflow":
                case ".tfw":
                    _type = SrcType.TaskFlow;
                    break;
                case ".gtf":
                case "[gtf]":
                    _type = SrcType.GeneralTaskFlow;
                    break;
                case ".qzlib":
                case ".quiz":
                case ".qzx":
                    _type = SrcType.QuizLib;
                    break;
                case ".kmap":
                case "[kmap]":
                    _type = SrcType.KMap;
                    break;
                case ".pano":
                    _type = SrcType.Pano;
                    break;
                case ".struct":
                case "[struct]":
                    _type = SrcType.Struct;
                    break;
                case ".cuss":
                case "[cuss]":
                    _type = SrcType.CustomScene;
                    break;
                case ".cuso":
                case "[cuso]":
                    _type = SrcType.CustomObj;
                    break;
                case ".exe":
                    _type = SrcType.EXE;
                    break;
                case ".unitypackage":
                    _type = SrcType.UPK;
                    break;
                case ".zip":
                case ".rar":
                    _type = SrcType.Zip;
                    break;
                case ".doc":
                case ".docx":
                    _type = SrcType.DOCXFile;
                    break;
                case ".ppt":
                case ".pptx":
                case ".pps":
                case ".ppsx":
                    _type = SrcType.PPTXFile;
                    break;
                case ".xls":
                case ".xlsx":
                    _type = SrcType.XLSXFile;
                    break;
                case ".html":
                case ".php":
                case ".asp":
                    _type = SrcType.Url;
                    break;

                // Package extensions, including the per-platform suffixed forms, get their own
                // types. GetIcon has no case for them and gives defaultSrcIcon, GetTypeName gives
                // "默认", and GeneralLoad reports them as unsupported.
                case ".cpkan":
                case ".cpkweb":
                case ".cpkwin":
                case ".cpk":
                    _type = SrcType.CoursePackage;
                    break;
                case ".spkan":
                case ".spkweb":
                case ".spkwin":
                case ".spk":
                    _type = SrcType.SubjectPackage;
                    break;
                case ".clpkan":
                case ".clpkweb":
                case ".clpkwin":
                case ".clpk":
                    _type = SrcType.CourseLinePackage;
                    break;
                
                default:
                    if (targetPath.StartsWith("http://") || targetPath.StartsWith("https://"))
                    {
                        _type = SrcType.Url;
                        break;
                    }

                    if (targetPath.StartsWith("tfexe://")
                        || targetPath.StartsWith("isvr://")
                        || targetPath.StartsWith("spvr://")
                        || targetPath.StartsWith("wsvr://"))
                    {
                        _type = SrcType.LocalApp;
                        break;
                    }

                    _type = SrcType.Undefine;
                    break;
            }

            return _type;
        }
        #endregion

        #region 获取图标
        /// <summary>
        /// 根据指定的路径，判断该路径指向的内容的图标
        /// </summary>
        /// <param name="_url"></param>
        /// <returns></returns>
        public Sprite GetIcon(string _url)
        {
            // No thumbnail is passed, so the result always comes from the type switch.
            SrcType type = ParseType(_url);
            return GetIcon(type);
        }

        /// <summary>
        /// 根据给定的类型，返回指定类型的图标
        /// </summary>
        /// <param name="_srcTpe"></param>
        /// <param name="thumbnail"></param>
        /// <returns></returns>
        public Sprite GetIcon(SrcType _srcTpe, string thumbnail = "")
        {
            // A non-empty thumbnail key overrides the type completely. "TF" or "tf" gives
            // teachForwardSrcIcon, "is" gives imageSpaceSrcIcon, and any other key gives
            // defaultSrcIcon, even for a course.
            if (string.IsNullOrEmpty(thumbnail))
            {
                switch (_srcTpe)
                {
                    case SrcType.Course:
                        return courseIcon;
                    case SrcType.Subject:
                        return subjectIcon;
                    case SrcType.CourseLine:
                        return courseLineIcon;
                    case SrcType.Picture:
                        return ImgIcon;
                    case SrcType.Pics:
                        return imgsIcon;
                    case SrcType.Text:
                        return textIcon;
                    case SrcType.Video:
                        return videoIcon;
                    case SrcType.Audio:
                        return audioIcon;
                    case SrcType.PPT:
                        return pptIcon;
                    case SrcType.WebPage:
                        return webIcon;

                    case SrcType.InterAni:
                        return interAniIcon;
                    case SrcType.SimpleAni:
                        return simpleAniIcon;
                    case SrcType.TaskFlow:
                        return taskFlowIcon;
                    case SrcType.GeneralTaskFlow:
                        return taskFlowIcon;
                    case SrcType.Struct:
                        return structIcon;
                    case SrcType.CustomObj:
                        return customObjIcon;
                    case SrcType.CustomScene:
                        return customSceneIcon;
                    case SrcType.Pano:
                        return panoIcon;
                    case SrcType.QuizLib:
                        return quizIcon;
                    case SrcType.KMap:
                        return kMapIcon;

                    // Types without a case here fall to defaultSrcIcon; this includes PPTXFile,
                    // DOCXFile, XLSXFile and the package types.
                    case SrcType.EXE:
                    case SrcType.LocalApp:
                        return generalEXEIcon;
                    case SrcType.UPK:
                        return unityIcon;
                    case SrcType.Url:
                        return urlIcon;
                    case SrcType.Zip:
                        return zipIcon;
                    // Undefine gets errorFile, which is distinct from the default icon used for
                    // recognised types that have no case.
                    case SrcType.Undefine:
                        return errorFile;
                    default:
                        return defaultSrcIcon;
                }
            }
            else
            {
                string thumbStr = thumbnail.ToLower();
                if (thumbStr == "tf")
                {
                    return teachForwardSrcIcon;
                }
                else if (thumbStr == "is")
                {
                    return imageSpaceSrcIcon;
                }
                else
                {
                    return defaultSrcIcon;
                }
            }
        }
        #endregion

        #region 获取类型名称
        /// <summary>
        /// 只根据url,获取文件类型
        /// </summary>
        /// <param name="_url"></param>
        /// <returns></returns>
        public string GetTypeName(string _url)
        {
            // The only call shown passes no thumbnail, so the type switch in the private overload
            // always decides the label returned here.
            SrcType type = ParseType(_url);
            return GetTypeName(type);
        }

        /// <summary>
        /// Mirrors GetIcon but returns Chinese display labels. The office file types and package
        /// types reach the default "默认", Undefine gives "未定义", and a thumbnail key of "tf" or "is"
        /// overrides the type just as it does for icons.
        /// </summary>
        private string GetTypeName(SrcType _srcTpe, string thumbnail = "")
        {
            if (string.IsNullOrEmpty(thumbnail))
            {
                switch (_srcTpe)
                {
                    case SrcType.Course:
                        return "课程";
                    case SrcType.Subject:
                        return "主题课程";
                    case SrcType.CourseLine:
                        return "课程线";

                    case SrcType.Picture:
                        return "图片";
                    case SrcType.Pics:
                        return "图片集";
                    case SrcType.Text:
                        return "文本";
                    case SrcType.Video:
                        return "视频";
                    case SrcType.Audio:
                        return "音频";
                    case SrcType.PPT:
                        return "静态幻灯片";
                    case SrcType.WebPage:
                        return "网页";

                    case SrcType.InterAni:
                        return "原理仿真";
                    case SrcType.SimpleAni:
                        return "动画仿真";
                    case SrcType.TaskFlow:
                        return "实验仿真";
                    case SrcType.GeneralTaskFlow:
                        return "实验仿真";
                    case SrcType.Struct:
                        return "结构仿真";
                    case SrcType.CustomObj:
                        return "物件仿真";
                    case SrcType.CustomScene:
                        return "场景仿真";
                    case SrcType.Pano:
                        return "全景仿真";
                    case SrcType.QuizLib:
                        return "电子试题";
                    case SrcType.KMap:
                        return "知识地图";

                    case SrcType.EXE:
                        return "外部程序";
                    case SrcType.LocalApp:
                        return "协议本地外接程序";
                    case SrcType.UPK:
                        return "UnityPackage";
                    case SrcType.Url:
                        return "外链地址";
                    case SrcType.Zip:
                        return "压缩包";
                    case SrcType.Undefine:
                        return "未定义";
                    default:
                        return "默认";
                }
            }
            else
            {
                string thumbStr = thumbnail.ToLower();
                if (thumbStr == "tf")
                {
                    return "遥知";
                }
                else if (thumbStr == "is")
                {
                    return "幻空间";
                }
                else
                {
                    return "其它";
                }
            }
        }
        #endregion

        #region 方便功能

        /// <summary>
        /// 判断资源类型是否是可堆叠的
        /// </summary>
        /// <param name="_src"></param>
        /// <returns></returns>
        public static bool IsStackSrc(TFSrcCell _src)
        {
            // Only the three office file types are non-stackable; every other type counts as
            // stackable, including Undefine. _src must not be null.
            if (_src.Type == SrcType.PPTXFile
                || _src.Type == SrcType.DOCXFile || _src.Type == SrcType.XLSXFile)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 判断资源类型是否是bundle类型的
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool IsBundleSrc(string url)
        {
            // Bundle types are stored as a package folder holding a platform subfolder holding the
            // main file. That layout is why the delete, copy and GetUrlPrefix routines climb extra
            // directory levels for them. TaskFlow and Pano are not in this set.
            switch (CourseSrcUtility.ParseType(url))
            {
                case SrcType.InterAni:
                case SrcType.SimpleAni:
                case SrcType.GeneralTaskFlow:
                case SrcType.KMap:
                case SrcType.Struct:
                case SrcType.CustomScene:
                case SrcType.CustomObj:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 判断资源类型是否是课程类型
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool IsCoursesTypeSrc(string url)
        {
            // Course, Subject and CourseLine only; the matching package types (CoursePackage and
            // the others) return false.
            SrcType _type = CourseSrcUtility.ParseType(url);
            if (_type == SrcType.Course || _type == SrcType.Subject || _type == SrcType.CourseLine)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 打开某个特定格式的资源。
        /// </summary>
        /// <param name="_src"></param>
        public static void OpenUnstackSrc(TFSrcCell _src)
        {
            // Any ':' is read as a drive letter or URL scheme, and the string is handed to
            // Application.OpenURL unchanged. Otherwise the path is resolved under StreamingAssets,
            // so "docs/a.pptx" opens "<streamingAssetsPath>/docs/a.pptx".
            if (_src.Url.Contains(":"))
            {
                Application.OpenURL(_src.Url);
            }
            else
            {
                Application.OpenURL(Path.Combine(Application.streamingAssetsPath, _src.Url));
            }
        }

        /// <summary>
        /// 重载
        /// </summary>
        /// <param name="_srcUrl"></param>
        public static void OpenUnstackSrc(string _srcUrl)
        {
            // Unlike the TFSrcCell overload, this one first tells the user the resource was opened
            // externally, provided TipsWinManager exists.
            if (TipsWinManager.Instance != null)
            {
                TipsWinManager.Instance.ShowTips("资源已在外部打开。", 0f);
            }
            if (_srcUrl.Contains(":"))
            {
                Application.OpenURL(_srcUrl);
            }
            else
            {
                Application.OpenURL(Path.Combine(Application.streamingAssetsPath, _srcUrl));
            }
        }

        /// <summary>
        /// 通用的资源验证方法
        /// </summary>
        /// <param name="_src"></param>
        public static void VerifiedSource(TFSrcCell _src)
        {
            // Non-course cells are marked verified without consulting any licence; only courses go
            // through the licence checks.
            if (_src is TFCourse)
            {
                VerifiedCourse(_src as TFCourse);
            }
            else
            {
                _src.SetVerified(true);
            }
        }

        /// <summary>
        /// 验证课程
        /// </summary>
        /// <param name="_course"></param>
        public static void VerifiedCourse(TFCourse _course)
        {
            // A course with no ID is fully verified, as is one whose ID ends with "sample" in any
            // letter case, for example "Physics_Sample". The sample case returns before any
            // licence is read.
            if (string.IsNullOrEmpty(_course.ID))//如果没有id
            {
                VerifyAllSourcesInCourse(_course);
            }
            else
            {
                if (_course.ID.ToLower().EndsWith("sample"))//默认示例课程有权限
                {
                    VerifyAllSourcesInCourse(_course);
                    return;
                }
                
                // The network pass runs first. If it finds no entry, it marks the course
                // unverified, and the local pass below can then mark it verified again. Where both
                // passes cover an index, the local flag is written last and wins.
                VerifiedCourseByNetCourseLics(_course);//首先按照网络授权处理

                if (LicenseUtility.CourseLicenseList != null)//再次按照本地授权验证
                {
                    for (int i = 0; i < LicenseUtility.CourseLicenseList.Count; i++)
                    {
                        if (LicenseUtility.CourseLicenseList[i].VerifyCoursesList != null)
                        {
                            for (int j = 0; j < LicenseUtility.CourseLicenseList[i].VerifyCoursesList.Length; j++)
                            {
                                // This ID comparison is exact and case-sensitive, unlike the
                                // lower-cased network key. Every matching licence entry is applied
                                // in list order, so a later match overwrites the per-index flags
                                // of an earlier one.
                                if (_course.ID == LicenseUtility.CourseLicenseList[i].VerifyCoursesList[j].id)
                                {
                                    _course.SetVerified(true);//设置该课程有授权
                                    // A full local grant verifies the course and all its chapters,
                                    // subjects, course lines and knowledge maps.
                                    if (LicenseUtility.CourseLicenseList[i].VerifyCoursesList[j].verifiedAll)
                                    {
                                        VerifyAllSourcesInCourse(_course);
                                    }
                                    else
                                    {
                                        // Flags map to SubjectsList by position; flags past the
                                        // list end are ignored. Items past the flag array keep
                                        // whatever the network pass set. For example, flags
                                        // [true,false] over three items set items 0 and 1 and
                                        // leave item 2 unchanged.
                                        if (LicenseUtility.CourseLicenseList[i].VerifyCoursesList[j].chaptersVerify != null)//受章节影响，章节授权和课程线授权能互相制衡
                                        {
                                            for (int k = 0; k < LicenseUtility.CourseLicenseList[i].VerifyCoursesList[j].chaptersVerify.Length; k++)//设置课程内部的章的授权
                                            {
                                                if (k < _course.SubjectsList.Count)
                                                {
                                                    // Each item is tested as TFChapter first, then
                                                    // TFSubject; an item of neither type is only logged.
                                                    if (_course.SubjectsList[k] is TFChapter)
                                                    {
                                                        (_course.SubjectsList[k] as TFChapter).SetVerified(LicenseUtility.CourseLicenseList[i].VerifyCoursesList[j].chaptersVerify[k]);
                                                    }
                                                    else if (_course.SubjectsList[k] is TFSubject)
                                                    {
                                                        (_course.SubjectsList[k] as TFSubject).SetVerified(LicenseUtility.CourseLicenseList[i].VerifyCoursesList[j].chaptersVerify[k]);
                                                    }
                                                    else
                                                    {
                                                        Debug.Log("该内容既不是章也不是节");
                                                    }
                                                }
                                            }
                                        }

                                        // Course lines follow the same positional rule. Knowledge
                                        // maps have no partial local flags, so they keep their
                                        // state from the network pass.
                                        if (LicenseUtility.CourseLicenseList[i].VerifyCoursesList[j].courseLineVerify != null)
                                        {
                                            for (int k = 0; k < LicenseUtility.CourseLicenseList[i].VerifyCoursesList[j].courseLineVerify.Length; k++)//设置课程内部的课程线的授权
                                            {
                                                if (k < _course.CourseLinesList.Count)
                                                {
                                                    _course.CourseLinesList[k].SetVerified(LicenseUtility.CourseLicenseList[i].VerifyCoursesList[j].courseLineVerify[k]);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 让课程内部所有的节点资源都有权限
        /// </summary>
        /// <param name="_course"></param>
        private static void VerifyAllSourcesInCourse(TFCourse _course, bool verifyAll = true)
        {
            // The course itself is always set verified, while verifyAll applies only to its
            // children. An item in SubjectsList that is neither chapter nor subject is skipped
            // silently.
            _course.SetVerified(true);
            for (int i = 0; i < _course.SubjectsList.Count; i++)
            {
                if (_course.SubjectsList[i] is TFChapter)
                {
                    (_course.SubjectsList[i] as TFChapter).SetVerified(verifyAll);
                }
                else if (_course.SubjectsList[i] is TFSubject)
                {
                    (_course.SubjectsList[i] as TFSubject).SetVerified(verifyAll);
                }
            }

            for (int i = 0; i < _course.CourseLinesList.Count; i++)
            {
                _course.CourseLinesList[i].SetVerified(verifyAll);
            }

            for (int i = 0, length = _course.KMapsList.Count; i < length; i++)
            {
                _course.KMapsList[i].SetVerified(verifyAll);
            }
        }

        /// <summary>
        /// 根据网络授权集合验证课程
        /// </summary>
        /// <param name="_course"></param>
        public static void VerifiedCourseByNetCourseLics(TFCourse _course)
        {
            // The ID is lower-cased to match the keys stored by AddNetCourseLics, so it must not
            // be null. VerifiedCourse calls this only for non-empty IDs.
            string courseId = _course.ID.ToLower();
            if (dicFromStrToCourseLic != null && dicFromStrToCourseLic.ContainsKey(courseId))
            {
                NetCourseLic _netCourseLic = dicFromStrToCourseLic[courseId];
                // A full network grant verifies every chapter, subject, course line and knowledge
                // map before the course itself.
                if (_netCourseLic.verifiedAll)
                {
                    for (int i = 0; i < _course.SubjectsList.Count; i++)
                    {
                        if (_course.SubjectsList[i] is TFChapter)
                        {
                            (_course.SubjectsList[i] as TFChapter).SetVerified(true);
                        }
                        else if (_course.SubjectsList[i] is TFSubject)
                        {
                            (_course.SubjectsList[i] as TFSubject).SetVerified(true);
                        }
                    }

                    for (int i = 0, length = _course.CourseLinesList.Count; i < length; i++)
                    {
                        _course.CourseLinesList[i].SetVerified(true);
                    }
                    for (int i = 0, length = _course.KMapsList.Count; i < length; i++)
                    {
                        _course.KMapsList[i].SetVerified(true);
                    }
                    _course.SetVerified(true);
                }
                else
                {
                    // A partial grant maps flags by position and sets items past the array end to
                    // false, unlike the local pass, which leaves them unchanged. For example,
                    // chaptersVerify [true] over three subjects gives true, false, false.
                    // chaptersVerify must be non-null whenever the course has subjects.
                    for (int subjectIndex = 0; subjectIndex < _course.SubjectsList.Count; subjectIndex++)
                    {
                        int chaptersVerifyLength = _netCourseLic.chaptersVerify.Length;
                        if (subjectIndex < chaptersVerifyLength)
                        {
                            if (_course.SubjectsList[subjectIndex] is TFChapter)
                            {
                                (_course.SubjectsList[subjectIndex] as TFChapter).SetVerified(_netCourseLic.chaptersVerify[subjectIndex]);
                            }
                            else if (_course.SubjectsList[subjectIndex] is TFSubject)
                            {
                                (_course.SubjectsList[subjectIndex] as TFSubject).SetVerified(_netCourseLic.chaptersVerify[subjectIndex]);
                            }
                        }
                        else
                        {
                            if (_course.SubjectsList[subjectIndex] is TFChapter)
                            {
                                (_course.SubjectsList[subjectIndex] as TFChapter).SetVerified(false);
                            }
                            else if (_course.SubjectsList[subjectIndex] is TFSubject)
                            {
                                (_course.SubjectsList[subjectIndex] as TFSubject).SetVerified(false);
                            }
                        }
                    }

                    // Course lines follow the same rule: positions beyond courseLineVerify become
                    // unverified, and courseLineVerify must be non-null when lines exist.
                    // Knowledge maps are left untouched in this branch.
                    for (int i = 0, length = _course.CourseLinesList.Count; i < length; i++)
                    {
                        int courseLineVerifyLength = _netCourseLic.courseLineVerify.Length;
                        if (i < courseLineVerifyLength)
                        {
                            _course.CourseLinesList[i].SetVerified(_netCourseLic.courseLineVerify[i]);
                        }
                        else
                        {
                            _course.CourseLinesList[i].SetVerified(false);
                        }
                    }

                    // Having any licence entry, even one with every flag false, marks the course
                    // itself verified.
                    _course.SetVerified(true);
                }
            }
            else
            {
                // With no entry the course is marked unverified, and its chapters, course lines
                // and maps keep their current state.
                Debug.Log("暂无对应的授权信息");
                _course.SetVerified(false);
            }
        }
        #endregion

        #region copy资源到persistent路径
        /// <summary>
        /// customPackagePath是文件本身路径，包括文件本身
        /// </summary>
        /// <param name="customPackagePath"></param>
        /// <param name="doneActionWithMainFileRelativeUrlInPersistent">参数是主文件相对PersistentPath路径</param>
        /// <param name="failAction"></param>
        public void ImportCustomPackage(string customPackagePath, Action<string> doneActionWithMainFileRelativeUrlInPersistent, Action failAction)
        {
            // The target folder is named after the package file without its extension; for
            // example, "D:/pkg/physics.cpk" goes to "<persistentDataPath>/Custom/physics". If that
            // folder exists, unzipping waits for the user to confirm. When no MsgWinManager
            // exists, the method returns without calling either callback.
            if (Directory.Exists(Path.Combine(Application.persistentDataPath, "Custom", Path.GetFileNameWithoutExtension(customPackagePath))))
            {
                if (MsgWinManager.Instance == null)
                {
                    return;
                }

                MsgWinManager.Instance.ShowMsg("同名课程已经存在,是否替换？", "确定", () =>
                 {
                     if (TipsWinManager.Instance != null)
                     {
                         TipsWinManager.Instance.ShowDyEllipsisTipsNeedCancel("正在导入课程");
                     }

                     // Extraction overwrites files of the same name but does not clear the
                     // existing folder, so files absent from the new package remain.
                     StartCoroutine(UnzipCoursePackage(customPackagePath, doneActionWithMainFileRelativeUrlInPersistent, failAction));
                 }, null);
            }
            else
            {
                if (TipsWinManager.Instance != null)
                {
                    TipsWinManager.Instance.ShowDyEllipsisTipsNeedCancel("正在导入课程");
                }

                StartCoroutine(UnzipCoursePackage(customPackagePath, doneActionWithMainFileRelativeUrlInPersistent, failAction));
            }
        }

        /// <summary>
        /// 解压课程资源包
        /// </summary>
        /// <param name="fullUrl">资源包路径，包含文件名</param>
        /// <param name="doneActionWithMainFileRelativeUrlInPersistent"></param>
        /// <param name="failAction"></param>
        /// <returns></returns>
        IEnumerator UnzipCoursePackage(string fullUrl, Action<string> doneActionWithMainFileRelativeUrlInPersistent, Action failAction)
        {
            // The coroutine's own tip replaces the one shown by the caller. All extraction and XML
            // rewriting run synchronously inside the first step, before any yield. This is
            // necessary because C# does not allow a yield return inside a try block that has a
            // catch clause.
            if (TipsWinManager.Instance != null)
            {
                TipsWinManager.Instance.ShowDyEllipsisTipsNeedCancel("导入中，请耐心等候……");
            }

            // path is the absolute extraction folder. mainFileUrl is the same folder relative to
            // persistentDataPath, for example "Custom/physics", and the main file's name is
            // appended to it below.
            string path = Path.Combine(Application.persistentDataPath, "Custom", Path.GetFileNameWithoutExtension(fullUrl));
            string mainFileUrl = Path.Combine("Custom", Path.GetFileNameWithoutExtension(fullUrl));
            try
            {
                // A zip with no entries creates no folder and finds no main file. mainFileUrl then
                // stays "Custom/<name>", and that folder path is what the done callback receives.
                ZipFile zFile = ZipFile.Read(fullUrl);
                if (zFile != null && zFile.Count > 0)
                {
                    DirectoryInfo customDir = Directory.CreateDirectory(path);

                    //解压zip文件
                    foreach (ZipEntry readerFile in zFile)
                    {
                        // Every entry is checked before it is extracted. An entry such as
                        // "../x.dll" resolving outside the folder throws, which the catch below
                        // turns into the failure path, while entries already extracted stay on
                        // disk.
                        if (!IsEntryInsideFolder(path, readerFile.FileName))
                        {
                            throw new IOException("Invalid entry path: " + readerFile.FileName);
                        }
                        readerFile.Extract(path, ExtractExistingFileAction.OverwriteSilently);
                    }

                    //寻找其中的相应扩展名的文件，将文件内容的路径添加相应的身份前缀
                    FileInfo[] customFiles = customDir.GetFiles();
                    if (customFiles != null && customFiles.Length > 0)
                    {
                        for (int i = 0; i < customFiles.Length; i++)
                        {
                            string fileExt = customFiles[i].Extension;
                            if (fileExt == ".course" || fileExt == ".courseline" || fileExt == ".subject")//此处保证customDir下指定格式文件不会大于一个
                            {
                                // The prefix is the absolute extraction folder, so relative urls
                                // inside the main file become absolute paths under
                                // persistentDataPath.
                                UpdateMainFileUrlInfo(fileExt, customFiles[i].FullName, Path.Combine(Application.persistentDataPath, "Custom", customDir.Name));
                                mainFileUrl = Path.Combine(mainFileUrl, customFiles[i].Name);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On failure the progress tip is cancelled, the fail callback runs, and then an
                // error tip with the exception message is shown. yield break ensures the done
                // callback never runs.
                if (TipsWinManager.Instance != null)
                {
                    TipsWinManager.Instance.CancelDyEllipsisTips();
                }
                if (failAction != null)
                {
                    failAction();
                }
                if (TipsWinManager.Instance != null)
                {
                    TipsWinManager.Instance.ShowTips("导入解压失败。" + e.Message, 0f);
                }

                yield break;
            }

            // One frame passes before the callback. The relative path is switched to forward
            // slashes, so the caller gets, for example, "Custom/physics/physics.course".
            yield return 0;
            mainFileUrl = mainFileUrl.Replace("\\", "/");
            if (!string.IsNullOrEmpty(mainFileUrl))
            {
                if (doneActionWithMainFileRelativeUrlInPersistent != null)
                {
                    doneActionWithMainFileRelativeUrlInPersistent(mainFileUrl);
                }
            }
            else
            {
                if (TipsWinManager.Instance != null)
                {
                    TipsWinManager.Instance.ShowTips("资源包主文件不存在。", 0f);
                }
                if (failAction != null)
                {
                    failAction();
                }
            }
            // The progress tip is cancelled only one frame after the done or fail callback, so the
            // tip stays visible while the callback does its work.
            yield return 0;
            if (TipsWinManager.Instance != null)
            {
                TipsWinManager.Instance.CancelDyEllipsisTips();
            }
        }

        /// <summary>
        /// Both paths are made absolute, and the base gets exactly one trailing separator. Without
        /// it, "/data/Custom/p" would accept an entry resolving to "/data/Custom/pkg2/x" by plain
        /// prefix match. The comparison is ordinal, so it is case-sensitive.
        /// </summary>
        private static bool IsEntryInsideFolder(string baseFolder, string entryName)
        {
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string targetPath = Path.GetFullPath(Path.Combine(baseFolder, entryName));
            return targetPath.StartsWith(basePath, StringComparison.Ordinal);
        }

        /// <summary>
        /// The main file is loaded with XmlResolver set to null, so external DTDs and entities are
        /// not fetched. Selected url attributes are rewritten to Path.Combine(prefix,
        /// RegOriUrl(old)), and the file is saved in place. Path.Combine returns a rooted second
        /// argument unchanged, so urls that are already absolute local paths keep their value.
        /// </summary>
        private void UpdateMainFileUrlInfo(string ext, string mainFilePath, string prefix)
        {
            XmlDocument mainDoc = new XmlDocument();
            mainDoc.XmlResolver = null;
            mainDoc.Load(mainFilePath);

            switch (ext)
            {
                case ".course":
                    // For a course, src nodes are taken both from chapters' subjects and from
                    // subjects directly under content; other src locations in the file are left as
                    // they are.
                    XmlNodeList courseXMLList = mainDoc.SelectNodes("course/content/chapter/subject/src | course/content/subject/src");
                    for (int i = 0; i < courseXMLList.Count; i++)
                    {
                        if ((courseXMLList[i] as XmlElement).HasAttribute("url"))
                        {
                            courseXMLList[i].Attributes["url"].Value = Path.Combine(prefix, RegOriUrl(courseXMLList[i].Attributes["url"].Value));
                        }
                    }
                    ////课程线与知识地图
                    XmlNodeList courseLineListXML = mainDoc.SelectNodes("course/courseLines/courseLine/src | course/courseLines/courseLine/courseNode/src | course/kMaps/kMap");
                    // This second pass covers course-line src nodes, src nodes inside course
                    // nodes, and the kMap elements themselves, whose own url attribute is
                    // rewritten.
                    for (int i = 0; i < courseLineListXML.Count; i++)
                    {
                        if ((courseLineListXML[i] as XmlElement).HasAttribute("url"))
                        {
                            courseLineListXML[i].Attributes["url"].Value = Path.Combine(prefix, RegOriUrl(courseLineListXML[i].Attributes["url"].Value));
                        }
                    }

                    break;
                case ".courseline":
                    // A standalone course line file rewrites its own src nodes and those inside
                    // its course nodes, using the same prefix rule as a course.
                    XmlNodeList coureslineXMLList = mainDoc.SelectNodes("courseLine/src | courseLine/courseNode/src");
                    for (int i = 0; i < coureslineXMLList.Count; i++)
                    {
                        if ((coureslineXMLList[i] as XmlElement).HasAttribute("url"))
                        {
                            coureslineXMLList[i].Attributes["url"].Value = Path.Combine(prefix, RegOriUrl(coureslineXMLList[i].Attributes["url"].Value));
                        }
                    }
                    break;
                case ".subject":
                    // A standalone subject file has only its direct src children rewritten.
                    XmlNodeList subjectXMLList = mainDoc.SelectNodes("subject/src");
                    for (int i = 0; i < subjectXMLList.Count; i++)
                    {
                        if ((subjectXMLList[i] as XmlElement).HasAttribute("url"))
                        {
                            subjectXMLList[i].Attributes["url"].Value = Path.Combine(prefix, RegOriUrl(subjectXMLList[i].Attributes["url"].Value));
                        }
                    }
                    break;
            }
            SaveXmlFile(mainDoc, mainFilePath);
        }

        /// <summary>
        /// For "[ISVR]" paths, the first three segments are dropped, splitting on either slash. For
        /// example, "[ISVR]/Pub/Bio/cell/a.png" splits into [ISVR], "", Pub, Bio, cell, a.png, so
        /// segments from index 3 give "Bio/cell/a.png". A path with no more than three segments
        /// becomes "". Other urls are returned unchanged.
        /// </summary>
        private string RegOriUrl(string oriUrl)
        {
            string relativeUrl = oriUrl;
            if (oriUrl.StartsWith("[ISVR]"))
            {
                relativeUrl = "";
                string[] urlAry = oriUrl.Split(new char[] { '/', '\\' });
                for (int i = 3; i < urlAry.Length; i++)
                {
                    relativeUrl = Path.Combine(relativeUrl, urlAry[i]);
                }
            }
            return relativeUrl;
        }

        /// <summary>
        /// 保存xml文档到指定路径
        /// </summary>
        /// <param name="willSaveXmlDoc"></param>
        /// <param name="xmlPath"></param>
        /// <param name="_actionAfterSaving"></param>
        private void SaveXmlFile(XmlDocument willSaveXmlDoc, string xmlPath, Action _actionAfterSaving = null)
        {
            // The file is overwritten rather than appended to and written as UTF-8 without a byte
            // order mark. The optional callback runs only after the writer has been released.
            StreamWriter sw;
            UTF8Encoding utf8WithoutBom = new UTF8Encoding(false);//xml无BOM（byte order mask） .net用utf8带bom(EF BB BF)
            sw = new StreamWriter(xmlPath, false, utf8WithoutBom);
            willSaveXmlDoc.Save(sw);
            sw.Dispose();
            sw.Close();
            Debug.Log("文件已保存到：" + xmlPath);
            if (_actionAfterSaving != null)
            {
                _actionAfterSaving();
            }
        }
        #endregion

        #region 删除PersitentPath路径中的资源
        /// <summary>
        /// 删除PersitentPath路径中的资源
        /// </summary>
        /// <param name="urlInPersistent"></param>
        /// <param name="doneActionWithMainFileRelativeUrlInPersistent"></param>
        /// <param name="failAction"></param>
        public void RemoveCustomSourceFromPersitentPath(string urlInPersistent, Action<string> doneActionWithMainFileRelativeUrlInPersistent, Action failAction)
        {
            // The progress tip is shown first, and every branch below cancels it after calling
            // either the done or the fail callback.
            if (TipsWinManager.Instance != null)
            {
                TipsWinManager.Instance.ShowDyEllipsisTipsNeedCancel("正在删除资源，请稍候");
            }
            Debug.Log("urlInPersistent:" + urlInPersistent);
            // A bundle's main file sits two levels below its package folder, so the grandparent is
            // deleted. For example, "Custom/pump[iani]/Windows/main.iani" removes
            // "Custom/pump[iani]" with everything in it.
            if (IsBundleSrc(urlInPersistent))
            {
                DirectoryInfo deleteDir = new DirectoryInfo(Path.Combine(Application.persistentDataPath, urlInPersistent)).Parent.Parent;
                if (deleteDir.Exists)
                {
                    deleteDir.Delete(true);
                    if (doneActionWithMainFileRelativeUrlInPersistent != null)
                    {
                        doneActionWithMainFileRelativeUrlInPersistent(urlInPersistent);
                    }
                    if (TipsWinManager.Instance != null)
                    {
                        TipsWinManager.Instance.CancelDyEllipsisTips();
                    }
                }
                else
                {
                    if (failAction != null)
                    {
                        failAction();
                    }
                    if (TipsWinManager.Instance != null)
                    {
                        TipsWinManager.Instance.CancelDyEllipsisTips();
                    }
                }
            }
            else if (IsCoursesTypeSrc(urlInPersistent))
            {
                // A course-type main file sits directly in its import folder, so the parent is
                // deleted. For example, "Custom/physics/physics.course" removes "Custom/physics".
                DirectoryInfo deleteDir = new DirectoryInfo(Path.Combine(Application.persistentDataPath, urlInPersistent)).Parent;
                if (deleteDir.Exists)
                {
                    deleteDir.Delete(true);
                    if (doneActionWithMainFileRelativeUrlInPersistent != null)
                    {
                        doneActionWithMainFileRelativeUrlInPersistent(urlInPersistent);
                    }
                    if (TipsWinManager.Instance != null)
                    {
                        TipsWinManager.Instance.CancelDyEllipsisTips();
                    }
                }
                else
                {
                    if (failAction != null)
                    {
                        failAction();
                    }
                    if (TipsWinManager.Instance != null)
                    {
                        TipsWinManager.Instance.CancelDyEllipsisTips();
                    }
                }
            }
            else
            {
                // Any other resource is a single file copied flat into Custom, so only that file
                // is removed.
                FileInfo deleteFile = new FileInfo(Path.Combine(Application.persistentDataPath, urlInPersistent));
                if (deleteFile.Exists)
                {
                    deleteFile.Delete();
                    if (doneActionWithMainFileRelativeUrlInPersistent != null)
                    {
                        doneActionWithMainFileRelativeUrlInPersistent(urlInPersistent);
                    }
                    if (TipsWinManager.Instance != null)
                    {
                        TipsWinManager.Instance.CancelDyEllipsisTips();
                    }
                }
                else
                {
                    if (failAction != null)
                    {
                        failAction();
                    }
                    if (TipsWinManager.Instance != null)
                    {
                        TipsWinManager.Instance.CancelDyEllipsisTips();
                    }
                }
            }
        }
        #endregion

        #region 复制任意文件到Persitent路径
        /// <summary>
        /// o将ISVR自定义格式等资源复制到PersitentPath路径，以此来导入文件到项目中使用，少量资源可以用此方案，如果数量很多，则需要提供整体的解压方法。
        /// </summary>
        /// <param name="doneAction">参数为相对PersitentPath路径下的资源绝对路径</param>
        public void CopySrcToPersitentPath(string oriSrcPath, Action<string> doneAction, Action failAction)
        {
            // A missing source file returns at once, with no tip and no callback. A bundle copies
            // its whole package folder, the grandparent of the main file. For example,
            // "D:/lib/pump[iani]/Windows/main.iani" copies "D:/lib/pump[iani]", and the done
            // callback receives "Custom/pump[iani]/Windows/main.iani".
            if (!File.Exists(oriSrcPath))
            {
                return;
            }
            if (IsBundleSrc(oriSrcPath))//如果是bundle文件
            {
                DirectoryInfo unstackDir = new DirectoryInfo(new FileInfo(oriSrcPath).Directory.Parent.FullName);
                string _mainFileParentUrl = Path.Combine("Custom", unstackDir.Name, new FileInfo(oriSrcPath).Directory.Name);//目标路径在PublicPath中的相对路径，含<OS>目录
                // The existence check targets the platform subfolder inside the package folder;
                // when it exists, the copy waits for confirmation. Without a MsgWinManager, the
                // method returns with no callback.
                if (Directory.Exists(Path.Combine(Application.persistentDataPath, _mainFileParentUrl)))
                {
                    if (MsgWinManager.Instance == null)
                    {
                        return;
                    }

                    MsgWinManager.Instance.ShowMsg("同名资源已经存在,是否替换？", "确定", () =>
                     {
                         if (TipsWinManager.Instance != null)
                         {
                             TipsWinManager.Instance.ShowDyEllipsisTipsNeedCancel("正在导入资源");
                         }

                         StartCoroutine(CopyFolderCoroutine(unstackDir.FullName, () =>
                         {
                             doneAction(Path.Combine(_mainFileParentUrl, Path.GetFileName(oriSrcPath)));
                         }, null));
                     }, null);
                }
                else
                {
                    if (TipsWinManager.Instance != null)
                    {
                        TipsWinManager.Instance.ShowDyEllipsisTipsNeedCancel("正在导入资源");
                    }

                    StartCoroutine(CopyFolderCoroutine(unstackDir.FullName, () =>
                      {
                          doneAction(Path.Combine(_mainFileParentUrl, Path.GetFileName(oriSrcPath)));
                      }, null));
                }
            }
            else
            {
                // Non-bundle files are copied flat, so two sources with the same file name from
                // different folders collide. The done callback receives the path relative to
                // persistentDataPath, for example "Custom/a.png".
                string _mainFileParentUrl = Path.Combine("Custom", Path.GetFileName(oriSrcPath));//目标路径在PublicPath中的相对路径
                if (File.Exists(Path.Combine(Application.persistentDataPath, _mainFileParentUrl)))
                {
                    if (MsgWinManager.Instance == null)
                    {
                        return;
                    }

                    MsgWinManager.Instance.ShowMsg("同名资源已经存在,是否替换？", "确定", () =>
                     {
                         if (TipsWinManager.Instance != null)
                         {
                             TipsWinManager.Instance.ShowDyEllipsisTipsNeedCancel("正在导入资源");
                         }

                         StartCoroutine(CopySourceCoroutine(oriSrcPath, () =>
                         {
                             doneAction(_mainFileParentUrl);
                         }, null));
                     }, null);
                }
                else
                {
                    if (TipsWinManager.Instance != null)
                    {
                        TipsWinManager.Instance.ShowDyEllipsisTipsNeedCancel("正在导入资源");
                    }

                    StartCoroutine(CopySourceCoroutine(oriSrcPath, () =>
                    {
                        doneAction(_mainFileParentUrl);
                    }, null));
                }
            }
        }
        /// <summary>
        /// copy文件
        /// </summary>
        /// <param name="oriSourcePath"></param>
        /// <param name="doneAction"></param>
        /// <param name="failAction"></param>
        /// <returns></returns>
        IEnumerator CopySourceCoroutine(string oriSourcePath, Action doneAction, Action failAction)
        {
            // Waiting one frame lets the progress tip render before the blocking copy. File.Copy
            // does not create directories, so the Custom folder must already exist. doneAction is
            // invoked without a null check.
            yield return 0;
            File.Copy(oriSourcePath, Path.Combine(Application.persistentDataPath, "Custom", Path.GetFileName(oriSourcePath)), true);
            if (TipsWinManager.Instance != null)
            {
                TipsWinManager.Instance.CancelDyEllipsisTips();
            }

            doneAction();
        }
        /// <summary>
        /// copy整个包文件夹
        /// </summary>
        /// <param name="oriFolderPath"></param>
        /// <param name="doneAction"></param>
        /// <param name="failAction"></param>
        /// <returns></returns>
        IEnumerator CopyFolderCoroutine(string oriFolderPath, Action doneAction, Action failAction)
        {
            // The package folder is recreated under Custom and overwritten file by file. Unlike a
            // single-file copy, this creates any missing directories.
            yield return 0;
            CopyFolderToFolder(oriFolderPath, Path.Combine(Application.persistentDataPath, "Custom"));
            if (TipsWinManager.Instance != null)
            {
                TipsWinManager.Instance.CancelDyEllipsisTips();
            }

            if (doneAction != null)
            {
                doneAction();
            }
        }
        /// <summary>
        /// 做个方法将action封装为IEnumerator，以便当一个动作执行完后执行下个action
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public static IEnumerator InvokeAction(Action action)
        {
            // The action runs one frame after the coroutine starts. A further frame follows, so a
            // caller that yields on this coroutine resumes one frame after the action.
            yield return 0;
            if (action != null)
            {
                action();
            }
            yield return 0;
        }
        //将文件夹复制到指定的父文件夹下
        private void CopyFolderToFolder(string oriFolder, string destParentFolder)
        {
            // Recursion recreates oriFolder under destParentFolder by its name. For example,
            // "D:/lib/pump[iani]" becomes "<dest>/pump[iani]" with all its subfolders. Files are
            // overwritten, and files already present only in the destination are kept.
            DirectoryInfo destDir = Directory.CreateDirectory(Path.Combine(destParentFolder, Path.GetFileName(oriFolder)));
            DirectoryInfo oriDir = new DirectoryInfo(oriFolder);
            FileInfo[] files = oriDir.GetFiles();
            foreach (FileInfo file in files)
            {
                File.Copy(file.FullName, Path.Combine(destDir.FullName, file.Name), true);
            }
            DirectoryInfo[] subDirs = oriDir.GetDirectories();
            foreach (DirectoryInfo dir in subDirs)
            {
                CopyFolderToFolder(dir.FullName, destDir.FullName);
            }
        }
        /// <summary>
        /// 获取一个课程的url前缀
        /// </summary>
        /// <param name="_url"></param>
        /// <returns></returns>
        public static string GetUrlPrefix(string _url)
        {
            // The prefix is the url minus its last segment. For example,
            // "Custom/physics/physics.course" (29 characters, file name 14) gives parentLength 14
            // and "Custom/physics". A bare "a.png" gives parentLength -1 and an empty prefix.
            string fileName = Path.GetFileName(_url);
            int parentLength = _url.Length - fileName.Length - 1;
            string parentUrl = parentLength > 0 ? _url.Remove(parentLength) : "";
            // A bundle main-file url climbs two more levels. For example,
            // "lib/pump[iani]/Windows/main.iani" returns "lib", the folder containing the package.
            // Such a url needs a segment above the package folder, since
            // "pump[iani]/Windows/main.iani" makes the last Remove get -1 and throw. The tag form
            // "lib/pump[iani]" returns "lib" through the else branch.
            if (IsBundleSrc(_url) && !_url.EndsWith("]"))//pkg[tag]/<OS>/file.ext 形式；x[tag] 形式本身即包目录
            {
                fileName = Path.GetFileName(parentUrl);
                parentUrl = parentUrl.Remove(parentUrl.Length - fileName.Length - 1);
                fileName = Path.GetFileName(parentUrl);
                return parentUrl.Remove(parentUrl.Length - fileName.Length - 1);
            }
            else
            {
                return parentUrl;
            }
        }
        #endregion
    }
}
