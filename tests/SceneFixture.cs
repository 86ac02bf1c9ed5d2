// 测试辅助：每个测试用全新的引擎状态与临时数据目录，通过播放器的同一段代码搭建启动场景
using System;
using System.IO;
using NorriVanPlayer;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorriVan.Tests
{
    public abstract class SceneTest : IDisposable
    {
        protected readonly string persistentDir;

        protected SceneTest()
        {
            Engine.Reset();
            DG.Tweening.DOTween.Clear();
            persistentDir = Path.Combine(Path.GetTempPath(), "norrivan-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(persistentDir);
            StartScene.Build(persistentDir);
            Engine.Step();
        }

        public void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(persistentDir, true); } catch (IOException) { }
        }

        protected static GameObject Find(string path) => PlayerCommands.FindByPath(path);

        /// <summary>Clicks a UI object as the player's click command does, then runs a frame.</summary>
        protected static void Press(GameObject go)
        {
            UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(go, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            Engine.Step();
        }

        /// <summary>Mouse to the screen point, press and release the left button, a frame each.</summary>
        protected static void ClickScreen(Vector3 screen)
        {
            Input.SetMousePosition(screen); Engine.Step();
            Input.PressMouse(0); Engine.Step();
            Input.ReleaseMouse(0); Engine.Step();
        }

        /// <summary>Runs frames (requests run on other threads) until the condition holds, at most 20 s.</summary>
        protected static void Until(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Engine.Step();
                System.Threading.Thread.Sleep(2);
            }
        }
    }
}
