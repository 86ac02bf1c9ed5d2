/*
 * Lists one interactive animation resource and forwards loading, showing and hiding to the
 * InterAniStepViewer on its child named InterAniStepViewer. LoadSrcUI fills in the base cell info,
 * which also locates that child, before fetching the viewer. LoadSrc hands the resource to the
 * viewer after the base loading has run. In the editor, Start can instead load
 * curInterAniGameObject directly.
 */
using GeneralBehaviour;
using GeneralCtrller;
using System;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.InterAni
{
    public class TFInterAniUICell : BaseSourceUICell
    {
        private TFInterAni myInterAni;
        /// <summary>本插画视图团，用于根据插画信息自动对插画视图团进行排布</summary>
        private RectTransform interAniViewerRectTran;
        private InterAniStepViewer myInterAniStepViewer;

        /// <summary>本插画视图团的显示与隐藏设置</summary>
        protected ShowOrHideBehavior myInterAniViewerShowOrHideBehavior;
        private bool loaded = false;
        internal bool haveLoaded { get { return loaded; } }
        public GameObject curInterAniGameObject;
        private void Start()
        {
            //独立播放-使用自切换的交互内容（测试用）
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
            {
                if (curInterAniGameObject != null)
                {
                    //加载动画
                    interAniViewerRectTran = transform.Find("InterAniStepViewer").GetComponent<RectTransform>();
                    myInterAniStepViewer = interAniViewerRectTran.GetComponent<InterAniStepViewer>();
                    StartCoroutine(myInterAniStepViewer.LoadInterAniSrcUI(curInterAniGameObject));
                }
                else
                {
                    // No error is logged when the cell sits under an object named ActiveSrcList.
                    if (transform.parent.name != "ActiveSrcList")
                    {
                        Debug.LogError("你必须为TFInterAniUICell脚本curInterAniGameObject指定InterAniSrcBody脚本的物体。");
                    }
                }
            }
        }

        public void LoadSrcUI(TFInterAni _interAni, Action onExitAction = null)
        {
            InitializeBaseSrcUIInfo(_interAni, onExitAction);
            myInterAni = _interAni;
            // Gives the resource a link back to this cell.
            myInterAni.MySrcUICell = this;
            myText.text = myInterAni.Name;
            // Relies on InitializeBaseSrcUIInfo having set interAniViewerRectTran, and must come
            // before LoadSrc, which uses the viewer.
            myInterAniStepViewer = interAniViewerRectTran.GetComponent<InterAniStepViewer>();
            LoadSrc();
        }
        protected override void InitializeBaseSrcUIInfo(TFSrcCell _mySrcCell, Action onExitAction = null)
        {
            base.InitializeBaseSrcUIInfo(_mySrcCell, onExitAction);
            // Every cell of this kind gets the shared interactive-animation icon.
            this.srcBtn.image.sprite = CourseSrcUtility.instance.interAniIcon;
            interAniViewerRectTran = transform.Find("InterAniStepViewer").GetComponent<RectTransform>();
        }
        protected override void LoadSrc()
        {
            //载入目标UI视图
            base.LoadSrc();
            myInterAniStepViewer.LoadInterAniSrc(myInterAni);
        }
        public override void ShowSrc()
        {
            base.ShowSrc();
            myInterAniStepViewer.ShowInterAniSrc();
        }
        /// <summary>
        /// Hides and closes the viewer; base.HideSrc is not called.
        /// </summary>
        public override void HideSrc()
        {
            myInterAniStepViewer.HideInterAniSrc();
            myInterAniStepViewer.CloseWindow();
        }
    }
}
