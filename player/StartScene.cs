// 启动场景：真实启动场景中的对象与其 Inspector 值，在代码中搭建；播放器与测试共用
using System;
using System.IO;
using GeneralCtrller;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NorriVanPlayer
{
    public static class StartScene
    {
        /// <summary>
        /// 数据目录：构建时各部分的 Resources 拷贝到这里
        /// </summary>
        public static string DataPath => Path.Combine(AppContext.BaseDirectory, "Data");

        /// <summary>
        /// 设定数据目录并搭建启动场景，返回场景根物体 [BaseManager]；source 是 Inspector 中 SystemSetting.bindingSrcPath 的值
        /// </summary>
        public static GameObject Build(string persistentDataPath, string source = null)
        {
            // The folders are set before any Resources.Load below and before the tree's Awake
            // methods run, so both work against the Data folder.
            Engine.SetFolders(DataPath, Path.Combine(DataPath, "StreamingAssets"), persistentDataPath);

            // 整棵管理器树先不激活，设好 Inspector 值后一起激活，Awake 按层级顺序执行
            GameObject baseManager = new GameObject("[BaseManager]");
            baseManager.SetActive(false);

            // Child gives a plain Transform; UIChild gives a RectTransform, which the canvas
            // objects and the Text component sit on.
            GameObject canvasesManager = Child(baseManager, "CanvasesManager");
            GameObject desktopCanvas = UIChild(canvasesManager, "DesktopCanvas");
            // Screen-space overlay draws the desktop UI over the whole screen without needing a
            // camera.
            desktopCanvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            desktopCanvas.AddComponent<CanvasScaler>();
            desktopCanvas.AddComponent<GraphicRaycaster>();
            UIChild(desktopCanvas, "Desktop");
            GameObject hoverTipsObj = UIChild(desktopCanvas, "HoverTips");
            HoverTips hoverTips = hoverTipsObj.AddComponent<HoverTips>();
            hoverTips.tipsText = UIChild(hoverTipsObj, "TipsText").AddComponent<Text>();
            // The tip text does not catch pointer raycasts itself, so it cannot intercept the
            // pointer over the element beneath it.
            hoverTips.tipsText.raycastTarget = false;
            // 平台的资源查看界面（资源卡片、课程目录、媒体窗口）与提示、消息、进度窗口
            foreach (string win in new[] { "GeneralSourceView", "TipsWin", "MsgWin", "ProgressWin" })
                UnityEngine.Object.Instantiate(Resources.Load<GameObject>(win), desktopCanvas.transform).name = win;
            // 各部分 bundle 资源的卡片模板（各部分 Resources 中的预制件），放在 SourceUICells 下并列入 srcCellTemplates
            NorriVan.Course.GeneralSourceViewAPI sourceView = desktopCanvas.transform.Find("GeneralSourceView").GetComponent<NorriVan.Course.GeneralSourceViewAPI>();
            // GeneralSourceView could be found by name only because the loop above renamed each
            // instance; Instantiate would otherwise append "(Clone)". Each cell prefab below is
            // likewise placed under the view's SourceUICells child, renamed and added to
            // srcCellTemplates.
            foreach (string cell in new string[] {
                "TFCustomObjUICell", "TFCustomSceneUICell", "TFSimpleAniUICell", "WelviNixUICell",
                "TFInterAniUICell", "TFPanoUICell",
                "TFGeneralTaskFlowUICell",
                })
            {
                GameObject template = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(cell), sourceView.transform.Find("SourceUICells"));
                template.name = cell;
                sourceView.srcCellTemplates.Add(template.GetComponent<NorriVan.Course.BaseSourceUICell>());
            }

            GameObject eventSystem = Child(baseManager, "EventSystem");
            // Unity UI receives no pointer or key events without an EventSystem and an input
            // module.
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<StandaloneInputModule>();

            CtrllerManager ctrllerManager = Child(baseManager, "CtrllerManager").AddComponent<CtrllerManager>();
            ctrllerManager.interactiveType = InteractiveType.MouseCtrller3rdPSAtNormalPC;

            Child(baseManager, "ViewManager").AddComponent<ViewManager>();

            // 平台管理器：系统设置（跨场景保留）、资源加载、平台与课程许可
            GameObject systemSettingObj = Child(baseManager, "SystemSetting");
            // A null source becomes an empty string, as an unset Inspector string field would be.
            systemSettingObj.AddComponent<NorriVan.SystemSetting>().bindingSrcPath = source ?? "";
            systemSettingObj.AddComponent<NorriVan.DontDestroyed>();
            systemSettingObj.AddComponent<NorriVan.ResManager>();
            systemSettingObj.AddComponent<NorriVan.ExtDataServerManager>();
            GameObject licenseManager = Child(baseManager, "LicenseManager");
            licenseManager.AddComponent<GeneralLicense.PlatformLicenseManager>();
            licenseManager.AddComponent<GeneralLicense.CourseLicenseManager>();

            // 课程与资源：类型识别、图标、课程授权、资源包导入
            Child(baseManager, "CourseSrcUtility").AddComponent<NorriVan.Course.CourseSrcUtility>();

            // 自定义场景（.cuss）管理：主场景、转场门
            Child(baseManager, "CussesManager").AddComponent<NorriVan.CussesManager>().transitionScenePrefab =
                Resources.Load<Transform>("CussesManager/TransitionScene");

            // 声音管理（007）：错误提示音、播放音频、语音转文本与录音上传；语音识别虫洞（016）识别上传的录音，结果交回声音管理
            GameObject soundManager = Child(baseManager, "SoundManager");
            // The event is built in code as the Inspector would hold it: the recognizer's
            // last-datum event calls ReceiveRecognizedText on this object's SoundManager by method
            // name.
            var recognized = new UnityEngine.Events.UnityEvent();
            recognized.AddPersistentListener(soundManager.AddComponent<GeneralBehaviour.SoundManager>(), "ReceiveRecognizedText", null);
            soundManager.AddComponent<Wormhole.WmhAudioFileUrlToStringByAliSenseVoice>().drivingEventByLastDatum = recognized;

            // 全景播放器（012）：各全景资源卡片共用的场景单例
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("PanoSourcePlayer"), baseManager.transform).name = "PanoSourcePlayer";

            // Must stay after every assignment above, such as bindingSrcPath, srcCellTemplates and
            // transitionScenePrefab, since activation runs the components' Awake at once.
            baseManager.SetActive(true);
            return baseManager;
        }

        /// <summary>
        /// worldPositionStays false keeps the new object's default local position, rotation and
        /// scale under its parent.
        /// </summary>
        private static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static GameObject UIChild(GameObject parent, string name)
        {
            // The RectTransform is requested in the constructor, so the object never has a plain
            // Transform.
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
