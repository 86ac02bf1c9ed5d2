/*
 * Components placed in the editor hierarchy to describe a panorama source: a root PanoSrcMono with
 * groups, nodes, maps, map points and extension markers beneath it. Public fields are edited in
 * the Inspector. The internal lists are filled at conversion time by CreatePanoSrcFromMonoScript
 * from the hierarchy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEditor;
using GeneralBehaviour;

namespace NorriVan.Pano
{
	/// <summary>
	/// Placed under a node; its local position relative to the node gives the actor's direction in
	/// the panorama.
	/// </summary>
	public class PanoExtActorMono : MonoBehaviour
	{
		[Header("鼠标移到交互体上显示的名称")]
		public string actorName;
		[Header("触发的扩展交互事件列表")]
		public PanoExtEvent[] targetEvents;
	}

	/// <summary>
	/// Its local position relative to the node likewise gives the direction of the link to
	/// targetNodeMono.
	/// </summary>
	public class PanoExtPanoNodeMono : MonoBehaviour
	{
		[Header("触发前往的目标节点")]
		public PanoNodeMono targetNodeMono;
	}

	public class PanoGroupMono : MonoBehaviour
	{
		[Header("组名")]
		public string groupName;
		[Header("组的简介,文字、txt文本地址或intro文件地址")]
		public string intro;
		[Header("是否折叠")]
		internal bool folded;
		[Header("背景音乐地址")]
		public string bgAudioUrl;
		[Header("全景节点列表")]
		internal List<PanoNodeMono> panoNodes;
		[Header("节点组的导航地图")]
		public PanoMapMono panoMap;
	}

	[Serializable]
	public class PanoMapMono : MonoBehaviour
	{
		[Header("地图名")]
		public string mapName;
		[Header("地图图片地址")]
		public string mapImageUrl;
		internal List<PanoMapPointMono> panoMapPoints;
	}

	/// <summary>
	/// The local x and y become the point's position on the map, and the local z rotation becomes
	/// its rotation.
	/// </summary>
	public class PanoMapPointMono : MonoBehaviour
	{
		[Header("地图热点名称")]
		public string mapPointName;
		[Header("触发前往的目标节点")]
		public PanoNodeMono targetNodeMono;
	}

	public class PanoNodeMono : MonoBehaviour
	{
		[Header("节点可见的名称")]
		public string nodeName;
		[Header("节点的介绍，文字、txt文本地址或intro文件地址")]
		public string intro;
		[Header("全景图、全景视频或全景直播地址")]
		public string url;
		public string thumbnail;
		internal Sprite thumbnailSprite;
		internal PanoMediaType mediaType;
		[Header("背景音乐地址")]
		public string bgAudioUrl;
		internal List<PanoExtActorMono> extActors;
		internal List<PanoExtPanoNodeMono> extPanoNodes;
		internal Vector3 viewPolar;
		internal RectTransform uiRectTran;
	}

	/// <summary>
	/// PC编辑器使用的节点组件，方便直接编辑，构建时使用mono的相关信息生成资源配置文件
	/// 需求说明：排除VR中的UI交互功能，以及特效外的特殊效果，专注做一个漫游功能
	/// </summary>
	[Serializable]
	public class PanoSrcMono : MonoBehaviour
	{
		[Header("资源的可见名称")]
		public string srcName;
		[Header("资源的简介,文字、txt文本地址或intro文件地址")]
		public string intro;
		[Header("标记启动时是否显示简介")]
		public bool showIntroAtStart;
		[Header("通用任务资源根物体和外部地址，commonMissionSrcObj和commonMissionSrcUrl取一个配置即可")]
		public GameObject commonMissionSrcObj;
		public string commonMissionSrcUrl;
		[Header("背景音乐地址")]
		public string bgAudioUrl;
		[Header("主全景节点,不指定则使用第一个节点")]
		internal PanoNode mainPanoNode;
		/// <summary>
		/// When left empty, conversion picks the first node of the first group.
		/// </summary>
		public PanoNodeMono mainPanoNodeMono;
		internal List<PanoGroupMono> panoGroups;
		[Header("节点资源整体的导航地图")]
		public PanoMapMono panoMap;

		internal string srcUrl = "";
		internal int curActiveGroupNum = -1;

		/// <summary>
		/// Only in the editor and on a root object, this starts a heartbeat check through
		/// EditorAuthCheck. Either failure callback logs the message, stops play mode and shows an
		/// error dialog.
		/// </summary>
		private void Awake()
		{
			if (Application.isEditor && transform.parent == null)
			{
				Debug.Log("ImageSpace资源运行检测编辑插件权限");
				EditorAuthCheck.EditorHeartBeat(this, "cuso", () => {
					Debug.Log("ImageSpace授权用户正常使用");
				}, (str) =>
				{
					Debug.LogError(str);
					EditorApplication.isPlaying = false;
					EditorUtility.DisplayDialog("错误", "授权检测失败: " + str, "确定");
				}, (str) =>
				{
					Debug.LogError(str);
					EditorApplication.isPlaying = false;
					EditorUtility.DisplayDialog("错误", "授权检测失败: " + str, "确定");
				});
			}
			else
			{
				Debug.Log("非编辑器中或资源非根物体，无需做ImageSpace编辑插件心跳检测");
			}
		}
	}
}
