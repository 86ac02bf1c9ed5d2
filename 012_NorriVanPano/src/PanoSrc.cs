/*
 * Serializable data model of a panorama file: a root holding groups of nodes, optional maps whose
 * points name target nodes, and hotspots that either fire events or jump to other nodes. Nodes are
 * referenced across the model by string IDs. Fields marked NonSerialized hold runtime-only state
 * that never reaches the file. Lists start empty, so models built in code can be filled at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorriVan.Pano
{
	/// <summary>
	/// 全景资源（.pano 文件的 JSON 根对象），与 PanoSrcMono 同形；枚举以数字存储
	/// </summary>
	[Serializable]
	public class PanoSrc
	{
		public string name;
		public string intro;
		public bool showIntroAtStart;
		public string commonMissionSrcUrl;
		public string bgAudioUrl;
		public string mainPanoNodeID;
		public List<PanoGroup> panoGroups = new List<PanoGroup>();
		public PanoMap panoMap;
		/// <summary>场景中编辑的通用任务资源根物体（不写入 .pano）</summary>
		[NonSerialized]
		public GameObject commonMissionSrcObj;
		[NonSerialized]
		internal PanoNode mainPanoNode;
		/// <summary>-1 表示没有激活的组</summary>
		[NonSerialized]
		internal int curActiveGroupNum = -1;
		/// <summary>
		/// Address of the file, set through SetSrcUrl.
		/// </summary>
		internal string srcUrl = "";

		internal void SetSrcUrl(string _srcUrl)
		{
			srcUrl = _srcUrl;
		}
	}

	/// <summary>
	/// 全景节点组
	/// </summary>
	[Serializable]
	public class PanoGroup
	{
		public string name;
		public string intro;
		public string bgAudioUrl;
		public List<PanoNode> panoNodes = new List<PanoNode>();
		/// <summary>
		/// A group can carry its own map in addition to the root's panoMap.
		/// </summary>
		public PanoMap panoMap;
		[NonSerialized]
		internal bool folded;
	}

	/// <summary>
	/// 全景节点：一张全景图、一段全景视频或一路直播
	/// </summary>
	[Serializable]
	public class PanoNode
	{
		/// <summary>层级中各级兄弟序号连成的编号，如 "0-2-1"</summary>
		public string id;
		public string name;
		public string intro;
		public string url;
		public string thumbnail;
		public string bgAudioUrl;
		public float viewRotOffsetY;
		public float viewrotOffsetX;
		/// <summary>
		/// Hotspots on this node: ExtActor entries fire events, and ExtPanoNode entries jump to the
		/// node named by targetNodeID.
		/// </summary>
		public List<ExtActor> extActors = new List<ExtActor>();
		public List<ExtPanoNode> extPanoNodes = new List<ExtPanoNode>();
		[NonSerialized]
		internal PanoMediaType mediaType;
		[NonSerialized]
		internal RectTransform uiRectTran;
	}

	/// <summary>
	/// 导航地图
	/// </summary>
	[Serializable]
	public class PanoMap
	{
		public string name;
		public string mapImageUrl;
		public List<PanoMapPoint> panoMapPoints = new List<PanoMapPoint>();
	}

	/// <summary>
	/// 地图上前往节点的热点
	/// </summary>
	[Serializable]
	public class PanoMapPoint
	{
		public string name;
		/// <summary>
		/// A point names its node by ID in the file; targetNode holds a PanoNode object and is not
		/// saved.
		/// </summary>
		public string targetNodeID;
		public float posX;
		public float posY;
		public float rot;
		[NonSerialized]
		internal PanoNode targetNode;
	}

	/// <summary>
	/// 触发扩展事件的交互体（热点）
	/// </summary>
	[Serializable]
	public class ExtActor
	{
		public bool billboard;
		public string actorName;
		public float rotOffsetX;
		public float rotOffsetY;
		/// <summary>
		/// Unlike the lists elsewhere, this array has no initializer, so an ExtActor made in code
		/// starts with it null.
		/// </summary>
		public PanoExtEvent[] targetEvents;
	}

	/// <summary>
	/// 前往另一全景节点的热点
	/// </summary>
	[Serializable]
	public class ExtPanoNode
	{
		public float rotOffsetX;
		public float rotOffsetY;
		public string targetNodeID;
	}

	/// <summary>
	/// 热点触发的扩展事件
	/// </summary>
	[Serializable]
	public class PanoExtEvent
	{
		public PanoExtEventType eventType;
		public string eventPara;
	}
}
