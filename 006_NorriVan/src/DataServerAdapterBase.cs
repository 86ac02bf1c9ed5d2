using System;
using UnityEngine;
using System.Xml;

using NorriVan;

namespace NorriVan
{
	[Serializable]
	public class RegSourceInfo
	{
		public string id ;
		public string path ;
		public string name ;
		public int finishCount ;
		public int sumScore ;
		public int visitorCount ;
		public string serverID ;
		public string appID ;
		public string secret ;
	}
	
	
	/// <summary>
	/// 连接 外部数据服务器的 适配器
	/// </summary>
	public abstract class DataServerAdapterBase : MonoBehaviour {
		//记录是否登录了数据服务器
		public bool haveLogined = false;

		//关于Unity加载等情况的 数据服务器 初始化，包含登录数据服务器，不需要登录外部服务器的不写任何实体
		public abstract void InitializeDataServerInfo(Action doneAction = null);

		//只能记录 本地的 XmlNode
		public virtual void RecordSrcInfo(RegSourceInfo sii) {
		}

		//更新远程数据库时，先登录后 获取 远程服务器 的 所有 资源次数等信息
		public virtual void LoginExtDataServer(){
		}
		
		//更新远程数据库时，先登录后 获取 远程服务器 的 所有 资源次数等信息
		public virtual void GetSrcInfoForExtDataServer(GameObject _srcObj, XmlNodeList _srcInfosListForExtDataServer){
		}
	}

	/// <summary>
	/// iLabx访问令牌
	/// </summary>
	[Serializable]
	public class ILabxAccessInfo {
		/// <summary>
		/// Field names match the token response keys, so JSON deserialised into this class fills
		/// them by name.
		/// </summary>
		public string access_token ;
		public string create_time ;
		public string create_time_display ;
		public string expires_time ;
		public string expires_time_display ;
		public string un ;
		public string dis ;
	}
}
