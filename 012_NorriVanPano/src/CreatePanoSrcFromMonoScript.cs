/*
 * Converts a scene hierarchy rooted at a PanoSrcMono into a plain PanoSrc data tree. A first pass
 * walks the hierarchy and writes what it finds back into the mono components' lists and fields, so
 * calling it changes the source components. This covers groups, nodes, extension nodes, actors,
 * maps and a default main node. A second pass reads only those lists and builds PanoGroup,
 * PanoNode, ExtActor, ExtPanoNode and PanoMap objects from them. Every reference to a node is
 * stored as the string from GetObjID, so the links hold only while the hierarchy order stays
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace NorriVan.Pano
{
	/// <summary>
	/// 转换工具
	/// </summary>
	public class CreatePanoSrcFromMonoScript
	{
		/// <summary>
		/// Builds an ID from the sibling indices on the path from the root down to the object,
		/// joined by "-". The root's own index is left out because it has no parent. For root, then
		/// its third child, then that child's first child, the result is "2-0"; a root object gives
		/// an empty string. Reordering or inserting siblings changes the IDs of everything below
		/// them.
		/// </summary>
		static string GetObjID(GameObject obj)
		{
			Transform theTrans = obj.transform;
			List<int> indexList = new List<int>();
			for (; theTrans != null; theTrans = theTrans.parent)
			{
				if (theTrans.parent != null)
				{
					int index = theTrans.GetSiblingIndex();
					indexList.Insert(0, index);
				}	
			}

			return String.Join("-", indexList);
		}
		
		/// <summary>
		/// Logs and returns null when the object carries no PanoSrcMono.
		/// </summary>
		public static PanoSrc ParsePanoSrcMonoToPanoSrc(GameObject sourcePanoSrcMonoObj)
		{
			PanoSrcMono sourcePanoSrcMono = sourcePanoSrcMonoObj.GetComponent<PanoSrcMono>();
			if (sourcePanoSrcMono == null)
			{
				Debug.LogError("sourcePanoSrcMono为空");
				return null;
			}
			
			PanoSrc panoSrc = new PanoSrc();
			// GetComponentsInChildren covers the object itself and every active descendant at any
			// depth, in depth-first order. A group nested inside another group is therefore listed
			// as a group too, and its nodes also appear in the outer group's node list.
			PanoGroupMono[] panoGroupMonoArr = sourcePanoSrcMonoObj.GetComponentsInChildren<PanoGroupMono>();
			if (panoGroupMonoArr != null && panoGroupMonoArr.Length > 0)
			{
				// The lists are replaced rather than appended to, so converting again does not
				// duplicate entries.
				sourcePanoSrcMono.panoGroups = new List<PanoGroupMono>();
				for (int i = 0; i < panoGroupMonoArr.Length; i++)
				{
					PanoNodeMono[] panoNodeMonoArr =
						panoGroupMonoArr[i].GetComponentsInChildren<PanoNodeMono>();
					if (panoNodeMonoArr != null && panoNodeMonoArr.Length > 0)
					{
						panoGroupMonoArr[i].panoNodes = new List<PanoNodeMono>();
						for (int m = 0; m < panoNodeMonoArr.Length; m++)
						{
							PanoNodeMono panoNodeMono = panoNodeMonoArr[m];
							// Extension nodes and actors are likewise gathered from the node and
							// all of its active descendants.
							PanoExtPanoNodeMono[] panoExtPanoNodeMonoArr =
								panoNodeMono.GetComponentsInChildren<PanoExtPanoNodeMono>();
							if (panoExtPanoNodeMonoArr != null && panoExtPanoNodeMonoArr.Length > 0)
							{
								panoNodeMono.extPanoNodes = new List<PanoExtPanoNodeMono>();
								for (int j = 0; j < panoExtPanoNodeMonoArr.Length; j++)
								{
									panoNodeMono.extPanoNodes.Add(panoExtPanoNodeMonoArr[j]);
								}
							}
							PanoExtActorMono[] panoExtActorMonoArr =
								panoNodeMono.GetComponentsInChildren<PanoExtActorMono>();
							if (panoExtActorMonoArr != null && panoExtActorMonoArr.Length > 0)
							{
								panoNodeMono.extActors = new List<PanoExtActorMono>();
								for (int j = 0; j < panoExtActorMonoArr.Length; j++)
								{
									panoNodeMono.extActors.Add(panoExtActorMonoArr[j]);
								}
							}
							panoGroupMonoArr[i].panoNodes.Add(panoNodeMonoArr[m]);
						}
					}
					//找到地图
					PanoMapMono panoMapInChild = panoGroupMonoArr[i].GetComponentInChildren<PanoMapMono>();
					if (panoMapInChild != null)
					{
						panoGroupMonoArr[i].panoMap = panoMapInChild;
					}
					sourcePanoSrcMono.panoGroups.Add(panoGroupMonoArr[i]);
				}	
			}
			//找到地图
			for (int i = 0; i < sourcePanoSrcMonoObj.transform.childCount; i++)
			{
				PanoMapMono panoMapMono = sourcePanoSrcMonoObj.transform.GetChild(i).GetComponent<PanoMapMono>();
				if (panoMapMono != null)
				{
					sourcePanoSrcMono.panoMap = panoMapMono;
				}
			}
			//寻找主节点
			if (sourcePanoSrcMono.mainPanoNodeMono == null)
			{
				if (sourcePanoSrcMono.panoGroups != null && sourcePanoSrcMono.panoGroups.Count > 0)
				{
					if (sourcePanoSrcMono.panoGroups[0].panoNodes != null && sourcePanoSrcMono.panoGroups[0].panoNodes.Count > 0)
					{
						sourcePanoSrcMono.mainPanoNodeMono = sourcePanoSrcMono.panoGroups[0].panoNodes[0];
					}
				}
			}
			
			//本体信息
			panoSrc.name = sourcePanoSrcMono.srcName;
			panoSrc.intro = sourcePanoSrcMono.intro;
			panoSrc.showIntroAtStart = sourcePanoSrcMono.showIntroAtStart;
			if (sourcePanoSrcMono.commonMissionSrcObj != null)
			{
				panoSrc.commonMissionSrcObj = sourcePanoSrcMono.commonMissionSrcObj;
				// Derived from the lowercased object name: an object named "Tour" gives
				// "tour[cms]/Windows/tour.cms". The mono's own commonMissionSrcUrl field is not
				// read here.
				panoSrc.commonMissionSrcUrl =
					sourcePanoSrcMono.commonMissionSrcObj.name.ToLower() + "[cms]/Windows/" +
					sourcePanoSrcMono.commonMissionSrcObj.name.ToLower() + ".cms";	
			}
			panoSrc.bgAudioUrl = sourcePanoSrcMono.bgAudioUrl;
			if (sourcePanoSrcMono.mainPanoNodeMono != null)
			{
				panoSrc.mainPanoNodeID = GetObjID(sourcePanoSrcMono.mainPanoNodeMono.gameObject);
			}
			//节点组信息
			panoSrc.panoGroups = new List<PanoGroup>();
			if (sourcePanoSrcMono.panoGroups != null)
			{
				for (int i = 0; i < sourcePanoSrcMono.panoGroups.Count; i++)
				{
					PanoGroupMono panoGroupMono = sourcePanoSrcMono.panoGroups[i];
					PanoGroup panoGroup = new PanoGroup();
					panoGroup.name = panoGroupMono.groupName;
					panoGroup.intro = panoGroupMono.intro;
					panoGroup.bgAudioUrl = panoGroupMono.bgAudioUrl;
					panoGroup.panoNodes = new List<PanoNode>();
					if (panoGroupMono.panoNodes != null)
					{
						for (int j = 0; j < panoGroupMono.panoNodes.Count; j++)
						{
							PanoNodeMono panoNodeMono = panoGroupMono.panoNodes[j];
							PanoNode panoNode = new PanoNode();
							panoNode.id = GetObjID(panoNodeMono.gameObject);
							panoNode.name = panoNodeMono.nodeName;
							panoNode.intro = panoNodeMono.intro;
							panoNode.url = panoNodeMono.url;
							// A thumbnail is only set when the node has a url. An empty thumbnail
							// defaults to thumbnail.png in the url's folder, so "pano/a/img.jpg"
							// gives "pano/a/thumbnail.png", joined with the platform's path
							// separator.
							if (!string.IsNullOrEmpty(panoNodeMono.url))
							{
								if (string.IsNullOrEmpty(panoNodeMono.thumbnail))
								{
									var url = Path.GetDirectoryName(panoNodeMono.url);
									panoNode.thumbnail = Path.Combine(url, "thumbnail.png");
								}
								else
								{
									panoNode.thumbnail = panoNodeMono.thumbnail;	
								}
							}
							panoNode.bgAudioUrl = panoNodeMono.bgAudioUrl;
							// Taken from the node's local rotation; Unity reports euler angles in
							// the 0 to 360 range, so a tilt of -10 reads as 350.
							panoNode.viewRotOffsetY = panoNodeMono.transform.localEulerAngles.y;
							panoNode.viewrotOffsetX = panoNodeMono.transform.localEulerAngles.x;
							//扩展交互体信息处理
							panoNode.extActors = new List<ExtActor>();
							if (panoNodeMono.extActors != null)
							{
								for (int k = 0; k < panoNodeMono.extActors.Count; k++)
								{
									PanoExtActorMono extActorMono = panoNodeMono.extActors[k];
									ExtActor extActor = new ExtActor();
									// Every converted actor is marked as billboard; the mono has
									// no field for it.
									extActor.billboard = true;
									extActor.actorName = extActorMono.actorName;
									// The yaw is taken from the local position's x and z with Atan2, so
									// the quadrant is kept, and converted to degrees (Mathf.Rad2Deg,
									// 180/π). For example, x=1, z=1 gives 45 and x=0, z=-1 gives 180.
									extActor.rotOffsetY = Mathf.Atan2(extActorMono.transform.localPosition.x, extActorMono.transform.localPosition.z) * Mathf.Rad2Deg;
									// The pitch is the elevation over the horizontal distance, negated
									// because a positive euler x turns the view down.
									extActor.rotOffsetX = -Mathf.Atan2(extActorMono.transform.localPosition.y, new Vector2(extActorMono.transform.localPosition.x, extActorMono.transform.localPosition.z).magnitude) * Mathf.Rad2Deg;
									extActor.targetEvents = extActorMono.targetEvents;
									panoNode.extActors.Add(extActor);
								}
							}
							//扩展节点信息处理
							panoNode.extPanoNodes = new List<ExtPanoNode>();
							if (panoNodeMono.extPanoNodes != null)
							{
								for (int k = 0; k < panoNodeMono.extPanoNodes.Count; k++)
								{
									PanoExtPanoNodeMono extPanoNodeMono = panoNodeMono.extPanoNodes[k];
									ExtPanoNode extPanoNode = new ExtPanoNode();
									// Same direction formula as for actors: the marker's local
									// position relative to the node gives yaw and pitch. Its
									// distance from the node does not change the result.
									extPanoNode.rotOffsetY = Mathf.Atan2(extPanoNodeMono.transform.localPosition.x, extPanoNodeMono.transform.localPosition.z) * Mathf.Rad2Deg;
									extPanoNode.rotOffsetX = -Mathf.Atan2(extPanoNodeMono.transform.localPosition.y, new Vector2(extPanoNodeMono.transform.localPosition.x, extPanoNodeMono.transform.localPosition.z).magnitude) * Mathf.Rad2Deg;
									if (extPanoNodeMono.targetNodeMono != null)
									{
										// Left at its default when no target node is assigned.
										extPanoNode.targetNodeID = GetObjID(extPanoNodeMono.targetNodeMono.gameObject);	
									}
									panoNode.extPanoNodes.Add(extPanoNode);	
								}
							}
							panoGroup.panoNodes.Add(panoNode);
						}
					}
					panoSrc.panoGroups.Add(panoGroup);
					//寻找地图
					if (panoGroupMono.panoMap == null)
					{
						panoGroupMono.panoMap = panoGroupMono.gameObject.GetComponentInChildren<PanoMapMono>();
					}

					//生成节点组的导航地图
					if (panoGroupMono.panoMap != null)
					{
						PanoMapMono panoMapMono = panoGroupMono.panoMap;
						PanoMap panoMap = new PanoMap();
						panoMap.name = panoMapMono.mapName;
						panoMap.mapImageUrl = panoMapMono.mapImageUrl;
						panoMap.panoMapPoints = new List<PanoMapPoint>();
						// Points come from the map object and all its active descendants. The
						// local x and y become the point's map coordinates and the local z
						// rotation becomes its rotation.
						PanoMapPointMono[] panoMapPointMonoArr = panoMapMono.GetComponentsInChildren<PanoMapPointMono>();
						foreach (var panoMapPointMono in panoMapPointMonoArr)
						{
							PanoMapPoint point = new PanoMapPoint();
							point.name = panoMapPointMono.mapPointName;
							if (panoMapPointMono.targetNodeMono != null)
							{
								point.targetNodeID =
									GetObjID(panoMapPointMono.targetNodeMono.gameObject);
							}
							point.posX = panoMapPointMono.transform.localPosition.x;
							point.posY = panoMapPointMono.transform.localPosition.y;
							point.rot = panoMapPointMono.transform.localEulerAngles.z;
							panoMap.panoMapPoints.Add(point);
						}
						panoGroup.panoMap = panoMap;
					}
				}
			}

			//生成资源的导航地图
			if (sourcePanoSrcMono.panoMap == null)
			{
				// Reached only when no map was assigned and none sits on a direct child of the
				// root, so this loop normally finds nothing. When it does find one, it stops at
				// the first match.
				for (int i = 0; i < sourcePanoSrcMono.transform.childCount; i++)
				{
					if (sourcePanoSrcMono.transform.GetChild(i).GetComponent<PanoMapMono>())
					{
						sourcePanoSrcMono.panoMap = sourcePanoSrcMono.transform.GetChild(i).GetComponent<PanoMapMono>();
						break;
					}
				}	
			}

			//生成地图
			if (sourcePanoSrcMono.panoMap != null)
			{
				// The source-wide map is built the same way as a group map; without one,
				// panoSrc.panoMap keeps its default.
				PanoMapMono panoMapMono = sourcePanoSrcMono.panoMap;
				PanoMap panoMap = new PanoMap();
				panoMap.name = panoMapMono.mapName;
				panoMap.mapImageUrl = panoMapMono.mapImageUrl;
				panoMap.panoMapPoints = new List<PanoMapPoint>();
				PanoMapPointMono[] panoMapPointMonoArr = panoMapMono.GetComponentsInChildren<PanoMapPointMono>();
				foreach (var panoMapPointMono in panoMapPointMonoArr)
				{
					PanoMapPoint point = new PanoMapPoint();
					point.name = panoMapPointMono.mapPointName;
					if (panoMapPointMono.targetNodeMono != null)
					{
						point.targetNodeID =
							GetObjID(panoMapPointMono.targetNodeMono.gameObject);
					}
					point.posX = panoMapPointMono.transform.localPosition.x;
					point.posY = panoMapPointMono.transform.localPosition.y;
					point.rot = panoMapPointMono.transform.localEulerAngles.z;
					panoMap.panoMapPoints.Add(point);
				}
				panoSrc.panoMap = panoMap;
			}

			return panoSrc;
		}
	}
}
