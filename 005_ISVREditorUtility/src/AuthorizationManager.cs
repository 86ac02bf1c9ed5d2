/*
 * Holds the editor plugin's authorization state. Because of InitializeOnLoad, the static
 * constructor runs whenever the editor loads scripts and calls ReConnect. ReConnect asks
 * AuthorizationNetwork for an answer, replaces authorInfo with whatever arrives and logs the
 * outcome.
 */
using System;
using UnityEditor;
using UnityEngine;
namespace ISVREditor_Utility
{
    /// <summary>
    /// 编辑插件的授权信息：是否授权，以及各编辑模块是否验证通过（下标 N-1 对应 SourceType N：Struct…KMap）
    /// </summary>
    [Serializable]
    public class AuthorInfo
    {
        public bool Authorized;
        public bool[] VerifiedModules = new bool[7];
    }

    /// <summary>
    /// 编辑插件的授权管理：编辑器加载脚本时向授权主机申请授权，结果保存在 authorInfo；
    /// 关于窗口的“连接获得授权”按钮重新申请。未获授权时各编辑模式都不可用
    /// </summary>
    [InitializeOnLoad]
    public static class AuthorizationManager
    {
        /// <summary>
        /// 授权主机的最近一次回答；回答到达前为未授权
        /// </summary>
        public static AuthorInfo authorInfo = new AuthorInfo();

        static AuthorizationManager()
        {
            ReConnect();
        }

        /// <summary>
        /// 向授权主机（AuthorizationNetwork.serverIP）重新申请授权；未获授权时显示原因
        /// </summary>
        public static void ReConnect()
        {
            AuthorizationNetwork.RequestAuthorInfo((info, reason) =>
            {
                // The callback always receives a non-null AuthorInfo, so a failed request resets
                // authorInfo to unauthorized instead of keeping an earlier grant.
                authorInfo = info;
                if (info.Authorized) Debug.Log("ImageSpace编辑插件已授权");
                else Debug.LogWarning("ImageSpace编辑插件未授权：" + reason);
            });
        }
    }
}
