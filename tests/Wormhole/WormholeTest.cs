// 016 数据虫洞测试的场景：启动场景 + 资源服务器替身 + AI 服务替身；虫洞的配置经由 ISetAIAuth 指向本次的 AI 替身端口
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Wormhole;

namespace NorriVan.Tests.Wormhole
{
    /// <summary>Receives what the wormhole events send: each method keeps its values, in order.</summary>
    public class Sink : MonoBehaviour
    {
        public readonly List<string> texts = new List<string>();
        public readonly List<float> numbers = new List<float>();
        public readonly List<int> ints = new List<int>();
        public readonly List<AudioClip> clips = new List<AudioClip>();
        public int calls;
        void Text(string s) => texts.Add(s);
        void Number(float f) => numbers.Add(f);
        void Whole(int i) => ints.Add(i);
        void Clip(AudioClip c) => clips.Add(c);
        void Call() => calls++;
    }

    public abstract class WormholeTest : Server.ServerTest, IDisposable
    {
        protected readonly AIServer ai = AIServer.Start();

        /// <summary>An event wired (as in the Inspector) to a method of the target.</summary>
        protected static UnityEvent To(UnityEngine.Object target, string method)
        {
            var e = new UnityEvent();
            e.AddPersistentListener(target, method, null);
            return e;
        }

        protected static Sink NewSink(string name = "Sink") => new GameObject(name).AddComponent<Sink>();

        /// <summary>A node on its own object, set up before its Start and pointed at this test's AI stand-in after it.</summary>
        protected T Node<T>(string servicePath, Action<T> setUp = null) where T : Component
        {
            T node = new GameObject(typeof(T).Name).AddComponent<T>();
            setUp?.Invoke(node);
            Engine.Step();
            if (servicePath != null) ((ISetAIAuth)node).SetAuthInfo(ai.Config(servicePath));
            return node;
        }

        public new void Dispose()
        {
            ai.Dispose();
            base.Dispose();
        }
    }
}
