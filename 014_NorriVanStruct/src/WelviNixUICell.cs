/*
 * Shows a WelviNix source as a UI cell, passing load, show and hide calls to a StructViewer found
 * on the child "StructViewer". LoadSrcUI sets the struct and the viewer, so it must run before
 * ShowSrc or HideSrc. In the Unity editor, Start can instead load a StructSrcBody assigned in the
 * scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using NorriVan.Course;

namespace NorriVan.Struct
{
    public class WelviNixUICell : BaseSourceUICell
    {
        private WelviNix myStruct;

        private RectTransform structViewerRectTran;
        internal StructViewer myStructViewer;

        public StructSrcBody curStructSrc;

        void Start()
        {
            // Runs only in the editor; in builds the cell is filled only through LoadSrcUI.
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)

            {
                //只有script中有值才执行，也就是说：不能有其他办法调用StructUI组件。必须手动在场景中添加这个组件的物体。
                if (curStructSrc != null)
                {
                    structViewerRectTran = transform.Find("StructViewer").GetComponent<RectTransform>();
                    myStructViewer = structViewerRectTran.GetComponent<StructViewer>();
                    if (curStructSrc != null)
                        StartCoroutine(myStructViewer.LoadUIOfCurStructSrc(curStructSrc.gameObject, null));
                }
                else
                {
                    // Cells under "ActiveSrcList" are filled later by LoadSrcUI, so a missing
                    // curStructSrc there logs no error.
                    if (transform.parent.name != "ActiveSrcList")
                        Debug.LogError("你必须为WelviNixUICell脚本curStructSrc指定StructSrcBody脚本的物体。");
                }
            }
        }
        public void LoadSrcUI(WelviNix _struct, Action onExitAction = null)
        {
            // Must run first: it finds structViewerRectTran, which is read below, and would be
            // null otherwise.
            InitializeBaseSrcUIInfo(_struct, onExitAction);

            myStruct = _struct;
            // Links the struct back to this cell.
            myStruct.MySrcUICell = this;
            myText.text = _struct.Name;

            myStructViewer = structViewerRectTran.GetComponent<StructViewer>();

            LoadSrc();
        }

        protected override void InitializeBaseSrcUIInfo(TFSrcCell _mySrcCell, Action onExitAction = null)
        {
            base.InitializeBaseSrcUIInfo(_mySrcCell, onExitAction);
            structViewerRectTran = transform.Find("StructViewer").GetComponent<RectTransform>();

            srcBtn.image.sprite = CourseSrcUtility.instance.structIcon;
        }

        protected override void LoadSrc()
        {
            base.LoadSrc();
            myStructViewer.LoadStructSrc(myStruct);
        }

        public override void ShowSrc()
        {
            base.ShowSrc();
            myStructViewer.ShowStructSrc();
        }

        public override void HideSrc()
        {
            myStructViewer.HideStructSrc();
            myStructViewer.CloseWindow();
        }
    }
}
