/*
 * Acts as the list cell for a TFCustomObj. It sets the icon, finds its child "CustomObjViewer" and
 * passes loading, showing and hiding on to it. When running in the editor, Start can preview a
 * CustomObjSrc assigned in the inspector without going through the bundle loader.
 */
using GeneralCtrller;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NorriVan.CustomObj
{
	/// <summary>
	/// TFCustomObj的UI物体挂载的脚本
	/// </summary>
	public class TFCustomObjUICell : BaseSourceUICell
	{
		private bool loaded;
		internal bool haveLoaded { get { return loaded; } }
		private TFCustomObj myCustomObj;
		private RectTransform customObjViewerRectTran;
		internal CustomObjViewer myCustomObjViewer;

		/// <summary>
		/// CustomObji的A端的配置文件的Url
		/// </summary>
		[Tooltip("StreamingAssets及之前的路径省略，如-XFolder/YYYYName.cusoinfo")]
		public string curCustomObjXMLUrl;
		/// <summary>
		/// 你可以选择复写A端的配置文件的Url或者CustomObji的A端的脚本资源
		/// </summary>
		public CustomObjSrc curCustomObjSrc;

		/// <summary>
		/// Runs only in the editor and needs curCustomObjSrc. With an XML URL, the XML is loaded
		/// synchronously into the viewer first, so myXDoc is set before the buttons are built. When
		/// the cell's parent is "ActiveSrcList", the missing-source error is not logged.
		/// </summary>
		private void Start()
		{
			if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
			{
				if (curCustomObjSrc != null)
				{
					customObjViewerRectTran = base.transform.Find("CustomObjViewer").GetComponent<RectTransform>();
					myCustomObjViewer = customObjViewerRectTran.GetComponent<CustomObjViewer>();
					if (curCustomObjXMLUrl != "")
					{
						ResManager.Instance.LoadTxtSync(curCustomObjXMLUrl, myCustomObjViewer.LoadCustomSceneXML);
						if (curCustomObjSrc != null)
						{
							myCustomObjViewer.LoadUIOfCurCustomObjSrc(curCustomObjSrc.gameObject);
						}
						else
						{
							LoadSrcUI(new TFCustomObj(curCustomObjXMLUrl.Remove(curCustomObjXMLUrl.Length - 4, 4)));
						}
					}
					else
					{
						if (curCustomObjSrc != null)
						{
							myCustomObjViewer.LoadUIOfCurCustomObjSrc(curCustomObjSrc.gameObject);
						}
					}
				}
				else
				{
					if (base.transform.parent.name != "ActiveSrcList")
					{
						Debug.LogError("你必须为TFCustomObjUICell脚本curCustomObjSrc指定CustomObjSrc脚本的物体。");
					}
				}
			}
		}

		/// <summary>
		/// InitializeBaseSrcUIInfo must run first, because it finds customObjViewerRectTran, which
		/// is read a few lines below.
		/// </summary>
		public void LoadSrcUI(TFCustomObj _customObj,System.Action onExitAction=null)
		{
			InitializeBaseSrcUIInfo(_customObj, onExitAction);

			myCustomObj = _customObj;
			myCustomObj.MySrcUICell = this;
			myText.text = _customObj.Name;

			myCustomObjViewer = customObjViewerRectTran.GetComponent<CustomObjViewer>();
			LoadSrc();
		}

		protected override void InitializeBaseSrcUIInfo(TFSrcCell _mySrcCell, System.Action onExitAction = null)
		{
			base.InitializeBaseSrcUIInfo(_mySrcCell, onExitAction);
			srcBtn.image.sprite = CourseSrcUtility.instance.customObjIcon;
			customObjViewerRectTran = base.transform.Find("CustomObjViewer").GetComponent<RectTransform>();
		}

		protected override void LoadSrc()
		{
			base.LoadSrc();
			myCustomObjViewer.LoadCustomObjSrc(myCustomObj);
		}

		public override void ShowSrc()
		{
			base.ShowSrc();
			myCustomObjViewer.ShowCustomObjSrc();
		}

		/// <summary>
		/// Hides the loaded object and shrinks the window. The viewer keeps its resource, so the
		/// next load of the same TFCustomObj only reopens the window.
		/// </summary>
		public override void HideSrc()
		{
			myCustomObjViewer.HideCustomObjSrc();
			myCustomObjViewer.CloseWindow();
		}
	}
}
