/*
 * Plays a panorama source in a Unity scene and manages everything around it. The source can be a
 * .pano package, a single image, a video or a live stream. The component moves the avatar into and
 * out of the pano space, fades a black screen over media changes, and drives background audio and
 * the viewer windows. It also places an optional common mission trigger object, whose settings an
 * XML file can overwrite. LoadPanoSource sorts a path by extension or scheme and records it in
 * PanoUtility.panoSrcPath, which InitializePanoSource later reads. InitializePanoSource clears the
 * shared ID dictionary, parses the PanoSrc, fills the main viewer and opens the main node through
 * InitializePanoNode. Viewers and the avatar must be set before nodes open, because
 * InitializePanoNode and HidePanoSrc use them without null checks.
 */
using System;
using DG.Tweening;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace NorriVan.Pano
{
    /// <summary>
    /// Besides playback, it implements IGetSrcInfoForExtDataServerFromConfigXML by forwarding the
    /// srcInfoForExtDataServer nodes of the loaded override XML to data server adapters.
    /// </summary>
    public class PanoSourcePlayer : MonoBehaviour, IGetSrcInfoForExtDataServerFromConfigXML
    {
        /// <summary>
        /// Static access point for other components; whichever instance runs Awake last is the one
        /// stored here.
        /// </summary>
        public static PanoSourcePlayer Instance;

        /// <summary>
        /// Set by InitializePanoSource and cleared by ClearSrc; mission loading, map, intro and
        /// step-trigger methods read it without checking for null.
        /// </summary>
        internal PanoSrc curPanoSrc;
        /// <summary>
        /// Node now on screen. The first child of its uiRectTran is its highlight, and its
        /// mediaType decides how play/pause and progress behave.
        /// </summary>
        internal PanoNode curPanoNode;

        // 复写配置所针对的触发资源即当前全景资源的通用任务资源物体
        internal GameObject panoTriggerSrcObj => curPanoSrc?.commonMissionSrcObj;

        //全景打开前的视角
        private Vector3 _lastViewPosition;

        /// <summary>
        /// Together with the position, scale and FOV fields, this is recorded on the first
        /// EnterPanoSpace only and written back by ExitPanoSpace.
        /// </summary>
        private Quaternion _lastViewRotation;
        private Vector3 _lastViewScale;
        /// <summary>
        /// Read from the first avatar camera only, but ExitPanoSpace writes it back to every
        /// camera.
        /// </summary>
        private float _lastViewFOV;
        // 已在全景空间中（切换节点）时不再记录视角，退出时才能回到进入前的视角
        private bool _inPanoSpace;

        /// <summary>
        /// Moved and rotated on entering the pano space and on each node render. ExitPanoSpace and
        /// the AB model placement methods dereference it directly.
        /// </summary>
        protected Transform avatarTran;
        protected Camera[] avatarCams;

        /// <summary>
        /// Only a value above zero has any effect; zero or a negative value leaves camera FOV
        /// untouched on both entry and exit.
        /// </summary>
        [Header("固定FOV，不为0的话就有效，进入全景空间会自动切换为此处指定的固定视角FOV")]
        public float fixedViewFov;


        /// <summary>
        /// Its parent acts as the pivot: it is rotated for auto-rotation, its yaw is the image
        /// progress, and the mission trigger object is parented to it.
        /// </summary>
        public GameObject panoScreen;
        /// <summary>
        /// While true, Update turns the pivot at 10 degrees per second; InitializePanoNode resets
        /// it to false.
        /// </summary>
        protected bool isAutoRot;

        /// <summary>
        /// Active while a fade runs or after a fade to black. FadeToShowScreen turns it off once
        /// its tween finishes.
        /// </summary>
        public GameObject fadeScreen;
        /// <summary>
        /// The alpha of this renderer's material is what the DOTween fades animate between 0
        /// (clear) and 1 (black).
        /// </summary>
        public Renderer fadeRenderer;

        /// <summary>
        /// Always replaced in Awake by the first PanoContentLoader found among the children,
        /// inactive ones included.
        /// </summary>
        public PanoContentLoader panoContentLoader;
        /// <summary>
        /// Every child of this container is destroyed by ClearSrc.
        /// </summary>
        public Transform panoExtABModelContainer;

        /// <summary>
        /// Looked up among the children in Awake only when no reference was assigned.
        /// </summary>
        private PanoImageRenderer panoImageRenderer;
        /// <summary>
        /// Kept so that a new image load can stop the previous one; otherwise an older, slower load
        /// could finish later and overwrite the newer image.
        /// </summary>
        private Coroutine loadImageCoroutine;

        // 视频渲染器
        private PanoVideoRenderer panoVideoRenderer;

        /// <summary>
        /// Instantiated under the parent given to LoadPanoSource when no main viewer was set
        /// through SetViewer.
        /// </summary>
        public Transform panoNodeListViewerPrefab;
        /// <summary>
        /// Used unconditionally by InitializePanoNode, so it must exist before any node is opened.
        /// </summary>
        private PanoSourceMainViewer panoSourceMainViewer;

        //全景地图引导器
        public Transform mapGuideViewerPrefab;
        /// <summary>
        /// Closed and reopened for each node, and also closed by HidePanoSrc; both calls assume it
        /// is not null.
        /// </summary>
        internal MapGuideViewer mapGuideViewer;

        //全景简介文本查看器
        public Transform introTextViewerPrefab;
        /// <summary>
        /// Shared by ShowIntro, ShowMainIntro, InitializePanoNode and HidePanoSrc; only ShowIntro
        /// checks it for null.
        /// </summary>
        internal PanoNodeIntroViewer introTextViewer;

        //全景自定义AB模型查看器
        public Transform panoABModelViewerPrefab;
        /// <summary>
        /// Only one AB model is shown at a time; this viewer's UI is initialised after each
        /// successful model load.
        /// </summary>
        internal PanoABModelViewer abModelViewer;

        /// <summary>
        /// Found among the children in Awake, or added to this object when none exists, so it is
        /// never null after Awake.
        /// </summary>
        public AudioSource bgAudioSource;
        /// <summary>
        /// Passed to each audio load and changed by BgAudioToggleClick and PlayBgAudio.
        /// </summary>
        internal bool canListenAudio = true;
        /// <summary>
        /// Last url loaded through PlayBgAudio; an empty string means nothing has been loaded that
        /// way yet.
        /// </summary>
        private string curBGAudioUrl = "";

        /// <summary>
        /// Destroyed by ClearCurABModel before each new model load, so at most one model from this
        /// class exists at a time.
        /// </summary>
        internal GameObject curABModelObj;
        
        /// <summary>
        /// 显示一些文字简介
        /// </summary>
        public Action<string> showIntroAction;

        /// <summary>
        /// 打开ISVR编辑器资源事件，用于外部注册，在某种交互下实现跳转至组装编辑器场景，考核场景中运行相应的资源供考评员考评，但考评员不允许修改目标场景
        /// </summary>
        public Action<string> openISVRSrcAction; //url

        /// <summary>
        /// Bound in Awake to ShowCommonStepTrigger, which expects a '|'-separated string whose
        /// first part names a step.
        /// </summary>
        public Action<string> showCommonStepTriggerAction;

        /// <summary>
        /// 显示放在相机前面一定位置的自定义AB包模型
        /// </summary>
        public Action<string> showABModelInFrontAction;

        /// <summary>
        /// 显示放在targetTransform和全景所启动的角色一定位置的自定义AB包模型
        /// </summary>
        public Action<string, Transform> showABModelAtPosAction;

        /// <summary>
        /// Invoked with the mission object exactly once per LoadCommonMissionSrcUI path: after an
        /// override, when the override file fails, or straight away when there is no url.
        /// </summary>
        public Action<GameObject> commonMissionSrcUIInitializingAction;
        
        /// <summary>
        /// Set when the mission object is initialised; ShowCommonStepTrigger unlocks steps through
        /// it.
        /// </summary>
        internal ICommonMissionSrc icommonMissionSrc;

        /// <summary>
        /// Created only by OverrideCommonMissionSrcInfo. HaveExtDataServerInfo and
        /// GetSrcInfoForExtDataServerFromConfigXML read its DocumentElement, so an override file
        /// must have loaded first.
        /// </summary>
        private XmlDocument commonMissionSrcXDoc;

        /// <summary>
        /// This flag and mediaIsPlaying record what HidePanoSrc paused, so ShowPanoSrc resumes only
        /// those and then clears them.
        /// </summary>
        private bool bgAudioIsPlaying;
        private bool mediaIsPlaying;



        /// <summary>
        /// Sets the singleton, collects child components and binds the public actions to the
        /// private handlers, so outside code can call them before any source is loaded.
        /// </summary>
        private void Awake()
        {
            if (Instance != null)
            {
                Instance = null;
            }
            Instance = this;

            // Inspector references win for the two renderers; the content loader and audio source
            // below are always looked up again.
            if (panoImageRenderer == null)
                panoImageRenderer = GetComponentInChildren<PanoImageRenderer>(true);
            if (panoVideoRenderer == null)
                panoVideoRenderer = GetComponentInChildren<PanoVideoRenderer>(true);

            panoContentLoader = GetComponentInChildren<PanoContentLoader>(true);

            bgAudioSource = GetComponentInChildren<AudioSource>(true);
            if (bgAudioSource==null)
            {
                bgAudioSource = gameObject.AddComponent<AudioSource>();
            }

            // Public delegates are assigned here rather than declared with handlers, so outside
            // code may later replace them.
            showIntroAction = ShowIntro;
            showCommonStepTriggerAction = ShowCommonStepTrigger;
            showABModelInFrontAction = ShowABModelInFront;
            showABModelAtPosAction = ShowABModelAtPos;
        }

        private void Start()
        {
           
        }

        /// <summary>
        /// Any null argument keeps the viewer already stored. Calling this before LoadPanoSource
        /// stops that method from instantiating prefabs for viewers that were set.
        /// </summary>
        public void SetViewer(
           PanoSourceMainViewer _panoNodeListViewer,
           MapGuideViewer _mapGuideViewer,
           PanoNodeIntroViewer _introTextViewer,
           PanoABModelViewer _panoABModelViewer)
        {
            if (_panoNodeListViewer != null)
            {
                panoSourceMainViewer = _panoNodeListViewer;
            }

            if (_mapGuideViewer != null)
            {
                mapGuideViewer = _mapGuideViewer;
            }

            if (_introTextViewer != null)
            {
                introTextViewer = _introTextViewer;
            }

            if (_panoABModelViewer != null)
            {
                abModelViewer = _panoABModelViewer;
            }
        }

        /// <summary>
        /// Replaces both references unconditionally, nulls included; EnterPanoSpace can override
        /// them later.
        /// </summary>
        public void SetAvatar(Transform _avatarTran, Camera[] _avatarCams)
        {
            avatarTran = _avatarTran;
            avatarCams = _avatarCams;
        }

        /// <summary>
        /// !!!调用该方法加载全景源前，先设置好当前媒体控制源。因后续需要根据是否有全景地图文件来选择先加载全景地图
        /// </summary>
        /// <param name="path"></param>
        /// <param name="_panoNodeListViewerParent"></param>
        /// <param name="_mapGuideViewerParent"></param>
        /// <param name="_introTextViewerParent"></param>
        /// <param name="_panoABModelViewerParent"></param>
        public void LoadPanoSource(string path,
            Transform _panoNodeListViewerParent = null,
            Transform _mapGuideViewerParent = null,
            Transform _introTextViewerParent = null,
            Transform _panoABModelViewerParent = null
            )
        {
            // Each viewer is created only when none exists and a parent is supplied; otherwise the
            // current one, or null, stays.
            if (panoSourceMainViewer == null && _panoNodeListViewerParent != null)
            {
                InitializePanoNodeListViewer(_panoNodeListViewerParent);
            }
            if (mapGuideViewer == null && _mapGuideViewerParent != null)
            {
                InitializeMapGuideViewer(_mapGuideViewerParent);
            }
            if (introTextViewer == null && _introTextViewerParent != null)
            {
                InitializeIntroTextViewer(_introTextViewerParent);
            }
            if (abModelViewer == null && _panoABModelViewerParent != null)
            {
                InitializePanoABModelViewer(_panoABModelViewerParent);
            }

            // The path is stored globally before loading, because InitializePanoSource reads
            // PanoUtility.panoSrcPath to give the parsed source its url.
            PanoSourceType panoSourceType = GetPanoSourceType(path);
            PanoUtility.panoSrcPath = path;
            switch (panoSourceType)
            {
                // A .pano package is handed to the content loader; unlike the direct media cases
                // below, no fade-out is started here.
                case PanoSourceType.PanoFile:
                    panoContentLoader.LoadPanoFile(path);
                    break;
                // A bare image is shown without any node data. On success, the black screen fades
                // out over one second; on failure, a tip with the error text is shown.
                case PanoSourceType.Image:
                    if (loadImageCoroutine != null)
                    {
                        StopCoroutine(loadImageCoroutine);
                    }
                    loadImageCoroutine = StartCoroutine(panoImageRenderer.RenderImage(path, () =>
                    {
                        FadeToShowScreen(1f);
                    }, str => { TipsWinManager.Instance.ShowTips("渲染全景图出错。" + str, 0); }));
                    break;
                // A bare video follows the same pattern, using the video renderer.
                case PanoSourceType.Video:
                    panoVideoRenderer.RenderVideo(path, () =>
                    {
                        FadeToShowScreen(1f);
                    }, str => { TipsWinManager.Instance.ShowTips("渲染全景视频出错。" + str, 0); });
                    break;
                case PanoSourceType.LiveStream:
                    panoVideoRenderer.RenderLive(path, () =>
                    {
                        FadeToShowScreen(1f);
                    }, str => { TipsWinManager.Instance.ShowTips("渲染全景直播流出错。" + str, 0); });
                    break;
                // Also reached for a null or empty path and for any local file whose extension is
                // not listed.
                default:
                    Debug.LogError($"不支持的媒体类型: {path}");
                    break;
            }
        }

        private void InitializePanoNodeListViewer(Transform _panoNodeListViewerParent)
        {
            Transform panoNodeListViewerTran = Instantiate(panoNodeListViewerPrefab, _panoNodeListViewerParent);
            panoSourceMainViewer = panoNodeListViewerTran.GetComponent<PanoSourceMainViewer>();
        }
        private void InitializeMapGuideViewer(Transform _mapGuideViewerParent)
        {
            Transform mapGuideViewerTran = Instantiate(mapGuideViewerPrefab, _mapGuideViewerParent);
            mapGuideViewer = mapGuideViewerTran.GetComponent<MapGuideViewer>();
        }
        private void InitializeIntroTextViewer(Transform _introTextViewerParent)
        {
            Transform introTextViewerTran = Instantiate(introTextViewerPrefab, _introTextViewerParent);
            introTextViewer = introTextViewerTran.GetComponent<PanoNodeIntroViewer>();
        }
        private void InitializePanoABModelViewer(Transform _panoABModelViewerParent)
        {
            Transform panoABModelViewerTran = Instantiate(panoABModelViewerPrefab, _panoABModelViewerParent);
            abModelViewer = panoABModelViewerTran.GetComponent<PanoABModelViewer>();
        }

        private PanoSourceType GetPanoSourceType(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return PanoSourceType.Unknown;
            }

            string extension = Path.GetExtension(path).ToLower();

            // 图片
            if (extension == ".jpg" || extension == ".jpeg" || extension == ".png" || extension == ".bmp")
            {
                return PanoSourceType.Image;
            }

            // 视频
            if (extension == ".mp4" || extension == ".mov" || extension == ".avi" || extension == ".mkv")
            {
                return PanoSourceType.Video;
            }

            // 远程的 .pano 也是全景文件，须在直播流的网址判断之前
            if (extension == ".pano")
            {
                return PanoSourceType.PanoFile;
            }

            // 直播流
            if (path.StartsWith("rtmp://") || path.StartsWith("rtsp://") ||
                path.StartsWith("http://") || path.StartsWith("https://"))
            {
                return PanoSourceType.LiveStream;
            }

            return PanoSourceType.Unknown;
        }

        /// <summary>
        /// Expects a parsed-ready PanoSrc. Steps run in order: store, set url, reset IDs, parse,
        /// check groups, fill main viewer, open main node, then load or place the mission object.
        /// </summary>
        internal void InitializePanoSource(PanoSrc _panoSrc)
        {
            curPanoSrc = _panoSrc;
            // Uses the path recorded by the last LoadPanoSource call, so this must follow that
            // call.
            curPanoSrc.SetSrcUrl(PanoUtility.panoSrcPath);
            // 编号字典是静态共用的，解析新的全景资源前先清空上一个的
            PanoUtility.ClearDicFromIDtoPanoNode();
            PanoUtility.ParsePanoSrc(curPanoSrc);

            // With no groups, everything after parsing is skipped: no viewer update, no main node
            // and no mission object.
            if (_panoSrc.panoGroups == null || _panoSrc.panoGroups.Count == 0)
            {
                Debug.LogError("全景节点数据为空");
                return;
            }

            if (panoSourceMainViewer != null)
            {
                panoSourceMainViewer.InitializeMainViewer(curPanoSrc);
            }

            if (_panoSrc.mainPanoNode != null)
            {
                Debug.Log("加载全景主节点");
                InitializePanoNode(_panoSrc.mainPanoNode);
            }
            else
            {
                Debug.Log("未指定全景主节点");
            }

            // A mission url takes precedence over an object already set on the source; the object
            // is used directly only when the url is empty.
            if (!string.IsNullOrEmpty(curPanoSrc.commonMissionSrcUrl))
            {
                LoadCommonMissionSrc(curPanoSrc.commonMissionSrcUrl);
            }
            else if (curPanoSrc.commonMissionSrcObj != null)
            {
                InitializeCommonMissionSrc(curPanoSrc.commonMissionSrcObj);
            }
        }

        /// <summary>
        /// Opens a node. It stops audio, closes open windows (these viewers must exist), enters the
        /// pano space and resets the pivot. It then renders the media, sets up external actors,
        /// loads audio and moves the button highlight.
        /// </summary>
        public void InitializePanoNode(PanoNode pn)
        {
            bgAudioSource.Stop();
            if (mapGuideViewer.IsOpen)
            {
                mapGuideViewer.CloseWindow();
            }
            if (introTextViewer.IsOpen)
            {
                introTextViewer.CloseWindow();
            }
            if (abModelViewer.IsOpen)
            {
                abModelViewer.CloseWindow();
            }

            // Called on every node switch; after the first call only the avatar position, rotation
            // and FOV are reapplied, not recorded.
            EnterPanoSpace();

            //让panoScreen归位
            panoScreen.transform.parent.localEulerAngles = Vector3.zero;
            // Resets auto-rotation together with the pivot, so a new image node starts at progress
            // 0.
            isAutoRot = false;

            RenderPanoNode(pn);
            ExtActorsManager.Instance.InitializePanoActors(pn);

            // 播放音频
            if (!string.IsNullOrEmpty(pn.bgAudioUrl))
            {
                // Loaded with the current canListenAudio flag; curBGAudioUrl is not touched on
                // this path.
                StartCoroutine(PanoContentLoader.LoadAudioClip(pn.bgAudioUrl, bgAudioSource, canListenAudio));
            }

            //让上一个全景节点按钮高亮状态关闭
            if (curPanoNode != null && curPanoNode.uiRectTran != null)
            {
                // The old highlight is switched off before curPanoNode is replaced, since
                // afterwards the previous node is no longer reachable.
                curPanoNode.uiRectTran.GetChild(0).gameObject.SetActive(false);
            }

            curPanoNode = pn;
            // The main viewer is updated with the new node before the new highlight is turned on.
            panoSourceMainViewer.UpdateUIAtInitializingNewPanoNode(curPanoNode);

            //当前全景节点按钮高亮
            if (curPanoNode.uiRectTran != null)
            {
                // Child 0 of the node's UI element is treated as its highlight marker.
                curPanoNode.uiRectTran.GetChild(0).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Fades to black over 0.3 s; once black, it turns the avatar by the negated node offsets.
        /// Offsets X=10, Y=90 give euler angles (-10, -90, 0). Media loading starts at the same
        /// time, and a successful load fades back out over one second.
        /// </summary>
        private void RenderPanoNode(PanoNode _panoNode)
        {
            FadeToHideScreen(0.3f, 0, () =>
            {
                Debug.Log("视点转动匹配节点的旋转角度:" + new Vector3(-_panoNode.viewrotOffsetX, -_panoNode.viewRotOffsetY, 0));
                avatarTran.localEulerAngles = new Vector3(-_panoNode.viewrotOffsetX, -_panoNode.viewRotOffsetY, 0);
            });

            Debug.Log("打开全景节点_panoNode.url：" + _panoNode.url);

            // The detected type is stored on the node because play/pause and progress later switch
            // on it.
            _panoNode.mediaType = GetPanoMediaType(_panoNode.url);
            switch (_panoNode.mediaType)
            {
                case PanoMediaType.Image:
                    // The renderer not in use is hidden so only one sphere shows media at a time.
                    panoVideoRenderer.HideScreen(); 
                    if (loadImageCoroutine != null)
                    {
                        StopCoroutine(loadImageCoroutine);
                    }
                    loadImageCoroutine = StartCoroutine(panoImageRenderer.RenderImage(_panoNode.url, () =>
                    {
                        FadeToShowScreen(1f);
                    }, str => { TipsWinManager.Instance.ShowTips("渲染全景图出错。" + str, 0); }));
                    break;
                case PanoMediaType.Video:
                    // For video and live nodes, the image renderer is hidden instead.
                    panoImageRenderer.HideScreen();
                    panoVideoRenderer.RenderVideo(_panoNode.url, () =>
                    {
                        FadeToShowScreen(1f);
                    }, str => { TipsWinManager.Instance.ShowTips("渲染全景视频出错。" + str, 0); });
                    break;
                case PanoMediaType.Live:
                    panoImageRenderer.HideScreen();
                    panoVideoRenderer.RenderLive(_panoNode.url, () =>
                    {
                        FadeToShowScreen(1f);
                    }, str => { TipsWinManager.Instance.ShowTips("渲染全景直播流出错。" + str, 0); });
                    break;
            }
        }

        /// <summary>
        /// 播放节点的背景音乐
        /// </summary>
        /// <param name="_bgAudioUrl"></param>
        internal void PlayBgAudio(string _bgAudioUrl)
        {
            // A new clip is loaded when no url is stored yet or the stored one differs from the
            // given one. Otherwise listening is turned back on and the current clip is resumed.
            if (string.IsNullOrEmpty(curBGAudioUrl) || curBGAudioUrl != _bgAudioUrl)
            {
                // A new url leaves canListenAudio as it is, so a muted player loads the clip
                // without unmuting.
                curBGAudioUrl=_bgAudioUrl;
                StartCoroutine(PanoContentLoader.LoadAudioClip(curBGAudioUrl, bgAudioSource, canListenAudio));
            }
            else
            {
                canListenAudio = true;
                bgAudioSource.Play();
            }
        }

        private PanoMediaType GetPanoMediaType(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return PanoMediaType.Unknown;
            }

            string extension = Path.GetExtension(path).ToLower();

            // 图片
            if (extension == ".jpg" || extension == ".jpeg" || extension == ".png" || extension == ".bmp")
            {
                return PanoMediaType.Image;
            }

            // 视频
            if (extension == ".mp4" || extension == ".mov" || extension == ".avi" || extension == ".mkv")
            {
                return PanoMediaType.Video;
            }

            // 直播流
            if (path.StartsWith("rtmp://") || path.StartsWith("rtsp://") ||
                path.StartsWith("http://") || path.StartsWith("https://"))
            {
                return PanoMediaType.Live;
            }

            return PanoMediaType.Unknown;
        }

        /// <summary>
        /// Fades to black over 0.5 s after a 0.5 s delay, then back to clear over 0.5 s: 1.5 s in
        /// total.
        /// </summary>
        private void SwitchScreen(bool isFadeIn)
        {
            FadeToHideScreen(0.5f, 0.5f, () =>
            {
                FadeToShowScreen(0.5f, 0, () =>
                {
                });
            });
        }

        /// <summary>
        /// Always starts from fully black (alpha 1), even if the screen was clear, then fades to
        /// clear and hides the fade screen before the callback.
        /// </summary>
        private void FadeToShowScreen(float duration = 1f, float delay = 0, Action onComplete = null)
        {
            fadeScreen.SetActive(true);
            fadeRenderer.material.color = new Color(0, 0, 0, 1);
            fadeRenderer.material.DOFade(0, duration).SetDelay(delay).OnComplete(() =>
            {
                fadeScreen.SetActive(false);
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Always starts from clear (alpha 0) and ends black; the fade screen stays active and
        /// black until FadeToShowScreen runs.
        /// </summary>
        private void FadeToHideScreen(float duration = 1f, float delay = 0, Action onComplete = null)
        {
            fadeScreen.SetActive(true);
            fadeRenderer.material.color = new Color(0, 0, 0, 0);
            fadeRenderer.material.DOFade(1, duration).SetDelay(delay).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Optional arguments replace the stored avatar and cameras; a null avatar or a null or
        /// empty camera array keeps the current ones.
        /// </summary>
        public void EnterPanoSpace(Transform _avatarTran = null, Camera[] _avatarCameras = null)
        {
            if (_avatarTran != null)
            {
                avatarTran = _avatarTran;
            }

            if ((_avatarCameras != null)&&_avatarCameras.Length>0)
            {
                avatarCams = _avatarCameras;
            }

            // The avatar's pose is recorded, on the first entry only, before it is moved onto this
            // object with no rotation. ExitPanoSpace puts the recorded pose back.
            if (avatarTran != null)
            {
                if (!_inPanoSpace)
                {
                    _lastViewPosition = avatarTran.position;
                    _lastViewRotation = avatarTran.rotation;
                    _lastViewScale = avatarTran.localScale;
                }
                avatarTran.position = this.transform.position;
                avatarTran.rotation = Quaternion.identity;
            }
            else
            {
                Debug.Log("暂未指定替身");
            }

            // FOV is forced only when fixedViewFov is positive and cameras exist. The first
            // camera's FOV is recorded on the first entry only.
            if ((fixedViewFov>0)&&(avatarCams != null)&&(avatarCams.Length>0))
            {
                if (!_inPanoSpace)
                {
                    _lastViewFOV = avatarCams[0].fieldOfView;
                }
                for (int i = 0; i < avatarCams.Length; i++)
                {
                    avatarCams[i].fieldOfView = fixedViewFov;
                }
            }
            // Set even when no avatar was given, so a later entry with an avatar will not record
            // its pose.
            _inPanoSpace = true;
        }

        /// <summary>
        /// Writes back the pose recorded on first entry, and clears the flag so the next entry
        /// records again. It needs avatarTran, and also avatarCams when fixedViewFov is positive.
        /// </summary>
        public void ExitPanoSpace()
        {
            avatarTran.position = _lastViewPosition;
            avatarTran.rotation = _lastViewRotation;
            avatarTran.localScale = _lastViewScale;
            _inPanoSpace = false;

            if (fixedViewFov>0)
            {
                for (int i = 0; i < avatarCams.Length; i++)
                {
                    avatarCams[i].fieldOfView = _lastViewFOV;
                }
            }
        }

        /// <summary>
        /// Flips auto-rotation. The continuous turn happens in Update at -10 degrees per second;
        /// the Rotate calls here move the pivot by at most one frame's step.
        /// </summary>
        internal void SwitchAutoRotBtnClick()
        {
            isAutoRot = !isAutoRot;
            if (isAutoRot)
            {
                panoScreen.transform.parent.Rotate(Vector3.up, 10 * Time.deltaTime);
            }
            else
            {
                panoScreen.transform.parent.Rotate(Vector3.up, 0f);
            }
        }

        /// <summary>
        /// Picks which map to show. A negative group index uses the whole-source map, or the first
        /// group when there is none. A valid index uses that group. With three groups, index 1
        /// shows groups[1], while index 5 shows the source map or nothing.
        /// </summary>
        public void ShowMapGuideViewer()
        {
            if (curPanoSrc == null)
            {
                TipsWinManager.Instance.ShowTips("当前没有全景资源");
                return;
            }

            if (curPanoSrc.curActiveGroupNum < 0)
            {
                if (curPanoSrc.panoMap != null)
                {
                    mapGuideViewer.InitializeMap(curPanoSrc);
                }
                else
                {
                    if (curPanoSrc.panoGroups != null && curPanoSrc.panoGroups.Count > 0)
                    {
                        mapGuideViewer.InitializeMap(curPanoSrc.panoGroups[0]);
                    }
                }
            }
            else
            {
                if (curPanoSrc.panoGroups != null && curPanoSrc.panoGroups.Count > 0)
                {
                    if (curPanoSrc.curActiveGroupNum < curPanoSrc.panoGroups.Count)
                    {
                        mapGuideViewer.InitializeMap(curPanoSrc.panoGroups[curPanoSrc.curActiveGroupNum]);
                    }
                    else
                    {
                        if (curPanoSrc.panoMap != null)
                        {
                            mapGuideViewer.InitializeMap(curPanoSrc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs introTextViewer to exist, unlike ShowIntro, which checks it.
        /// </summary>
        internal void ShowMainIntro()
        {
            introTextViewer.InitializeIntro(curPanoSrc);
        }
        /// <summary>
        /// Handler behind showIntroAction; shows a tip instead when no intro viewer exists.
        /// </summary>
        private void ShowIntro(string intro)
        {
            if (introTextViewer != null)
            {
                introTextViewer.InitializeIntro(intro);
            }
            else
            {
                TipsWinManager.Instance.ShowTips("简介文本查看器不存在，该功能不能正常使用");
            }
        }

        /// <summary>
        /// Resolves the url through PanoUtility and loads the bundle with progress shown. A null
        /// result is ignored; otherwise the object is stored on the source before being
        /// initialised.
        /// </summary>
        private void LoadCommonMissionSrc(string commonMissionSrcUrl)
        {
            string fullUrl = PanoUtility.GetFullPath(commonMissionSrcUrl);
            Debug.Log("commonMissionSrcUrl:"+fullUrl);

            ResManager.Instance.LoadBundleObjFromStreamingAssetsPath(fullUrl, _srcObj =>
            {
                if (_srcObj != null)
                {
                    curPanoSrc.commonMissionSrcObj = _srcObj as GameObject;
                    InitializeCommonMissionSrc(curPanoSrc.commonMissionSrcObj);
                }
            }, ProgressWin.Instance.ShowProgress, str => { TipsWinManager.Instance.ShowTips("加载全景触发器模型失败。" + str, 0); });
        }
        /// <summary>
        /// Parents the mission object to the pano pivot with a zero local transform, so it turns
        /// with the panorama. It locks every step until ShowCommonStepTrigger unlocks them.
        /// </summary>
        private void InitializeCommonMissionSrc(GameObject commonMissionSrcObj)
        {
            commonMissionSrcObj.transform.SetParent(panoScreen.transform.parent);
            commonMissionSrcObj.transform.localPosition = Vector3.zero;
            commonMissionSrcObj.transform.localEulerAngles = Vector3.zero;
            commonMissionSrcObj.transform.localScale = Vector3.one;

            icommonMissionSrc = commonMissionSrcObj.GetComponent<ICommonMissionSrc>();
            if (icommonMissionSrc != null)
            {
                icommonMissionSrc.LockAllSteps();
            }

            LoadCommonMissionSrcUI();
        }

        /// <summary>
        /// Fetches an override XML only for url-loaded mission objects. A url ending in "[cms]" is
        /// a folder: "D:/src/Room[cms]" gives "D:/src/Room[cms]/Room.xml". Other urls are mapped by
        /// GeneralUtility.
        /// </summary>
        private void LoadCommonMissionSrcUI()
        {
            string infoUrl;
            if (!string.IsNullOrEmpty(curPanoSrc.commonMissionSrcUrl))
            {
                Debug.Log("复写Pano通用触发资源的配置信息！");
                // 与加载任务资源包时一样，相对地址按全景文件解析
                string commonMissionSrcUrl = PanoUtility.GetFullPath(curPanoSrc.commonMissionSrcUrl);
                if (commonMissionSrcUrl.EndsWith("[cms]"))
                {
                    infoUrl = Path.Combine(commonMissionSrcUrl, Path.GetFileNameWithoutExtension(commonMissionSrcUrl).Replace("[cms]", ".xml"));
                }
                else
                {
                    infoUrl = GeneralUtility.GetBundleSrcConfigUrlFromTagPlatformUrl(commonMissionSrcUrl);
                }

                // Surrounding whitespace is removed before the url is logged and loaded.
                infoUrl = infoUrl.Trim();
                Debug.Log("Pano通用触发资源的配置文件地址 : " + infoUrl);

                StartCoroutine(PanoContentLoader.LoadText(infoUrl, OverrideCommonMissionSrcInfo, msg =>
                {
                    Debug.Log(infoUrl + "的复写配置文件不存在！" + msg);
                    commonMissionSrcUIInitializingAction?.Invoke(curPanoSrc.commonMissionSrcObj);

                }));
            }
            else
            {
                commonMissionSrcUIInitializingAction?.Invoke(curPanoSrc.commonMissionSrcObj);
            }
        }

        /// <summary>
        /// Applies the override XML to the mission object. Without one, it returns before the UI
        /// action is invoked. LoadXml throws on malformed text, and the root element must be named
        /// commonTriggerSrc.
        /// </summary>
        private void OverrideCommonMissionSrcInfo(string xmlContent)
        {
            if (panoTriggerSrcObj == null)
            {
                Debug.Log("panoTriggerSrcObj == null，无法复写信息");
                return;
            }

            commonMissionSrcXDoc = new XmlDocument();
            commonMissionSrcXDoc.LoadXml(xmlContent);
            XmlElement ce = commonMissionSrcXDoc.SelectSingleNode("commonTriggerSrc") as XmlElement;
            if (ce != null)
            {
                if (ce.HasAttribute("editorVersion"))
                {
                    // A newer editorVersion only produces a warning; the override is still
                    // applied.
                    if (!GeneralUtility.PlatformVersionIsHigherThanVersion(ce.Attributes["editorVersion"].Value))
                    {
                        TipsWinManager.Instance.ShowTips("本资源用较高版本编辑器制作，若运行有误或兼容性存在问题，请升级ISVR客户端（本程序）");
                    }
                }

                // An ICommonMissionSrc takes its commonMissionSrc node; only if absent is an
                // IGeneralSrcInfo given its generalSrcInfo node.
                ICommonMissionSrc icms = panoTriggerSrcObj.GetComponent<ICommonMissionSrc>();
                if (icms != null)
                {
                    Debug.Log("commonMissionSrc:" + icms.GetType());
                    XmlNode onode = ce.SelectSingleNode("commonMissionSrc");
                    if (onode != null)
                    {
                        icms.OverrideSrcInfo(onode);
                    }
                }
                else
                {
                    IGeneralSrcInfo igs = panoTriggerSrcObj.GetComponent<IGeneralSrcInfo>();
                    if (igs != null)
                    {
                        XmlNode onode = ce.SelectSingleNode("generalSrcInfo");
                        if (onode != null)
                        {
                            igs.OverrideSrcInfo(onode);
                        }
                    }
                }

                // External data server info is forwarded only when the root element matched.
                GetSrcInfoForExtDataServerFromConfigXML();
            }

            // Runs whether or not the root matched, so the UI is initialised once per loaded file.
            commonMissionSrcUIInitializingAction?.Invoke(curPanoSrc.commonMissionSrcObj);

        }

        /// <summary>
        /// Returns true when any srcInfoForExtDataServer child of the root has an id attribute
        /// exactly equal to serverID (case-sensitive). Needs commonMissionSrcXDoc to be loaded.
        /// </summary>
        public bool HaveExtDataServerInfo(string serverID)
        {
            XmlNodeList xnl = commonMissionSrcXDoc.DocumentElement.SelectNodes("srcInfoForExtDataServer");
            if (xnl != null && xnl.Count > 0)
            {
                for (int i = 0, imax = xnl.Count; i < imax; i++)
                {
                    XmlElement enode = xnl[i] as XmlElement;
                    if (enode.HasAttribute("id") && enode.GetAttribute("id") == serverID)
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        //向实现IDataServerAdapter接口的对象传递参数
        public void GetSrcInfoForExtDataServerFromConfigXML()
        {
            // Each DataServerAdapterBase on the SystemSetting object receives the mission object
            // and the full list of matching nodes, not only its own id.
            XmlNodeList xnl = commonMissionSrcXDoc.DocumentElement.SelectNodes("srcInfoForExtDataServer");
            if (xnl != null && xnl.Count > 0 && SystemSetting.Instance != null)
            {
                DataServerAdapterBase[] dsab = SystemSetting.Instance.gameObject.GetComponents<DataServerAdapterBase>();
                if (dsab != null && dsab.Length > 0)
                {
                    for (int i = 0, imax = dsab.Length; i < imax; i++)
                    {
                        dsab[i].GetSrcInfoForExtDataServer(curPanoSrc.commonMissionSrcObj, xnl);
                    }
                }
                else
                {
                    Debug.Log("dsab == null");
                }
            }
            else
            {
                // Also logged when SystemSetting.Instance is missing, not only when no nodes were
                // found.
                Debug.Log("配置文件中没有找到srcInfoForExtDataServer。");
            }
        }

        /// <summary>
        /// Takes the part before the first '|' as a step path under the mission object, so
        /// "StepA|x" unlocks child "StepA". An unknown step is ignored. Needs the mission object
        /// and icommonMissionSrc to be set.
        /// </summary>
        private void ShowCommonStepTrigger(string paramStr)
        {
            if (string.IsNullOrEmpty(paramStr))
            {
                Debug.LogError("触发器参数为空");
                return;
            }

            string[] paramStrArray = paramStr.Split('|');

            string stepName = "";
            if (paramStrArray.Length > 0) //第一个参数是要显示的step阶段名称
            {
                stepName = paramStrArray[0];
            }
            else
            {
                Debug.LogError("触发器参数格式错误");
            }

            if (!string.IsNullOrEmpty(stepName))
            {
                Transform targetStepTran = curPanoSrc.commonMissionSrcObj.transform.Find(stepName);
                if (targetStepTran != null)
                {
                    icommonMissionSrc.UnlockStep(targetStepTran.gameObject);
                }
            }
        }

        /// <summary>
        /// Loads the AB model named by the first '|' part and places it 15 units in front of the
        /// avatar, with the avatar's rotation. It passes a 10-unit cube as the bounds size.
        /// </summary>
        private void ShowABModelInFront(string order)
        {
            if (string.IsNullOrEmpty(order))
            {
                Debug.LogError("AB包模型显示参数为空");
                return;
            }

            string[] paramStrArray = order.Split('|');

            string abModelPath;
            if (paramStrArray.Length > 0) //第一个参数是要显示的AB包路径
            {
                abModelPath = paramStrArray[0];
            }
            else
            {
                Debug.LogError("AB包模型显示参数格式错误");
                return;
            }
            // Placement values are captured before the asynchronous load, so the model uses the
            // avatar pose at request time.
            Vector3 posVec3 = avatarTran.position + avatarTran.forward * 15f;
            Vector3 rotVec3 = avatarTran.rotation.eulerAngles;
            Vector3 boundsSizeVec3 = Vector3.one * 10;

            if (!string.IsNullOrEmpty(abModelPath))
            {
                // The previous model is destroyed before loading starts, so a failed load leaves
                // no model shown.
                ClearCurABModel();

                string fullUrl = PanoUtility.GetFullPath(abModelPath);
                Debug.Log("CustomAssetBundleSrcUrl:" + fullUrl);
                ResManager.Instance.LoadBundleObjFromStreamingAssetsPath(fullUrl, _srcObj =>
                {
                    curABModelObj = _srcObj as GameObject;
                    PanoUtility.BoundTransformToTargetSpace(curABModelObj.transform, posVec3, rotVec3, boundsSizeVec3);
                    LoadCustomAssetBundleSrcUI();
                }, ProgressWin.Instance.ShowProgress, str => { TipsWinManager.Instance.ShowTips("加载全景自定义AB模型失败。" + str, 0); });
            }
            else
            {
                TipsWinManager.Instance.ShowTips("AB包路径为空");
            }
        }

        /// <summary>
        /// Like ShowABModelInFront, but the model goes halfway between the avatar and refTran. It
        /// keeps only the avatar's local yaw and uses a 3-unit bounds size.
        /// </summary>
        private void ShowABModelAtPos(string order, Transform refTran)
        {
            if (string.IsNullOrEmpty(order))
            {
                Debug.LogError("AB包模型显示参数为空");
                return;
            }

            string[] paramStrArray = order.Split('|');

            string abModelPath;
            if (paramStrArray.Length > 0) //第一个参数是要显示的AB包路径
            {
                abModelPath = paramStrArray[0];
            }
            else
            {
                Debug.LogError("AB包模型显示参数格式错误");
                return;
            }

            // Halving in avatar-local space and converting back gives the world midpoint: an
            // avatar at the origin with refTran at (0,0,8) yields (0,0,4).
            Vector3 posVec3 = avatarTran.TransformPoint(avatarTran.InverseTransformPoint(refTran.position) / 2f);
            Vector3 rotVec3 = new Vector3(0, avatarTran.localEulerAngles.y, 0);
            Vector3 boundsSizeVec3 = Vector3.one * 3;

            if (!string.IsNullOrEmpty(abModelPath))
            {
                ClearCurABModel();

                string fullUrl = PanoUtility.GetFullPath(abModelPath);
                ResManager.Instance.LoadBundleObjFromStreamingAssetsPath(fullUrl, _srcObj =>
                {
                    curABModelObj = _srcObj as GameObject;
                    PanoUtility.BoundTransformToTargetSpace(curABModelObj.transform, posVec3, rotVec3, boundsSizeVec3);
                    LoadCustomAssetBundleSrcUI();
                }, ProgressWin.Instance.ShowProgress, str => { TipsWinManager.Instance.ShowTips("加载全景自定义AB模型失败。" + str, 0); });
            }
            else
            {
                TipsWinManager.Instance.ShowTips("AB包路径为空");
            }
        }

        /// <summary>
        /// Destroy is deferred by Unity, but the reference is cleared at once so callers see no
        /// current model.
        /// </summary>
        private void ClearCurABModel()
        {
            if (curABModelObj != null)
            {
                Destroy(curABModelObj);
                curABModelObj = null;
            }
        }

        /// <summary>
        /// Called after each successful AB model load; shows a tip when the viewer is missing.
        /// </summary>
        private void LoadCustomAssetBundleSrcUI()
        {
            Debug.Log("LoadCustomAssetBundleSrcUI LoadCustomAssetBundleSrcUI LoadCustomAssetBundleSrcUI");
            if (abModelViewer != null)
            {
                abModelViewer.InitializeABModelUI();
            }
            else
            {
                TipsWinManager.Instance.ShowTips("全景AB模型浏览窗口panoABModelViewer为空");
            }
        }

        /// <summary>
        /// Stores the flag for later loads. With a clip present, it also plays or pauses
        /// immediately; with no clip, only the flag changes.
        /// </summary>
        public void BgAudioToggleClick(bool _isOn)
        {
            canListenAudio = _isOn;
            if (bgAudioSource.clip != null)
            {
                if (canListenAudio)
                {
                    bgAudioSource.Play();
                }
                else
                {
                    bgAudioSource.Pause();
                }
            }
        }

        /// <summary>
        /// Video and live nodes play or pause through the video renderer; image nodes start or stop
        /// auto-rotation. Unknown nodes and a null node do nothing.
        /// </summary>
        internal void PlayPausePanoMedia(bool willPlay)
        {
            if (curPanoNode == null)
            {
                return;
            }
            if (curPanoNode.mediaType == PanoMediaType.Video)
            {
                if (willPlay)
                {
                    panoVideoRenderer.Play();
                }
                else
                {
                    panoVideoRenderer.Pause();
                }
            }
            else if (curPanoNode.mediaType == PanoMediaType.Live)
            {
                if (willPlay)
                {
                    panoVideoRenderer.Play();
                }
                else
                {
                    panoVideoRenderer.Pause();
                }
            }
            else if (curPanoNode.mediaType == PanoMediaType.Image)
            {
                isAutoRot = willPlay;
            }
        }
        /// <summary>
        /// Video progress comes from the renderer. Image progress comes from the pivot yaw: after 9
        /// s of auto-rotation at -10 degrees per second the yaw reads 270, giving (360-270)/360 =
        /// 0.25. Live and unknown nodes return 0.
        /// </summary>
        internal float GetCurNodeProgress()
        {
            float p = 0;
            if (curPanoNode != null)
            {
                if (curPanoNode.mediaType == PanoMediaType.Video)
                {
                    p = panoVideoRenderer.GetProgress();
                }
                else if (curPanoNode.mediaType == PanoMediaType.Image)
                {
                    if (!Mathf.Approximately(panoScreen.transform.parent.localEulerAngles.y, 0))
                    {
                        p = Mathf.Clamp(360-panoScreen.transform.parent.localEulerAngles.y,0,360)/360f;
                        p = Mathf.Clamp(p,0,1);
                    }
                }
            }

            return p;
        }
        /// <summary>
        /// Only video and image nodes are affected; live and unknown nodes ignore the value.
        /// </summary>
        internal void SetCurNodeProgress(float p)
        {
            if (curPanoNode == null)
            {
                return;
            }
            if (curPanoNode.mediaType == PanoMediaType.Video)
            {
                panoVideoRenderer.SetProgress(p);
            }
            else if (curPanoNode.mediaType == PanoMediaType.Image)
            {
                // For images, p is turned into the pivot's y angle, the inverse of GetCurNodeProgress:
                // y = 360 - 360p, so p = 0.25 gives 270.
                panoScreen.transform.parent.localEulerAngles = new Vector3(panoScreen.transform.parent.localEulerAngles.x, 360 - 360 * p, panoScreen.transform.parent.localEulerAngles.z);
            }
        }

        /// <summary>
        /// Hides the source without unloading it. It pauses only what is currently playing and
        /// records that, then closes the map and intro windows, which must exist.
        /// </summary>
        public void HidePanoSrc()
        {
            //关闭外部对象显示
            ExtActorsManager.Instance.HideAllExtActors();

            //关闭背景音乐
            if (bgAudioSource.clip != null)
            {
                if (bgAudioSource.isPlaying)
                {
                    bgAudioIsPlaying = true;
                    bgAudioSource.Pause();
                }
            }

            //关闭全景媒体
            if (curPanoNode != null)
            {
                if (curPanoNode.mediaType == PanoMediaType.Video || curPanoNode.mediaType == PanoMediaType.Live)
                {
                    if (panoVideoRenderer.IsPlaying)
                    {
                        mediaIsPlaying = true;
                        panoVideoRenderer.Pause();
                    }
                }
            }

            //关闭地图引导器与文本简介窗口
            mapGuideViewer.CloseWindow();
            introTextViewer.CloseWindow();

        }
        /// <summary>
        /// Resumes only what HidePanoSrc paused, and clears each flag so a second call plays
        /// nothing.
        /// </summary>
        public void ShowPanoSrc()
        {
            ExtActorsManager.Instance.ShowAllExtActors();
            
            if (bgAudioIsPlaying)
            {
                bgAudioSource.Play();
                bgAudioIsPlaying = false;
            }
            
            if (mediaIsPlaying)
            {
                panoVideoRenderer.Play();
                mediaIsPlaying = false;
            }

        }
        /// <summary>
        /// A full turn takes 36 s at 10 degrees per second; the negative angle makes image progress
        /// grow over time.
        /// </summary>
        private void Update()
        {
            if (isAutoRot)
            {
                panoScreen.transform.parent.Rotate(Vector3.up, -10 * Time.deltaTime);
            }
        }

        /// <summary>
        /// 整体放场景效果，无替身时
        /// </summary>
        internal void ClearSrc()
        {
            // Destroys the mission object, external actors and extra AB models, then drops the
            // source, node, avatar and cameras. SetAvatar or EnterPanoSpace with an avatar must
            // run again before a node is opened.
            if (curPanoSrc != null)
            {
                if (curPanoSrc.commonMissionSrcObj != null)
                {
                    Destroy(curPanoSrc.commonMissionSrcObj);
                    curPanoSrc.commonMissionSrcObj = null;
                }
            }
            //清理外部对象
            if (ExtActorsManager.Instance != null)
            {
                ExtActorsManager.Instance.ClearAllExtActors();
            }
            if (panoExtABModelContainer != null)
            {
                if (panoExtABModelContainer.childCount>0)
                {
                    // Destroy takes effect at the end of the frame, so destroying children while
                    // enumerating the container does not change the loop.
                    foreach (Transform _tran in panoExtABModelContainer)
                    {
                        Destroy(_tran.gameObject);
                    }
                }
            }
            curPanoNode = null;
            curPanoSrc = null;
            avatarTran = null;
            avatarCams = null;
        }

    }
}
