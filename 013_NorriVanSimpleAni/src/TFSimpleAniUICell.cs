/*
 * A list cell ties one TFSimpleAni resource to its child "SimpleAniViewer" and passes the load,
 * show and hide calls on to that viewer. LoadSrcUI runs the steps in a set order: base setup, then
 * linking the resource back to this cell, then the label, then finding the viewer, then loading.
 * Inside the Unity editor, Start can instead preview the curSimpleAniSrc object that was set in
 * the inspector.
 */
using System;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using DG.Tweening;

using TFUtility;

using NorriVan.Course;

namespace NorriVan.SimpleAni
{
    public class TFSimpleAniUICell : BaseSourceUICell
    {
        private TFSimpleAni mySimpleAni;

        private RectTransform simpleAniViewerRectTran;
        private SimpleAniViewer mySimpleAniViewer;

        public SimpleAniSrc curSimpleAniSrc = null;

        void Start()
        {
            // The preview runs only on the Windows or macOS editor, so player builds skip Start's
            // work.
            if (Application.platform == RuntimePlatform.WindowsEditor ||
                Application.platform == RuntimePlatform.OSXEditor)
            {
                if (curSimpleAniSrc != null)
                {
                    // 等待导入项目的时候再去赋值
                    simpleAniViewerRectTran = transform.Find("SimpleAniViewer").GetComponent<RectTransform>();
                    mySimpleAniViewer = simpleAniViewerRectTran.GetComponent<SimpleAniViewer>();
                    mySimpleAniViewer.LoadSimpleAniSrcUI(curSimpleAniSrc.gameObject);
                }
                else
                {
                    // The error is logged only when the cell's parent is not named
                    // "ActiveSrcList".
                    if (transform.parent.name != "ActiveSrcList") // 说明不是在编辑器中运行而是在游戏运行中
                    {
                        Debug.LogError("你必须为TFSimpleAniUICell脚本curSimpleAniSrc指定SimpleAniSrc脚本的物体。");
                    }
                }
            }
        }

        public void LoadSrcUI(TFSimpleAni _simpleAni, Action onExitAction = null)
        {
            InitializeBaseSrcUIInfo(_simpleAni, onExitAction);

            mySimpleAni = _simpleAni;
            // This back-reference lets the resource reach the cell that shows it.
            mySimpleAni.MySrcUICell = this;

            myText.text = _simpleAni.Name;

            // This line needs simpleAniViewerRectTran, which the override called at the top of
            // this method sets from the child transform. If this line ran before that call, it
            // would throw.
            mySimpleAniViewer = simpleAniViewerRectTran.GetComponent<SimpleAniViewer>();
            
            // LoadSrc passes the resource to mySimpleAniViewer, so it must come after the viewer
            // is found.
            LoadSrc();
        }

        # region 资源交互的相关函数

        protected override void InitializeBaseSrcUIInfo(TFSrcCell _mySrcCell, Action onExitAction = null)
        {
            base.InitializeBaseSrcUIInfo(_mySrcCell, onExitAction);

            srcBtn.image.sprite = CourseSrcUtility.instance.simpleAniIcon;

            simpleAniViewerRectTran = transform.Find("SimpleAniViewer").GetComponent<RectTransform>();
        }

        protected override void LoadSrc()
        {
            base.LoadSrc();

            mySimpleAniViewer.LoadSimpleAniSrc(mySimpleAni);
        }

        public override void ShowSrc()
        {
            base.ShowSrc();
            
            mySimpleAniViewer.ShowSimpleAniSrc();
        }

        public override void HideSrc()
        {
            // The viewer hides the animation first and then closes its window.
            mySimpleAniViewer.HideSimpleAniSrc();
            mySimpleAniViewer.CloseWindow();
        }
        # endregion
    }
}
