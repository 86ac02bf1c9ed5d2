/*
 * Keeps a caption and a URL for the scene card: SetCaption stores the caption and shows it in
 * sceneNameText, and GetCrsUrl returns whatever SetCrsUrl stored last, which is null until it is
 * set. The outline and focus members do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using NorriVan.Course;
using GeneralCtrller;

namespace NorriVan.CustomScene
{
    /// <summary>
    /// 直角教程界面呈现使用，挂接在UICell上的脚本，
    /// 获取课程数据，显示标题，准备体验效果
    /// </summary>
    public partial class TFCustomSceneUICell : ITFCrsUICell
    {
        /// <summary>
        /// 课程名字获取控件
        /// </summary>
        public Text sceneNameText;

        /// <summary>
        /// TF课程的预留资源地址
        /// </summary>
        private string cusSrcUrl;

        /// <summary>
        /// TF课程的名字
        /// </summary>
        private string cusName="";

        public string  GetCrsUrl() 
        {

            return cusSrcUrl;
        }

        public void SetCaption(string caption)
        {
            cusName = caption;
            sceneNameText.text = caption;
        }

        public void SetCrsUrl(string _url) 
        {

            cusSrcUrl = _url;

        }

        public void ShowOutline()
        {
            //暂无需求
        }
        public void HideOutline() 
        {
            //暂无需求
        }

        public void SetCrsFocus(ITFCrsUICell focusCell)
        {
            //暂无需求
        }



    }




}
