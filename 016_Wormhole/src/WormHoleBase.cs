/*
 * Holds the flags that a transfer moves through. OnStartTransData sets haveDataIn and transferring
 * and clears the result and driven flags. LockIn blocks new input, EndTransData clears only
 * transferring, and Reset returns every flag to false. The Drive helpers report through an out
 * flag whether an event was present.
 */
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// 数据虫洞的基类：Start 时先加载配置（OnLoadConfig）再初始化（Initialize）；有数据传入且有结果时每帧调用
    /// OnUpdateDrivingEvent。虫洞的事件都是无参的 UnityEvent，带数据驱动时按每个持久监听的方法名和数据类型
    /// 找到目标上接收该类型参数的方法，把数据传过去（所以事件说明里写着“方法参数必须是String/float…”）。
    /// </summary>
    public class WormHoleBase : MonoBehaviour
    {
        /// <summary>
        /// Only Reset clears lockIn. StartTransData in the subclasses checks it to refuse a second
        /// transfer while one is running.
        /// </summary>
        protected bool lockIn, haveDataIn, haveResultData, drivenByFirstDatum, drivenByLastDatum, transferring;

        protected virtual void Start()
        {
            OnLoadConfig();
            Initialize();
        }

        protected virtual void OnLoadConfig() { }

        public virtual void Initialize() { }

        protected virtual void Update()
        {
            if (haveDataIn && haveResultData)
            {
                OnUpdateDrivingEvent();
            }
        }

        protected virtual void OnUpdateDrivingEvent() { }

        /// <summary>开始一次转换传输：有数据进入，结果与驱动标记清空</summary>
        protected void OnStartTransData()
        {
            haveDataIn = true;
            transferring = true;
            haveResultData = false;
            drivenByFirstDatum = false;
            drivenByLastDatum = false;
        }

        /// <summary>锁定入口，直到 Reset 放开</summary>
        protected void LockIn()
        {
            lockIn = true;
        }

        public virtual void EndTransData()
        {
            transferring = false;
        }

        public virtual void Reset()
        {
            // Unity also calls a method named Reset on a MonoBehaviour when it is added or reset
            // in the editor, so the same flags are cleared then.
            lockIn = haveDataIn = haveResultData = drivenByFirstDatum = drivenByLastDatum = transferring = false;
        }

        protected void DriveEvent(UnityEvent drivingEvent, out bool driven)
        {
            // Runtime listeners run here because the event itself is invoked. The typed helpers
            // below reach only persistent listeners and never call Invoke.
            driven = drivingEvent != null;
            drivingEvent?.Invoke();
        }

        protected void DriveEventWithString(UnityEvent drivingEvent, string datum, out bool driven) => DriveEventWith(drivingEvent, typeof(string), datum, out driven);
        protected void DriveEventWithFloat(UnityEvent drivingEvent, float datum, out bool driven) => DriveEventWith(drivingEvent, typeof(float), datum, out driven);
        protected void DriveEventWithInt(UnityEvent drivingEvent, int datum, out bool driven) => DriveEventWith(drivingEvent, typeof(int), datum, out driven);
        protected void DriveEventWithAudioClip(UnityEvent drivingEvent, AudioClip datum, out bool driven) => DriveEventWith(drivingEvent, typeof(AudioClip), datum, out driven);

        /// <summary>
        /// 逐个持久监听：目标（组件，或物体上的各组件）上名为该方法、参数为 datumType 的方法收到数据；
        /// 没有监听也算已驱动，事件为空则没有驱动。
        /// </summary>
        void DriveEventWith(UnityEvent drivingEvent, Type datumType, object datum, out bool driven)
        {
            driven = drivingEvent != null;
            if (drivingEvent == null)
            {
                return;
            }
            for (int i = 0, count = drivingEvent.GetPersistentEventCount(); i < count; i++)
            {
                UnityEngine.Object target = drivingEvent.GetPersistentTarget(i);
                if (target == null)
                {
                    continue;
                }
                string methodName = drivingEvent.GetPersistentMethodName(i);
                // A listener aimed at a GameObject is tried on each of its components in
                // GetComponents order. A listener aimed at a component is tried only on that
                // component.
                object[] candidates = target is GameObject go ? go.GetComponents<Component>() : new object[] { target };
                foreach (object candidate in candidates)
                {
                    // The method is found by the listener's method name and a single parameter of
                    // datumType, public or not. The argument set for the listener in the inspector
                    // plays no part.
                    MethodInfo method = candidate.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { datumType }, null);
                    if (method == null)
                    {
                        continue;
                    }
                    try
                    {
                        method.Invoke(candidate, new[] { datum });
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        // Rethrows the method's own exception with its original stack trace
                        // instead of the reflection wrapper.
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    // For each listener, only the first matching component receives the value.
                    break;
                }
            }
        }
    }
}
