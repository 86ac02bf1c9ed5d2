/*
 * Scene card that connects the course list to its CustomSceneViewer child. In a course, LoadSrcUI
 * records the entry, finds the viewer and starts its load; ShowSrc and HideSrc then toggle the
 * scene object and the window. In the editor, Start drives the viewer directly from an assigned
 * CustomSceneSrc and an optional config path, without a course entry.
 */
using System;
using System.Collections.Generic;
using DG.DOTweenComponent;
using UIFrame;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace NorriVan.CustomScene
{
    public partial class TFCustomSceneUICell : NorriVan.Course.BaseSourceUICell
    {
        NorriVan.Course.TFCustomScene myCustomScene;//当前的CustomSceneSrc对应的Src

        /// <summary>
        /// Both references come from the child named "CustomSceneViewer".
        /// </summary>
        RectTransform customSceneViewerRectTran;
        internal CustomSceneViewer myCustomSceneViewer;
        [Tooltip("StreamingAssets及之前的路径省略，如-XFolder/YYYYName.cussinfo")]
        public string curCustomSceneXMLUrl;

        public CustomSceneSrc curCustomSceneSrc;

        void Start()
        {
            // Runs only in the editor, where the scene is already present in the hierarchy.
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
            {
                if (curCustomSceneSrc != null)
                {
                    customSceneViewerRectTran = transform.Find("CustomSceneViewer").GetComponent<RectTransform>();
                    myCustomSceneViewer = customSceneViewerRectTran.GetComponent<CustomSceneViewer>();

                    if (curCustomSceneXMLUrl != "")
                    {
                        // LoadTxtSync hands the config text to LoadCustomSceneXML, and then the UI
                        // is built straight away with no course entry.
                        ResManager.Instance.LoadTxtSync(curCustomSceneXMLUrl, myCustomSceneViewer.LoadCustomSceneXML);

                        if (curCustomSceneSrc != null)
                        {
                            myCustomSceneViewer.LoadUIOfCurCustomSceneSrc();
                        }
                        else
                        {
                            LoadSrcUI(new NorriVan.Course.TFCustomScene(curCustomSceneXMLUrl.Remove(curCustomSceneXMLUrl.Length - 4, 4)));

                        }
                    }
                    else
                    {
                        if (curCustomSceneSrc != null)
                        {
                            myCustomSceneViewer.LoadUIOfCurCustomSceneSrc();

                        }
                    }
                }
                else
                {
                    // Cells under "ActiveSrcList" are filled through LoadSrcUI instead, so a
                    // missing source is reported only elsewhere.
                    if (transform.parent.name != "ActiveSrcList")
                    {
                        Debug.LogError("你必须为TFCustomSceneUICell脚本curCustomSceneSrc指定CustomSceneSrc脚本的物体。");
                    }
                }
            }
        }

        /// <summary>
        /// InitializeBaseSrcUIInfo has to run first, because it looks up customSceneViewerRectTran,
        /// which the viewer lookup below reads.
        /// </summary>
        public void LoadSrcUI(NorriVan.Course.TFCustomScene _customScene, Action onExitAction = null)
        {
            InitializeBaseSrcUIInfo(_customScene, onExitAction);
            myCustomScene = _customScene;
            myCustomScene.MySrcUICell = this;
            myText.text = _customScene.Name;
            myCustomSceneViewer = customSceneViewerRectTran.GetComponent<CustomSceneViewer>();

            LoadSrc();
        }

        protected override void InitializeBaseSrcUIInfo(NorriVan.Course.TFSrcCell _mySrcCell, Action onExitAction = null)
        {
            base.InitializeBaseSrcUIInfo(_mySrcCell, onExitAction);
            srcBtn.image.sprite = NorriVan.Course.CourseSrcUtility.instance.customSceneIcon;

            customSceneViewerRectTran = transform.Find("CustomSceneViewer").GetComponent<RectTransform>();

        }

        protected override void LoadSrc()
        {
            base.LoadSrc();

            myCustomSceneViewer.LoadCustomSceneSrc(myCustomScene);

        }

        public override void ShowSrc()
        {
            base.ShowSrc();
            myCustomSceneViewer.ShowCustomSceneSrc();

        }

        /// <summary>
        /// The base method is not called here; the scene object is hidden first, and then the
        /// window closes.
        /// </summary>
        public override void HideSrc()
        {
            myCustomSceneViewer.HideCustomObjSrc();
            myCustomSceneViewer.CloseWindow();
        }

    }
}
