// 编辑器类测试的场景：播放器以 --editor 运行时的状态（Application.isEditor、一律拒绝的授权服务器替身，
// 授权主机与心跳地址这两项设置指向它），再经由播放器的代码搭建启动场景
using System;
using System.Collections.Generic;
using System.Threading;
using GeneralBehaviour;
using ISVREditor_Utility;
using StandIn;
using UnityEngine;
using Xunit;

namespace NorriVan.Tests.Editor
{
    public abstract class EditorTest : SceneTest, IDisposable
    {
        // 字段初始化先于基类构造函数（搭建启动场景）执行，场景的 Awake 即在编辑器中
        protected readonly LicenceServer licence = StartEditor();
        /// <summary>
        /// Holds the message text of every Unity log received while subscribed.
        /// </summary>
        protected readonly List<string> logs = new List<string>();
        private readonly string heartbeatUrl = EditorAuthCheck.authServerUrl;

        private static LicenceServer StartEditor()
        {
            Engine.isEditor = true;
            LicenceServer server = LicenceServer.Start();
            AuthorizationNetwork.serverPort = server.port;
            EditorAuthCheck.authServerUrl = "http://127.0.0.1:" + server.port + "/editorauth/heartbeat";
            return server;
        }

        protected EditorTest()
        {
            // The constructor body runs after the base constructor has built the scene, so logs
            // written during setup are not collected.
            Application.logMessageReceived += OnLog;
        }

        private void OnLog(string condition, string stackTrace, LogType type) => logs.Add(condition);

        /// <summary>Requests the licence server has answered, by path.</summary>
        protected int Asked(string path)
        {
            // The list is counted under a lock on itself so the count does not race with requests
            // being added.
            lock (licence.received) return licence.received.FindAll(r => r.path == path).Count;
        }


        public new void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            EditorAuthCheck.authServerUrl = heartbeatUrl;
            AuthorizationNetwork.serverPort = 9810;
            licence.Dispose();
            base.Dispose();
            Engine.isEditor = false;
        }
    }
}
