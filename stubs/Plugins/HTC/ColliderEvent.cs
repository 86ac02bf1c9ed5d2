// 替身：HTC VIU 的碰撞体事件数据类与 Vive 命名空间（stand-in for HTC.UnityPlugin.ColliderEvent event data and namespace HTC.UnityPlugin.Vive）
using UnityEngine;
using UnityEngine.EventSystems;

namespace HTC.UnityPlugin.ColliderEvent
{
    /// <summary>Event data sent by a collider event caster (the caster interface itself lives in the project).</summary>
    public class ColliderEventData : BaseEventData
    {
        /// <summary>The component that sends the event.</summary>
        public MonoBehaviour casterBehaviour { get; private set; }

        public ColliderEventData(MonoBehaviour caster) : base(EventSystem.current) { casterBehaviour = caster; }
    }

    public class ColliderHoverEventData : ColliderEventData
    {
        public ColliderHoverEventData(MonoBehaviour caster) : base(caster) { }
    }

    public class ColliderButtonEventData : ColliderEventData
    {
        public enum InputButton { None = -1, Trigger, PadOrStick, GripOrHandTrigger, FunctionKey }

        public InputButton button;
        public bool isPressed;

        public ColliderButtonEventData(MonoBehaviour caster, InputButton button = InputButton.Trigger) : base(caster) { this.button = button; }

        public virtual bool GetPress() => isPressed;
    }

    public class ColliderAxisEventData : ColliderEventData
    {
        /// <summary>Current axis value and its change since the last event.</summary>
        public Vector4 v4, delta;

        public ColliderAxisEventData(MonoBehaviour caster) : base(caster) { }
    }
}

namespace HTC.UnityPlugin.Vive
{
    /// <summary>Keeps the namespace present for `using HTC.UnityPlugin.Vive;`.</summary>
    internal static class ViveNamespace { }
}
