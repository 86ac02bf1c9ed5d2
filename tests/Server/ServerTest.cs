// 服务器类测试的场景：资源/数据服务器替身在临时目录上运行，设置文件指向 127.0.0.1，再经由播放器的代码搭建启动场景
using System;
using System.IO;
using System.Threading;
using NorriVanPlayer;
using StandIn;
using Xunit;

namespace NorriVan.Tests.Server
{
    /// <summary>
    /// Base for tests that need the data server. The constructor starts it over servedDir inside
    /// persistentDir, and Dispose stops it before the base cleanup.
    /// </summary>
    public abstract class ServerTest : SceneTest, IDisposable
    {
        protected readonly string servedDir;
        protected readonly DataServer server;

        protected ServerTest()
        {
            servedDir = Path.Combine(persistentDir, "served");
            Directory.CreateDirectory(servedDir);
            server = DataServer.Start(servedDir);
            // An empty root element gives settings that point at ServerList.lib a valid, empty
            // list to read.
            File.WriteAllText(Path.Combine(servedDir, "ServerList.lib"), "<root/>");
        }

        /// <summary>The shipped settings with extra nodes (server roots, …) put in before &lt;/Root&gt;.</summary>
        protected string Settings(string extraNodes)
        {
            // Reads the shipped settings and removes the empty static and request URL root
            // elements. It then puts a ServerList node pointing at the local server's
            // ServerList.lib, followed by extraNodes, in front of the closing Root tag.
            string cff = File.ReadAllText(Path.Combine(StartScene.DataPath, "StreamingAssets", "SystemSetting", "SystemSetting.cff"));
            cff = cff.Replace("<ServerStaticUrlRoot></ServerStaticUrlRoot>", "").Replace("<ServerRequestUrlRoot></ServerRequestUrlRoot>", "");
            return cff.Replace("</Root>", "<ServerList>" + server.url + "ServerList.lib</ServerList>" + extraNodes + "</Root>");
        }

        /// <summary>Starts the scene again with these settings in persistentDataPath, as a second start would.</summary>
        protected void Restart(string settingsXml)
        {
            // The engine is reset before the settings files are written, so the scene built
            // afterwards reads only these new files.
            Engine.Reset();
            string dir = Path.Combine(persistentDir, "SystemSetting");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "SystemSetting.cff"), settingsXml);
            // An empty course catalog is written next to the settings so the restarted scene has
            // one to load.
            File.WriteAllText(Path.Combine(dir, "CourseCatalog.lib"), "<Root/>");
            StartScene.Build(persistentDir);
            Until(() => SystemSetting.systemSettingLoaded);
        }


        /// <summary>
        /// Because the class lists IDisposable again, calls through the interface reach this
        /// method. It stops the server first and then runs the base cleanup.
        /// </summary>
        public new void Dispose()
        {
            server.Dispose();
            base.Dispose();
        }
    }
}
