/*
 * Shows an intro window for a source, group or node. Each InitializeIntro overload starts
 * InitializeIntroContent, which opens the window and clears the previous entries. It then either
 * shows the string as text or, when the string starts with "@", loads the referenced file. A
 * ".intro" file is parsed as XML into text, image and link items, each instantiated from a prefab.
 * Image entries are kept in imageCache and filled afterwards by LoadImageCache, which then
 * refreshes the layout. OpenWindow and CloseWindow fade and scale the panel with DOTween over 0.3
 * seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using UnityEngine.UI;
using DG.Tweening;

namespace NorriVan.Pano
{
	public class PanoNodeIntroViewer : MonoBehaviour
	{
		/// <summary>
		/// Maps each image URL of the current .intro file to the Image created for it;
		/// Dictionary.Add throws if the same URL appears twice in one file.
		/// </summary>
		Dictionary<string, Image> imageCache = new Dictionary<string, Image>();

		private RectTransform myRectTran;
		private CanvasGroup myCanvasGroup;

		public UpdateLayout updateLayout;
		public Transform nodeIntroTextPrefab;
		public Transform nodeIntroImagePrefab;
		public Transform nodeIntroLinkPrefab;
		public Transform nodeIntroParent;
		public Text nodeNameText;
		public Button closeBtn;

		internal bool IsOpen
		{
			// Still true while a close fade is running, since alpha only reaches 0 when the tween
			// ends.
			get { return myCanvasGroup.alpha > 0f; }
		}

		private void Awake()
		{
			myRectTran = GetComponent<RectTransform>();
			myCanvasGroup = GetComponent<CanvasGroup>();
			if (myCanvasGroup == null)
			{
				myCanvasGroup = gameObject.AddComponent<CanvasGroup>();
			}

			// Starts hidden and at a tenth of full size so that OpenWindow's tweens fade it in and
			// grow it.
			myCanvasGroup.alpha = 0f;
			myCanvasGroup.interactable = false;
			myCanvasGroup.blocksRaycasts = false;
			myRectTran.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			if (closeBtn != null)
			{
				closeBtn.onClick.AddListener(CloseWindow);	
			}
		}

		#region 提供外部加载节点的简介

		internal void InitializeIntro(PanoSrc ps)
		{
			// Unlike the string overload, the object overloads open the window even when the intro
			// is empty. InitializeIntroContent then stops before clearing the old entries.
			if (ps != null)
			{
				gameObject.SetActive(true);
				StartCoroutine(InitializeIntroContent(ps.intro));
			}
		}
		
		internal void InitializeIntro(PanoGroup pg)
		{
			if (pg != null)
			{
				gameObject.SetActive(true);
				StartCoroutine(InitializeIntroContent(pg.intro));
			}
		}

		internal void InitializeIntro(PanoNode pn)
		{
			if (pn != null)
			{
				gameObject.SetActive(true);
				StartCoroutine(InitializeIntroContent(pn.intro));
			}	
		}

		internal void InitializeIntro(string _intro)
		{
			if (!String.IsNullOrEmpty(_intro))
			{
				gameObject.SetActive(true);
				StartCoroutine(InitializeIntroContent(_intro));
			}
		}
		
		#endregion

		private IEnumerator InitializeIntroContent(string _intro)
		{
			//从本地加载节点简介
			OpenWindow();
			if (String.IsNullOrEmpty(_intro))
			{
				yield return null;
				yield break;
			}
			// Children are removed back to front. Destroy only takes effect at the end of the
			// frame, so the count does not shrink during the loop, and entries added below sit
			// after the old ones until then.
			for (int i = nodeIntroParent.childCount - 1; i >= 0; i--)
			{
				if (i < nodeIntroParent.childCount)
				{
					if (nodeIntroParent.GetChild(i) != null)
					{
						Destroy(nodeIntroParent.GetChild(i).gameObject);	
					}
				}
			}
			// A leading "@" marks a path: "@docs/a.intro" loads "docs/a.intro" after resolving it
			// with PanoUtility.GetFullPath.
			if (_intro.StartsWith("@"))
			{
				//从外部加载简介文件
				string introUrl = _intro.Substring(1);
				introUrl = PanoUtility.GetFullPath(introUrl);
				
				StartCoroutine(PanoContentLoader.LoadText(introUrl, (text) =>
				{
					// Any other file type is shown whole as a single text entry.
					if (introUrl.EndsWith(".intro"))
					{
						//解析自定义格式的图文简介文件
						PanoNodeIntro nodeIntro = ParseIntroContent(text);
						imageCache.Clear();
						for (int i = 0; i < nodeIntro.contents.Count; i++)
						{
							int index = i;//由于lambda表达式的闭包特性导致获取到的i的值是最后一个，故必须使用局部变量来储存这个值
							if (nodeIntro.contents[index] is IntroTextItem)
							{
								Transform t = Instantiate(nodeIntroTextPrefab, nodeIntroParent);
								t.GetComponent<Text>().text = ((IntroTextItem)nodeIntro.contents[index]).text;
							}
							else if (nodeIntro.contents[index] is IntroImageItem)
							{
								Transform t = Instantiate(nodeIntroImagePrefab, nodeIntroParent);
								Image img = t.GetComponent<Image>();
								// Only an empty Image is created here; its sprite and size are set
								// later by LoadImageCache.
								imageCache.Add(((IntroImageItem)nodeIntro.contents[index]).imageUrl, img);
							}
							else if (nodeIntro.contents[index] is IntroLinkItem)
							{
								Transform t = Instantiate(nodeIntroLinkPrefab, nodeIntroParent);
								t.GetComponent<Text>().text = ((IntroLinkItem)nodeIntro.contents[index]).text;	
								t.GetComponent<Button>().onClick.AddListener(() =>
								{
									Application.OpenURL(((IntroLinkItem)nodeIntro.contents[index]).linkUrl);
								});
							}
							else
							{
								Debug.LogError("未知类型:" + nodeIntro.contents[i].GetType().Name);
							}
						}

						// The layout is refreshed again once every image has been handled, because
						// the image sizes change it.
						StartCoroutine(LoadImageCache(introUrl, () =>
						{
							updateLayout.Refresh(true);
						}));

					}
					else
					{
						Transform t = Instantiate(nodeIntroTextPrefab, nodeIntroParent);
						t.GetComponent<Text>().text = text;
					}
				}, (str) =>
				{
					
				}));
			}
			else
			{
				//直接使用传入的数据作为节点简介
				Transform t = Instantiate(nodeIntroTextPrefab, nodeIntroParent);
				t.GetComponent<Text>().text = _intro;
			}
			// Runs before an external file has loaded, so it only covers text shown directly.
			// Loaded .intro content is refreshed by the callback above.
			updateLayout.Refresh(true);
			yield return null;
		}

		#region 解析简洁的图文混排节点简介资源

		/// <summary>
		/// Reads only the direct children of the root element. The text and img elements give their
		/// inner text; a link element gives its inner text plus its url attribute. Any other
		/// element is skipped, and a link element without a url attribute throws a
		/// NullReferenceException.
		/// </summary>
		private PanoNodeIntro ParseIntroContent(string _introText)
		{
			PanoNodeIntro nodeIntro = new PanoNodeIntro();
			nodeIntro.contents = new List<PanoNodeIntroItem>();
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, external DTDs and entities referenced by the loaded file are not
			// fetched.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(_introText);
			foreach (XmlNode xmlNode in xmlDoc.DocumentElement.ChildNodes)
			{
				if (xmlNode.Name == "text")
				{
					IntroTextItem textItem = new IntroTextItem()
					{
						text = xmlNode.InnerText
					};
					nodeIntro.contents.Add(textItem);
				}
				else if (xmlNode.Name == "img")
				{
					IntroImageItem imageItem = new IntroImageItem()
					{
						imageUrl = xmlNode.InnerText
					};
					nodeIntro.contents.Add(imageItem);
				}
				else if (xmlNode.Name == "link")
				{
					IntroLinkItem linkItem = new IntroLinkItem()
					{
						text = xmlNode.InnerText,
						linkUrl = xmlNode.Attributes["url"].Value
					};
					nodeIntro.contents.Add(linkItem);
				}
			}

			return nodeIntro;
		}

		#endregion
		
		#region 加载图文简节点简介中的图片

		/// <summary>
		/// Loads the images one after another, each path resolved relative to the intro file by
		/// PanoUtility.GetIntroFullPath. A failed load is logged and that Image keeps no sprite.
		/// </summary>
		private IEnumerator LoadImageCache(string _introUrl, Action _onGetImageData)
		{
			//依次获取缓存的图片
			foreach (var item in imageCache)
			{
				string imageUrl = PanoUtility.GetIntroFullPath(item.Key, _introUrl);	
				if (!string.IsNullOrEmpty(imageUrl))
				{
				    using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(imageUrl))
				    {
				        yield return www.SendWebRequest();	
				        if (www.result == UnityWebRequest.Result.Success)
				        {
				            var texture = ((DownloadHandlerTexture)www.downloadHandler).texture;
				            var sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height),new Vector2(0.5f, 0.5f));
				            item.Value.sprite = sprite;
				            
				            // Wide images are scaled down to 1211 wide, keeping the aspect ratio
				            // with integer math: 2422×1000 becomes 1211×500.
				            if (texture.width > 1211)
				            {
					            item.Value.GetComponent<RectTransform>().sizeDelta = new Vector2(1211, texture.height * 1211 / texture.width);  
				            }
				            else
				            {
					            item.Value.GetComponent<RectTransform>().sizeDelta = new Vector2(texture.width, texture.height);    
				            }
				        }
				        else
				        {
				            Debug.LogError("加载地图图片失败: " + www.error);
				        }
				    }	
				}
			}
			// Waits one more frame before calling back.
			yield return 0;

			if (_onGetImageData != null)
			{
				_onGetImageData();
			}
		}

		#endregion
		
		public void OpenWindow()
		{
			gameObject.SetActive(true);
			myCanvasGroup.DOFade(1.0f, 0.3f);
			myRectTran.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.3f);
			myCanvasGroup.interactable = true;
			myCanvasGroup.blocksRaycasts = true;
			//刷新窗口位置
			var canvas = GetComponentInParent<Canvas>();
			if (canvas != null)
			{
				var canvasRect = canvas.GetComponent<RectTransform>();
				myRectTran.position = canvasRect.position;
			}
		}

		public void CloseWindow()
		{
			myCanvasGroup.DOFade(0f, 0.3f);
			myRectTran.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.3f);
			myCanvasGroup.interactable = false;
			myCanvasGroup.blocksRaycasts = false;
			// Deactivates only after the 0.3 second fade, so the close animation stays visible.
			StartCoroutine(DelaySetActiveBeFalse(0.3f));
		}

		private IEnumerator DelaySetActiveBeFalse(float delayTime)
		{
			yield return new WaitForSeconds(delayTime);
			gameObject.SetActive(false);
		}
	}

	#region 节点简介本身的类型声明

	/// <summary>
	/// 节点简介
	/// </summary>
	[Serializable]
	public class PanoNodeIntro
	{
		/// <summary>
		/// Items in display order, each one of the three subclasses below.
		/// </summary>
		[SerializeField]
		public List<PanoNodeIntroItem> contents;
	}

	/// <summary>
	/// 节点简介的内容
	/// </summary>
	[Serializable]
	public abstract class PanoNodeIntroItem
	{
		
	}

	/// <summary>
	/// 文本内容
	/// </summary>
	[Serializable]
	public class IntroTextItem : PanoNodeIntroItem
	{
		public string text;
	}

	/// <summary>
	/// 图片内容
	/// </summary>
	[Serializable]
	public class IntroImageItem : PanoNodeIntroItem
	{
		public string imageUrl;
	}

	/// <summary>
	/// 链接内容
	/// </summary>
	[Serializable]
	public class IntroLinkItem : PanoNodeIntroItem
	{
		public string text;
		public string linkUrl;
	}
	
	#endregion
}
