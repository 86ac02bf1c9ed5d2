/*
 * Central opener for resources. OpenTFSrcCell first looks for a card template whose public
 * LoadSrcUI method takes a parameter type that matches the resource. Otherwise it dispatches on
 * SrcType to the catalog window, a media window, the system opener, or a not-supported tip. Awake
 * wires and hides every window. Start routes the controller's link callbacks to CourseSrcUtility
 * and waits for system settings before opening a bound resource. Focus is one field, so focusing
 * one card hides the previous one. srcRows lets search and reordering find each listed resource's
 * row, and only one media window is open at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using GeneralCtrller;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;

namespace NorriVan.Course
{
    /// <summary>
    /// 平台打开资源的入口：按资源类型分派——bundle 资源在 ActiveSrcList 中生成其资源卡片，课程、主题课、课程线在课程目录窗口中列出其资源，
    /// 图片、图片集、文本、音频、视频在媒体窗口中打开，办公文件与网页交给系统打开，其余类型提示暂不支持
    /// </summary>
    public class GeneralSourceViewAPI : MonoBehaviour
    {
        public static GeneralSourceViewAPI Instance;

        [Header("资源卡片")]
        public RectTransform activeSrcList;
        [Tooltip("各类 bundle 资源的卡片模板，按其 LoadSrcUI 接收的资源类型选用")]
        public List<BaseSourceUICell> srcCellTemplates = new List<BaseSourceUICell>();

        [Header("课程目录窗口")]
        public GameObject courseWin;
        public Text courseTitleText;
        public InputField searchInput;
        public RectTransform courseContent;
        [Tooltip("目录中的一行：按钮，子物体 Icon、Text、UpBtn、DownBtn、NewBtn")]
        public RectTransform srcItemTemplate;

        [Header("媒体窗口，均有子物体 TitleText、CloseBtn")]
        public GameObject imageWin;
        public RawImage imageRawImage;
        public GameObject imagesWin;
        public RawImage imagesRawImage;
        public Text imagesPageText;
        public GameObject textWin;
        public Text textContentText;
        public GameObject audioWin;
        public AudioSource audioSource;
        public GameObject videoWin;
        public VideoPlayer videoPlayer;

        /// <summary>
        /// The resource whose card is visible; set by SetFocusTFSrcCell and cleared by
        /// RemoveFocusTFSrcCell.
        /// </summary>
        private TFSrcCell curFocusTFSrcCell;
        /// <summary>
        /// Resource shown in the catalog window, and the callback to run when that window closes.
        /// </summary>
        private TFSrcCell curCourseSrc;
        private Action courseExitAction;
        private Action mediaCloseAction;
        /// <summary>
        /// Pictures of the open image set and the zero-based index of the one shown.
        /// </summary>
        private Texture2D[] curImages;
        private int curImageNum;
        /// <summary>
        /// Maps each listed resource to its row GameObject; it is cleared whenever the rows are
        /// rebuilt.
        /// </summary>
        private readonly Dictionary<TFSrcCell, GameObject> srcRows = new Dictionary<TFSrcCell, GameObject>();

        private void Awake()
        {
            Instance = this;
            courseWin.SetActive(false);
            srcItemTemplate.gameObject.SetActive(false);
            // The windows need these children: CloseBtn (all), PreBtn and NextBtn (image set),
            // PlayBtn and PauseBtn (audio).
            courseWin.transform.Find("CloseBtn").GetComponent<Button>().onClick.AddListener(CloseCourseWin);
            searchInput.onValueChanged.AddListener(SearchInCourse);
            foreach (GameObject win in new[] { imageWin, imagesWin, textWin, audioWin, videoWin })
            {
                win.SetActive(false);
                win.transform.Find("CloseBtn").GetComponent<Button>().onClick.AddListener(CloseMediaWin);
            }
            // Previous and next may pass out-of-range indices. ShowImageOfImages clamps them, so
            // the first and last pictures stay in place.
            imagesWin.transform.Find("PreBtn").GetComponent<Button>().onClick.AddListener(() => ShowImageOfImages(curImageNum - 1));
            imagesWin.transform.Find("NextBtn").GetComponent<Button>().onClick.AddListener(() => ShowImageOfImages(curImageNum + 1));
            audioWin.transform.Find("PlayBtn").GetComponent<Button>().onClick.AddListener(() => audioSource.Play());
            audioWin.transform.Find("PauseBtn").GetComponent<Button>().onClick.AddListener(() => audioSource.Pause());
            // A video error only shows a tip; the window stays open.
            videoPlayer.errorReceived += (vp, msg) => TipsWinManager.Instance?.ShowTips("视频播放失败：" + msg, 0f);
        }

        private void Start()
        {
            // 控制器里的资源链接与附加媒体由平台打开
            CtrllerManager.instance.LoadSourceActionByUrlName = (actorName, url, para, fromRT, onExit) => CourseSrcUtility.instance.GeneralLoad(url, para);
            // The XML variant takes url and para from the node's attributes.
            CtrllerManager.instance.LoadSourceActionByXmlNode = (xn, fromRT, onExit) =>
                CourseSrcUtility.instance.GeneralLoad((xn as XmlElement).GetAttribute("url"), (xn as XmlElement).GetAttribute("para"));
            CtrllerManager.instance.LoadExtSourceAction = OpenExtMedia;
            StartCoroutine(OpenBindingSrcAfterSettingLoaded());
        }

        /// <summary>
        /// 系统设置载入后：[ISVR] 换成资源服务器根地址；绑定了唯一资源时打开它
        /// </summary>
        IEnumerator OpenBindingSrcAfterSettingLoaded()
        {
            // Polls once per frame until SystemSetting exists and reports that its settings have
            // loaded.
            while (SystemSetting.Instance == null || !SystemSetting.systemSettingLoaded)
            {
                yield return null;
            }
            TFSrcCell.netUrlPrefix = SystemSetting.Instance.serverStaticUrlRoot;
            if (SystemSetting.isBindingSrc)
            {
                CourseSrcUtility.instance.GeneralLoad(SystemSetting.Instance.bindingSrcPath);
            }
        }

        private void Update()
        {
            // 启动参数 src= 要求直接打开的资源（远程系统设置载入后才解析）
            if (SystemSetting.isOpenSrc)
            {
                // The flag is cleared before loading, so each request is handled in one frame
                // only.
                SystemSetting.isOpenSrc = false;
                TFSrcCell.netUrlPrefix = SystemSetting.Instance.serverStaticUrlRoot;
                CourseSrcUtility.instance.GeneralLoad(UrlOfSrcID(SystemSetting.openSrcID));
            }
        }

        /// <summary>
        /// 资源编号在已登记资源中的 url；没有登记时按 url 对待
        /// </summary>
        private static string UrlOfSrcID(string srcID)
        {
            // Single quotes are removed from the ID before it goes into the XPath predicate, so
            // "a'b" is looked up as "ab". With no verified list, the ID itself is returned.
            XmlElement srcEle = TFSrcCell.verifiedSourcesListXDoc == null ? null
                : TFSrcCell.verifiedSourcesListXDoc.SelectSingleNode("root/src[@id='" + srcID.Replace("'", "") + "']") as XmlElement;
            return srcEle != null ? srcEle.GetAttribute("url") : srcID;
        }

        #region 打开资源
        /// <summary>
        /// 打开资源；onExit 在资源卡片、课程目录或媒体窗口关闭时执行
        /// </summary>
        public void OpenTFSrcCell(TFSrcCell src, RectTransform fromRT, Action onExit)
        {
            if (src == null) return;
            // Template choice uses reflection. The first template whose LoadSrcUI takes a
            // first-parameter type that accepts this resource wins, so list order decides between
            // overlapping types. Each template needs exactly one public method named LoadSrcUI.
            BaseSourceUICell template = srcCellTemplates.Find(t => LoadSrcUIMethod(t).GetParameters()[0].ParameterType.IsInstanceOfType(src));
            if (template != null)
            {
                OpenSrcCell(template, src, onExit);
                return;
            }
            // Only resources with no matching card template reach this switch.
            switch (src.Type)
            {
                case SrcType.Course:
                case SrcType.Subject:
                case SrcType.CourseLine:
                    StartCoroutine(LoadCourseTypeSrc(src, onExit));
                    break;
                case SrcType.Picture:
                    // A null texture means the load failed; a loaded texture takes the resource
                    // name as its window title.
                    StartCoroutine(ResManager.Instance.LoadImgFromStreamingAssetsPath(src.Url, tex =>
                    {
                        if (tex == null) LoadFailed(src);
                        else { tex.name = src.Name; OpenImage(tex, onExit); }
                    }));
                    break;
                case SrcType.Pics:
                    // An image set loads its list file first, then each picture in turn through
                    // LoadPics.
                    StartCoroutine(ResManager.Instance.LoadOnceTxtFromStreamingAssetsPath(src.Url, text => StartCoroutine(LoadPics(src, text, onExit)), error => LoadFailed(src)));
                    break;
                case SrcType.Text:
                    // The text is wrapped in a TextAsset so it shares OpenText with controller
                    // media, and the resource name becomes the title.
                    StartCoroutine(ResManager.Instance.LoadOnceTxtFromStreamingAssetsPath(src.Url, text => OpenText(new TextAsset(text) { name = src.Name }, onExit), error => LoadFailed(src)));
                    break;
                case SrcType.Audio:
                    StartCoroutine(LoadAudio(src, onExit));
                    break;
                case SrcType.Video:
                    StartCoroutine(CheckVideo(src, onExit));
                    break;
                case SrcType.PPTXFile:
                case SrcType.DOCXFile:
                case SrcType.XLSXFile:
                case SrcType.WebPage:
                case SrcType.Url:
                case SrcType.LocalApp:
                    // These types are handed to OpenUnstackSrc, and onExit is not called for them
                    // here.
                    CourseSrcUtility.OpenUnstackSrc(src.Url);
                    break;
                default:
                    TipsWinManager.Instance?.ShowTips("暂时不支持该类型的资源", 0f);
                    Debug.Log("暂时不支持该类型的资源： " + src.Type);
                    break;
            }
        }

        /// <summary>
        /// 直接按 url 打开资源
        /// </summary>
        public void OpenSource(string url)
        {
            CourseSrcUtility.instance.GeneralLoad(url);
        }

        private static MethodInfo LoadSrcUIMethod(BaseSourceUICell cell)
        {
            return cell.GetType().GetMethod("LoadSrcUI");
        }

        /// <summary>
        /// 在 ActiveSrcList 中生成资源卡片并加载；已打开的资源只显示其卡片，
        /// 其主体已被销毁时（如另一 .cuss 成为主场景后原场景随之卸载）去掉原卡片，重新加载
        /// </summary>
        private void OpenSrcCell(BaseSourceUICell template, TFSrcCell src, Action onExit)
        {
            if (src.MySrcUICell != null)
            {
                // 没有主体或主体还在时只显示卡片（已销毁的主体：引用还在，而 Unity 的 == null 成立）
                if (ReferenceEquals(src.MyMainBody, null) || src.MyMainBody != null)
                {
                    src.MySrcUICell.ShowSrc();
                    return;
                }
                // A card whose body was destroyed is torn down first. That resets the resource's
                // loaded state, so the new card loads it again.
                src.MySrcUICell.DestroyMyself();
            }
            // The clone is renamed to the template's name and activated before LoadSrcUI runs.
            BaseSourceUICell cell = Instantiate(template, activeSrcList);
            cell.name = template.name;
            cell.gameObject.SetActive(true);
            // The reflective call passes (resource, onExit), so LoadSrcUI must take exactly these
            // two arguments in that order.
            LoadSrcUIMethod(cell).Invoke(cell, new object[] { src, onExit });
        }

        /// <summary>
        /// 聚焦的资源只有一个：聚焦新资源时隐藏原来的
        /// </summary>
        internal void SetFocusTFSrcCell(TFSrcCell src)
        {
            // The old card is hidden through HideSrcAndRecord so its toggle state matches.
            // Refocusing the same resource leaves it untouched.
            if (curFocusTFSrcCell != null && curFocusTFSrcCell != src && curFocusTFSrcCell.MySrcUICell != null)
            {
                curFocusTFSrcCell.MySrcUICell.HideSrcAndRecord();
            }
            curFocusTFSrcCell = src;
        }

        internal void RemoveFocusTFSrcCell(TFSrcCell src)
        {
            // Focus is cleared only when the removed resource is the focused one, so closing a
            // background card leaves focus alone.
            if (curFocusTFSrcCell == src) curFocusTFSrcCell = null;
        }

        /// <summary>
        /// 关闭当前聚焦的资源
        /// </summary>
        public void ExitCurFocusTFSrcCell()
        {
            if (curFocusTFSrcCell != null && curFocusTFSrcCell.MySrcUICell != null)
            {
                curFocusTFSrcCell.MySrcUICell.ExitSrc();
            }
        }

        private void LoadFailed(TFSrcCell src)
        {
            // Marks the resource as failed and tells the user; no card or window is opened.
            src.LoadedFail = true;
            TipsWinManager.Instance?.ShowTips("资源加载失败：" + src.Name, 0f);
        }
        #endregion

        #region 课程目录
        /// <summary>
        /// 读取课程、主题课或课程线文件，验证授权后在课程目录窗口中列出
        /// </summary>
        IEnumerator LoadCourseTypeSrc(TFSrcCell src, Action onExit)
        {
            // Loading is skipped when the resource is already loaded, has no URL, or is a course
            // line whose content was read before. In those cases the catalog shows what is already
            // in memory.
            bool needLoad = !src.Loaded && !string.IsNullOrEmpty(src.Url) && !(src is TFCourseLine && (src as TFCourseLine).haveLoaded);
            if (needLoad)
            {
                string text = null;
                src.Loading = true;
                // Errors are swallowed in the callback; a null text afterwards is the failure
                // signal.
                yield return ResManager.Instance.LoadOnceTxtFromStreamingAssetsPath(src.Url, t => text = t, error => { });
                src.Loading = false;
                if (text == null)
                {
                    LoadFailed(src);
                    yield break;
                }
                try
                {
                    // 连同名称等信息一起载入：按 url 打开时名称原是文件名，由 XML 的名称补上（目录中的名称不变）
                    if (src is TFCourse)
                    {
                        // Opened by URL 'a/Chem.xml', the name is 'Chem', equal to the file name.
                        // It is therefore blanked so LoadCourseXML can supply the name from the
                        // XML.
                        if (src.Name == Path.GetFileNameWithoutExtension(src.Url)) src.SetName("");
                        (src as TFCourse).LoadCourseXML(text);
                    }
                    else
                    {
                        XmlDocument xDoc = new XmlDocument();
                        xDoc.LoadXml(text);
                        if (src is TFSubject) (src as TFSubject).LoadContent(xDoc, true);
                        else (src as TFCourseLine).LoadContent(xDoc, true);
                        // Subjects and course lines are verified here before Loaded is set;
                        // courses go through LoadCourseXML alone.
                        CourseSrcUtility.VerifiedSource(src);
                        src.Loaded = true;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("资源解析失败：" + src.Url + " " + e.Message);
                    // On a parse error, a blank name falls back to the file name so the failure
                    // tip has a name to show.
                    if (string.IsNullOrEmpty(src.Name)) src.SetName(Path.GetFileNameWithoutExtension(src.Url));
                    LoadFailed(src);
                    yield break;
                }
            }
            // The window also opens for resources that are already loaded. It replaces any
            // previous catalog and its exit callback without running that callback.
            courseExitAction = onExit;
            curCourseSrc = src;
            courseTitleText.text = src.Name;
            courseWin.SetActive(true);
            // Search is offered only for full courses, because SearchInCourse works only on
            // TFCourse.
            searchInput.gameObject.SetActive(src is TFCourse);
            searchInput.text = "";
            ListCourseSrcs();
        }

        private void CloseCourseWin()
        {
            courseWin.SetActive(false);
            ClearRows();
            curCourseSrc = null;
            // The callback is detached before it runs, so a callback that reopens the catalog
            // keeps its new exit callback.
            Action exit = courseExitAction;
            courseExitAction = null;
            exit?.Invoke();
        }

        /// <summary>
        /// 列出目录：章为标题行，主题课与课程线之后是其中的资源，最后是知识地图
        /// </summary>
        private void ListCourseSrcs()
        {
            // Rows are rebuilt from scratch on every call, including after each reorder and each
            // new subject.
            ClearRows();
            if (curCourseSrc is TFCourse)
            {
                TFCourse course = curCourseSrc as TFCourse;
                foreach (object item in course.SubjectsList)
                {
                    if (item is TFChapter)
                    {
                        TFChapter chapter = item as TFChapter;
                        // A chapter row is a title that cannot be clicked; it carries the chapter
                        // for its new-subject button.
                        AddRow(chapter.Name, null, null, true, null, null, chapter);
                        foreach (TFSubject subject in chapter.SubjectsList) AddSubjectRows(subject);
                    }
                    else
                    {
                        AddSubjectRows(item as TFSubject);
                    }
                }
                foreach (TFCourseLine line in course.CourseLinesList)
                {
                    // Course lines and their resources use the line's own Verified flag; knowledge
                    // maps use their own.
                    AddSrcRow(line, line.Verified);
                    foreach (TFSource src in line.SourcesList) AddSrcRow(src, line.Verified);
                }
                foreach (TFKnowledgeMap kMap in course.KMapsList) AddSrcRow(kMap, kMap.Verified);
            }
            else if (curCourseSrc is TFSubject)
            {
                AddSubjectRows(curCourseSrc as TFSubject);
            }
            else if (curCourseSrc is TFCourseLine)
            {
                foreach (TFSource src in (curCourseSrc as TFCourseLine).SourcesList) AddSrcRow(src, curCourseSrc.Verified);
            }
            // courseContent needs an UpdateLayout component.
            courseContent.GetComponent<UpdateLayout>().Refresh(true);
        }

        /// <summary>
        /// 主题课一行（有自己的文件时可点开），其后是可调整顺序的资源行
        /// </summary>
        private void AddSubjectRows(TFSubject subject)
        {
            // A subject without its own file is only a title with the subject icon; one with a
            // file opens like any resource.
            if (string.IsNullOrEmpty(subject.Url)) AddRow(subject.Name, CourseSrcUtility.instance.subjectIcon, null, true, null, null, null);
            else AddSrcRow(subject, subject.Verified);
            foreach (TFSource src in subject.SourcesList)
            {
                // Resource rows under a subject get up and down buttons bound to that subject, and
                // they open only when the subject is verified.
                srcRows[src] = AddRow(src.Name, src.Icon, () => OpenVerifiedSrc(src, subject.Verified), false, subject, src, null);
            }
        }

        private void AddSrcRow(TFSrcCell src, bool verified)
        {
            srcRows[src] = AddRow(src.Name, src.Icon, () => OpenVerifiedSrc(src, verified), false, null, null, null);
        }

        /// <summary>
        /// 课程授权仍然有效：所在章节、课程线未获授权的资源不能打开
        /// </summary>
        private void OpenVerifiedSrc(TFSrcCell src, bool verified)
        {
            if (!verified)
            {
                TipsWinManager.Instance?.ShowTips("该资源所在课程未获授权", 0f);
                return;
            }
            // Passes the row's RectTransform as the origin when the resource has a row, and no
            // exit callback.
            OpenTFSrcCell(src, srcRows.ContainsKey(src) ? srcRows[src].GetComponent<RectTransform>() : null, null);
        }

        /// <summary>
        /// 目录中加一行；editSubject 不为空时可上下移动该资源并保存，chapter 不为空时可新建主题课
        /// </summary>
        private GameObject AddRow(string rowName, Sprite icon, Action clickAction, bool isTitle, TFSubject editSubject, TFSource src, TFChapter chapter)
        {
            RectTransform row = Instantiate(srcItemTemplate, courseContent);
            // Slashes are replaced in the GameObject name ('A/B' becomes 'A_B') because
            // Transform.Find reads '/' as a path separator.
            row.name = rowName.Replace('/', '_');
            row.gameObject.SetActive(true);
            row.Find("Text").GetComponent<Text>().text = rowName;
            row.Find("Icon").GetComponent<Image>().sprite = icon;
            Button rowBtn = row.GetComponent<Button>();
            // Title rows are shown but cannot be clicked.
            rowBtn.interactable = !isTitle;
            if (clickAction != null) rowBtn.onClick.AddListener(() => clickAction());
            Button upBtn = row.Find("UpBtn").GetComponent<Button>(), downBtn = row.Find("DownBtn").GetComponent<Button>();
            upBtn.gameObject.SetActive(editSubject != null);
            downBtn.gameObject.SetActive(editSubject != null);
            if (editSubject != null)
            {
                // Each move is saved to the subject's XML at once, and the whole list is redrawn
                // because row positions change.
                upBtn.onClick.AddListener(() => { editSubject.MoveUpSrc(src); editSubject.SaveSubjectToXML(); ListCourseSrcs(); });
                downBtn.onClick.AddListener(() => { editSubject.MoveDownSrc(src); editSubject.SaveSubjectToXML(); ListCourseSrcs(); });
            }
            Button newBtn = row.Find("NewBtn").GetComponent<Button>();
            newBtn.gameObject.SetActive(chapter != null);
            // New subjects get a fixed default name, and the list is redrawn in the creation
            // callback.
            if (chapter != null) newBtn.onClick.AddListener(() => chapter.CreateSubject("新建主题课", s => ListCourseSrcs()));
            return row.gameObject;
        }

        private void ClearRows()
        {
            srcRows.Clear();
            for (int i = courseContent.childCount - 1; i >= 0; i--)
            {
                // Children are removed from the end with DestroyImmediate, so they are gone before
                // new rows are added in the same frame and the layout refresh sees only current
                // rows.
                DestroyImmediate(courseContent.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// 课程内按名称或拼音首字母检索：输入是上次检索词的延续时在上次结果中筛选，否则重新检索
        /// </summary>
        private void SearchInCourse(string text)
        {
            TFCourse course = curCourseSrc as TFCourse;
            // Input that arrives while a search coroutine is still running is dropped, not queued.
            if (course == null || !course.CurSearchTaskFinished) return;
            if (string.IsNullOrEmpty(text))
            {
                course.ClearResultList();
                ListCourseSrcs();
            }
            else if (course.curKeyString != "" && text.StartsWith(course.curKeyString))
            {
                // After a search for 'ab', typing 'abc' narrows the existing results and destroys
                // the rows that no longer match, while 'ax' starts over. An empty key never counts
                // as a continuation.
                StartCoroutine(course.SearcFromResultListByText(text, src =>
                {
                    if (srcRows.ContainsKey(src)) DestroyImmediate(srcRows[src]);
                    srcRows.Remove(src);
                }));
            }
            else
            {
                course.ClearResultList();
                ClearRows();
                // A fresh search clears all rows, then adds one row per match, using the
                // verification of the subject that holds it.
                StartCoroutine(course.SearcFromCourseSrcsListByText(text, src => AddSrcRow(src, VerifiedInCourse(course, src))));
            }
        }

        /// <summary>
        /// Returns the Verified flag of the first subject, in catalog order, that lists the
        /// resource. Resources found only in course lines or knowledge maps count as unverified.
        /// </summary>
        private static bool VerifiedInCourse(TFCourse course, TFSource src)
        {
            foreach (object item in course.SubjectsList)
            {
                List<TFSubject> subjects = item is TFChapter ? (item as TFChapter).SubjectsList : new List<TFSubject> { item as TFSubject };
                foreach (TFSubject subject in subjects)
                {
                    if (subject.SourcesList.Contains(src)) return subject.Verified;
                }
            }
            return false;
        }
        #endregion

        #region 媒体窗口
        /// <summary>
        /// 控制器中附加媒体的打开：交给媒体窗口（标题为资源配置给的媒体名称），窗口关闭时执行 closeAction
        /// </summary>
        private void OpenExtMedia(ExtMedia media, Action closeAction)
        {
            // Each media kind opens its own window. URL media become a resource cell and open like
            // any resource, with the close callback serving as the exit callback.
            if (media is ExtPicture) OpenImage((media as ExtPicture).picture, closeAction, media.mediaName);
            else if (media is ExtPictures) OpenImages((media as ExtPictures).pictures, closeAction, media.mediaName);
            else if (media is ExtText) OpenText((media as ExtText).textAsset, closeAction, media.mediaName);
            else if (media is ExtAudio) OpenAudio((media as ExtAudio).audio, closeAction, media.mediaName);
            else if (media is ExtVideo) OpenVideo((media as ExtVideo).absoluteUrl, closeAction, media.mediaName);
            else if (media is ExtUrlMedia) OpenTFSrcCell(CourseSrcUtility.instance.MakeSrcCell((media as ExtUrlMedia).absoluteUrl), null, closeAction);
        }

        public void OpenImage(Texture2D picture, Action closeAction = null, string mediaName = null)
        {
            // The texture name is the title unless a media name is given.
            ShowMediaWin(imageWin, picture.name, closeAction, mediaName);
            imageRawImage.texture = picture;
        }

        public void OpenImages(Texture2D[] pictures, Action closeAction = null, string mediaName = null)
        {
            // With an empty array the title is blank, and ShowImageOfImages leaves the image and
            // page text as they were.
            ShowMediaWin(imagesWin, pictures.Length > 0 ? pictures[0].name : "", closeAction, mediaName);
            curImages = pictures;
            ShowImageOfImages(0);
        }

        private void ShowImageOfImages(int num)
        {
            if (curImages == null || curImages.Length == 0) return;
            // The index is clamped: with 5 pictures, a request for 5 shows index 4 and the label
            // '5/5'.
            curImageNum = Mathf.Clamp(num, 0, curImages.Length - 1);
            imagesRawImage.texture = curImages[curImageNum];
            imagesPageText.text = (curImageNum + 1) + "/" + curImages.Length;
        }

        public void OpenText(TextAsset textAsset, Action closeAction = null, string mediaName = null)
        {
            ShowMediaWin(textWin, textAsset.name, closeAction, mediaName);
            textContentText.text = textAsset.text;
        }

        public void OpenAudio(AudioClip audioClip, Action closeAction = null, string mediaName = null)
        {
            ShowMediaWin(audioWin, audioClip.name, closeAction, mediaName);
            audioSource.clip = audioClip;
            audioSource.Play();
        }

        public void OpenVideo(string url, Action closeAction = null, string mediaName = null)
        {
            // The title defaults to the file name without its extension. The URL is expanded by
            // GeneralUtility.GetTotalUrl before playing.
            ShowMediaWin(videoWin, Path.GetFileNameWithoutExtension(url), closeAction, mediaName);
            videoPlayer.source = VideoSource.Url;
            videoPlayer.url = GeneralUtility.GetTotalUrl(url);
            videoPlayer.Play();
        }

        /// <summary>
        /// 同时只开一个媒体窗口：先关闭已开的；有媒体名称时以它为标题
        /// </summary>
        private void ShowMediaWin(GameObject win, string title, Action closeAction, string mediaName)
        {
            // Closing first stops any audio or video and runs the previous window's close callback
            // before the new callback is stored.
            CloseMediaWin();
            mediaCloseAction = closeAction;
            win.transform.Find("TitleText").GetComponent<Text>().text = string.IsNullOrEmpty(mediaName) ? title : mediaName;
            win.SetActive(true);
        }

        private void CloseMediaWin()
        {
            // Stops the shared audio source and video player whichever window was open.
            audioSource.Stop();
            videoPlayer.Stop();
            foreach (GameObject win in new[] { imageWin, imagesWin, textWin, audioWin, videoWin }) win.SetActive(false);
            // The callback is cleared before it runs. A callback that opens another window, and so
            // calls this method again, therefore does not run twice.
            Action close = mediaCloseAction;
            mediaCloseAction = null;
            close?.Invoke();
        }

        /// <summary>
        /// 图片集文件：每行一张图片的 url，相对路径相对于图片集文件所在目录（url 到最后一个 / 为止，http 地址也如此）
        /// </summary>
        IEnumerator LoadPics(TFSrcCell src, string text, Action onExit)
        {
            List<Texture2D> pictures = new List<Texture2D>();
            string folder = src.Url.Substring(0, src.Url.LastIndexOf('/') + 1);
            // Lines are split on '\n' and trimmed, so CRLF lists and blank lines work.
            foreach (string line in text.Split('\n'))
            {
                string url = line.Trim();
                if (url == "") continue;
                Texture2D tex = null;
                // An entry containing ':' or starting with '/' is used as it is; any other entry
                // is joined to the folder. Pictures load one after another, and the first failure
                // aborts the whole set.
                yield return ResManager.Instance.LoadImgFromStreamingAssetsPath(url.Contains(":") || url.StartsWith("/") ? url : Path.Combine(folder, url), t => tex = t);
                if (tex == null)
                {
                    LoadFailed(src);
                    yield break;
                }
                tex.name = Path.GetFileNameWithoutExtension(url);
                pictures.Add(tex);
            }
            OpenImages(pictures.ToArray(), onExit);
        }

        IEnumerator LoadAudio(TFSrcCell src, Action onExit)
        {
            // The URL is expanded with GetTotalUrl, and the clip is named after the resource so
            // the window shows that name.
            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(GeneralUtility.GetTotalUrl(src.Url), AudioType.UNKNOWN))
            {
                yield return www.SendWebRequest();
                if (www.result != UnityWebRequest.Result.Success)
                {
                    LoadFailed(src);
                    yield break;
                }
                AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                clip.name = src.Name;
                OpenAudio(clip, onExit);
            }
        }

        /// <summary>
        /// 视频先确认文件存在，再交给视频窗口播放
        /// </summary>
        IEnumerator CheckVideo(TFSrcCell src, Action onExit)
        {
            // A HEAD request only checks that the file answers; nothing is downloaded, and the
            // player streams from the same URL later.
            using (UnityWebRequest www = UnityWebRequest.Head(GeneralUtility.GetTotalUrl(src.Url)))
            {
                yield return www.SendWebRequest();
                if (www.result != UnityWebRequest.Result.Success)
                {
                    LoadFailed(src);
                    yield break;
                }
            }
            // OpenVideo receives the raw URL and expands it itself.
            OpenVideo(src.Url, onExit);
        }
        #endregion
    }
}
