// 003/006 的测试辅助：等待读文件与网络的请求完成，重新启动（同一 persistentDataPath）
using System;
using System.IO;
using System.Threading;
using NorriVanPlayer;
using StandIn;

namespace NorriVan.Tests.Core
{
    /// <summary>
    /// Base class for core tests, with a bounded wait for background requests and a restart that
    /// keeps the same persistent folder.
    /// </summary>
    public abstract class CoreTest : SceneTest
    {
        protected string SettingFile => Path.Combine(persistentDir, "SystemSetting", "SystemSetting.cff");

        /// <summary>
        /// 逐帧运行直到条件成立（请求在后台线程完成，每帧稍等）
        /// </summary>
        protected static bool Until(Func<bool> done, int frames = 600)
        {
            // The condition is checked before each step, for at most frames steps. Sleeping 2 ms
            // per step gives background threads time, so 600 frames wait at least 1.2 s. The final
            // check is returned, which is false when time ran out.
            for (int i = 0; i < frames && !done(); i++)
            {
                Engine.Step();
                Thread.Sleep(2);
            }
            return done();
        }

        protected static bool SettingsLoaded() => SystemSetting.systemSettingLoaded && SystemSetting.courseListLoaded;

        /// <summary>
        /// 程序再次启动：新的引擎状态，同一 persistentDataPath
        /// </summary>
        protected void Restart()
        {
            // The engine state is reset and the start scene rebuilt on the same persistentDir, so
            // files written before the restart are read again at the next start.
            Engine.Reset();
            StartScene.Build(persistentDir);
            Engine.Step();
        }
    }
}
