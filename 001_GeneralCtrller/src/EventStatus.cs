/*
 * Pairs the callbacks run when one status is entered and when it is exited; either may be null.
 */
using UnityEngine.Events;

namespace GeneralCtrller
{
    /// <summary>
    /// 一个状态的进入与退出事件，由整型实验数据按编号驱动
    /// </summary>
    [System.Serializable]
    public class EventStatus
    {
        public UnityAction enterStatusEvent;
        public UnityAction exitStatusEvent;
    }
}
