/*
 * Source card UI for a panorama resource: it configures the shared PanoSourcePlayer singleton with
 * this card's viewers, the user's head rig and a callback, then starts pano loading. Start, only
 * on Android or in the Windows editor, parses pano data from an attached scene object when no
 * TFPano was given; LoadSrcUI takes a TFPano and loads by its URL through LoadSrc.
 * InitializeUIForCommonMissionSrc is the callback handed to the player; given an embedded mission
 * or text object, it builds that object's UI under this card and marks the TFPano loaded. Show,
 * hide and destroy are forwarded to the player.
 */
using UnityEngine;
using NorriVan.Course;
using GeneralCtrller;
using System;
using UnityEngine.UI;
using System.IO;
using static NorriVan.Course.GeneralSourceViewAPI;
using UnityEngine.SceneManagement;

namespace NorriVan.Pano
{
    public class TFPanoUICell : BaseSourceUICell
    {
        /// <summary>
        /// Set only by LoadSrcUI; while null, Start takes the scene-object path and the callback
        /// leaves TFPano state alone.
        /// </summary>
        private TFPano curTFPano;
        public PanoSrcMono curPanoSrcMono;
        private PanoSrc curPanoSrc;


        /// <summary>
        /// Last object passed to the callback, kept so a later call with null reuses it.
        /// </summary>
        private GameObject myGO;

        public PanoSourceMainViewer panoNodeListViewer; //查看全景资源全部点位
        public MapGuideViewer mapGuideViewer; //小地图
        public PanoNodeIntroViewer introTextViewer; //显示讲解文字
        public PanoABModelViewer panoABModelViewer; //查看其他模型

        // Start is called before the first frame update
        private void Start()
        {
            // On any other platform Start does nothing, so only LoadSrcUI can load content there.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
            {
                if (curPanoSrcMono != null && curTFPano == null)
                {
                    //通过monoscript信息解析成PanoSrc全景资源数据
                    curPanoSrc = CreatePanoSrcFromMonoScript.ParsePanoSrcMonoToPanoSrc(curPanoSrcMono.gameObject);
                    if (curPanoSrc != null && curPanoSrc.panoGroups != null && curPanoSrc.panoGroups.Count > 0)
                    {
                        //得出 PanoSrc对象之后开始加载pano资源
                        PanoSourcePlayer.Instance.SetViewer(panoNodeListViewer, mapGuideViewer, introTextViewer, panoABModelViewer);
                        // Uses the parent of the controller's head and its cameras, so
                        // CtrllerManager must already hold a controller when this runs.
                        PanoSourcePlayer.Instance.SetAvatar(CtrllerManager.instance.myCtrller.head.transform.parent, CtrllerManager.instance.myCtrller.head.mainCams);
                        PanoSourcePlayer.Instance.commonMissionSrcUIInitializingAction = InitializeUIForCommonMissionSrc;
                       // Example: Assets/Tours/Hall/mainscene.unity ends with scene.unity and
                       // becomes Assets/Tours/Hall/main.pano; a path with another ending is used
                       // unchanged.
                       string  tempScenePath = SceneManager.GetActiveScene().path.Replace("\\", "/");

                        // 检查字符串是否以 "scene.unity" 结尾
                        if (tempScenePath.EndsWith("scene.unity", StringComparison.OrdinalIgnoreCase))
                        {
                            // 移除 "scene.unity" 并添加 ".pano"
                            tempScenePath = tempScenePath.Replace("scene.unity", ".pano", StringComparison.OrdinalIgnoreCase);
                        }
                        // Substring(7) drops the seven-character Assets/ prefix before joining
                        // with Application.dataPath, so the active scene must be saved under
                        // Assets; a shorter path, such as an empty one, makes Substring throw.
                        PanoUtility.panoSrcPath = Path.Combine(Application.dataPath, tempScenePath.Substring(7));
                        Debug.Log("PanoUtility.panoSrcPath：" + PanoUtility.panoSrcPath);
                        PanoSourcePlayer.Instance.InitializePanoSource(curPanoSrc);
                    }
                    else
                    {
                        // 如果有分组，那就说明是新增加的clone的pano对象，他是通过classSource赋值加载的，忽略即可。
                        if (transform.parent.name != "ActiveSrcList")
                        {
                            // Reported only when the card's parent is not named ActiveSrcList.
                            Debug.LogError("你必须为TFPanoUICell脚本的curPanoSrc设置具体参数。");
                        }
                    }
                }
                else
                {
                    Debug.Log("curPanoSrcMono == null || curTFPano != null");
                }
            }
        }


        /// <summary>
        /// Links the TFPano back to this card, shows its name and routes the player's
        /// openISVRSrcAction to GeneralSourceViewAPI.OpenSource before loading.
        /// </summary>
        public void LoadSrcUI(TFPano _tfPano, Action onExitAction = null)
        {
            // 由srcCatalogMono加载过来
            InitializeBaseSrcUIInfo(_tfPano, onExitAction);

            // Must be set before LoadSrc runs, because LoadPanoSourse reads its Url.
            curTFPano = _tfPano;
            curTFPano.MySrcUICell = this;
            myText.text = _tfPano.Name;

            PanoSourcePlayer.Instance.openISVRSrcAction = (srcUrl) =>
            {
                GeneralSourceViewAPI.Instance.OpenSource(srcUrl);
            };

            LoadSrc();
        }

        protected override void InitializeBaseSrcUIInfo(TFSrcCell _mySrcCell, Action onExitAction = null)
        {
            base.InitializeBaseSrcUIInfo(_mySrcCell, onExitAction);
            {//pano旋钮图片设置
                // Every pano card gets the panoIcon sprite from CourseSrcUtility on its button.
                srcBtn.image.sprite = CourseSrcUtility.instance.panoIcon;
            }
        }
        protected override void LoadSrc()
        {
            base.LoadSrc();
            LoadPanoSourse();
        }

        void LoadPanoSourse() 
        {

            // Same player setup as in Start, but it loads by the TFPano's URL; it replaces any
            // viewers, avatar and callback another card gave the shared singleton.
            PanoSourcePlayer.Instance.SetViewer(panoNodeListViewer, mapGuideViewer, introTextViewer, panoABModelViewer);
            PanoSourcePlayer.Instance.SetAvatar(CtrllerManager.instance.myCtrller.head.transform.parent, CtrllerManager.instance.myCtrller.head.mainCams);
            PanoSourcePlayer.Instance.commonMissionSrcUIInitializingAction = InitializeUIForCommonMissionSrc;
            PanoSourcePlayer.Instance.LoadPanoSource(curTFPano.Url);
        }

        // 初始化显示全景模型中可能包括的通用任务实训步骤类和文本说明类素材
        public void InitializeUIForCommonMissionSrc(GameObject commonMissionSrcObj) 
        {
            // A null argument keeps the stored object, so the UI setup below runs again on it.
            if (null != commonMissionSrcObj)
            {
                myGO = commonMissionSrcObj;
                myGO.SetActive(true);
                if (curTFPano != null)
                {
                    curTFPano.MyMainBody = commonMissionSrcObj;
                }
            }
            if (myGO != null)
            {
                // Mission components take priority; IGeneralSrcInfo is checked only when no
                // ICommonMissionSrc is present.
                ICommonMissionSrc commonMissionSrc = myGO.GetComponent<ICommonMissionSrc>();
                
                if (commonMissionSrc != null)
                {
                    Debug.Log("commonMissionSrc:" + commonMissionSrc.GetType());
                    commonMissionSrc.AddSrcOpDataContainer();
                    if (curTFPano != null)
                    {
                        // Scoring needs an original URL starting with [ISVR], a non-empty ID and a
                        // mission with steps; for example, an [ISVR] URL with an empty ID gives
                        // false, and the same flag is stored as IsScoreSource.
                        bool tempBool = curTFPano.OriUrl.StartsWith("[ISVR]") && !string.IsNullOrEmpty(curTFPano.ID) && commonMissionSrc.HaveSteps();
                        commonMissionSrc.InitializeUI(transform.GetComponent<RectTransform>(), tempBool);
                        curTFPano.IsScoreSource = tempBool;
                    }
                    else
                    {
                        commonMissionSrc.InitializeUI(transform.GetComponent<RectTransform>(), false);
                    }
                    // All steps are locked after UI setup, whatever scoring flag was used.
                    commonMissionSrc.LockAllSteps();
                }
                else
                {
                    IGeneralSrcInfo generalSrcInfo = myGO.GetComponent<IGeneralSrcInfo>();
                    if (generalSrcInfo != null)
                    {
                        generalSrcInfo.AddSrcOpDataContainer();
                        //图文混排不需要考虑是否有参加练习的意义，不需要给任何pano参数传值
                        generalSrcInfo.InitializeUI(transform.GetComponent<RectTransform>(), false);
                    }

                }
            }


            //pano内容资源中有通用任务实训UI时，启动与[通用任务实训数据服务器]的连接
            if (null != SystemSetting.Instance)
            {
                // Login is attempted only when SystemSetting carries a data adapter whose
                // haveLogined is false, even if no mission or text object was found.
                var extDataService = SystemSetting.Instance.gameObject.GetComponent<DataServerAdapterBase>();
                if (null != extDataService && !extDataService.haveLogined)
                {
                    extDataService.LoginExtDataServer();
                }
            }
            // Loading state is finalised here whether or not any component was found.
            if (curTFPano != null) { curTFPano.Loaded = true; curTFPano.Loading = false; }
        }

        public override void ShowSrc()
        {
            base.ShowSrc();
            // Showing the card also shows the pano content in the shared player.
            PanoSourcePlayer.Instance.ShowPanoSrc();
        }
        /// <summary>
        /// Unlike ShowSrc, the base HideSrc is not called; only the player's pano content is
        /// hidden.
        /// </summary>
        public override void HideSrc()
        {
            //隐藏当前整个卡片，从内部的资源元素播放器调用此方法。
            PanoSourcePlayer.Instance.HidePanoSrc();

        }

        public override void DestroyMyself()
        {
            base.DestroyMyself();
            // The player is cleared after the base teardown, and only while the singleton still
            // exists.
            if (PanoSourcePlayer.Instance != null)
            {
                PanoSourcePlayer.Instance.ClearSrc();
            }

        }
    }
}
