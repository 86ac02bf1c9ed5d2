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
        /// 设定数据目录并搭建启动场景，返回场景根物体 [BaseManager]
        /// </summary>
        public static GameObject Build(string persistentDataPath)
        {
            Engine.SetFolders(DataPath, Path.Combine(DataPath, "StreamingAssets"), persistentDataPath);

            // 整棵管理器树先不激活，设好 Inspector 值后一起激活，Awake 按层级顺序执行
            GameObject baseManager = new GameObject("[BaseManager]");
            baseManager.SetActive(false);

            GameObject canvasesManager = Child(baseManager, "CanvasesManager");
            GameObject desktopCanvas = UIChild(canvasesManager, "DesktopCanvas");
            desktopCanvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            desktopCanvas.AddComponent<CanvasScaler>();
            desktopCanvas.AddComponent<GraphicRaycaster>();
            UIChild(desktopCanvas, "Desktop");
            GameObject hoverTipsObj = UIChild(desktopCanvas, "HoverTips");
            HoverTips hoverTips = hoverTipsObj.AddComponent<HoverTips>();
            hoverTips.tipsText = UIChild(hoverTipsObj, "TipsText").AddComponent<Text>();
            hoverTips.tipsText.raycastTarget = false;

            GameObject eventSystem = Child(baseManager, "EventSystem");
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<StandaloneInputModule>();

            CtrllerManager ctrllerManager = Child(baseManager, "CtrllerManager").AddComponent<CtrllerManager>();
            ctrllerManager.interactiveType = InteractiveType.MouseCtrller3rdPSAtNormalPC;

            Child(baseManager, "ViewManager").AddComponent<ViewManager>();

            baseManager.SetActive(true);
            return baseManager;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static GameObject UIChild(GameObject parent, string name)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
