// 替身：Unity 的协程与等待指令（stand-in for UnityEngine.Coroutine, YieldInstruction, WaitFor*, CustomYieldInstruction, AsyncOperation）
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;          // what the routine waits for (null = next frame)
        internal int m_waitFrame, m_waitTick;   // frame and loop phase in which it yielded
        internal float m_waitUntil;      // for WaitForSeconds
        internal bool m_done;
        internal List<Coroutine> m_waiters;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) Reset();
                return wait;
            }
        }
        public override void Reset() { m_WaitUntilTime = -1f; }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_isDone;
        float m_progress;
        Action<AsyncOperation> m_completed;

        public bool isDone => m_isDone;
        public float progress => m_isDone ? 1f : m_progress;
        /// <summary>
        /// Priority is stored but never affects the order in which operations finish in this stub,
        /// unlike Unity, where it orders queued async operations.
        /// </summary>
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add { if (m_isDone) Call(value); else m_completed += value; }
            remove { m_completed -= value; }
        }

        // for the stand-in's own operations (web requests, bundles, scene loads …)
        protected internal void SetProgress(float value) { m_progress = value; }
        protected internal void SetDone()
        {
            if (m_isDone) return;
            m_isDone = true;
            m_progress = 1f;
            Action<AsyncOperation> handlers = m_completed;
            m_completed = null;
            if (handlers != null) foreach (Action<AsyncOperation> h in handlers.GetInvocationList()) Call(h);
        }
        void Call(Action<AsyncOperation> h)
        {
            try { h?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}
