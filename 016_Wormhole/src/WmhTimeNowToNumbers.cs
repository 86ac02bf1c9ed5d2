/*
 * Sends the current local time's hour, minute and second to UnityEvents, both as ints and as
 * floats. StartTransData marks the wormhole as having result data, either when called or at
 * Initialize if startAtBeginning is set. The base class then calls OnUpdateDrivingEvent, which
 * reads DateTime.Now and drives every assigned event. Each Drive call writes the shared
 * transferring flag, so the last assigned event decides its value.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// 从持续的时间解析输出智能体阈值
    /// </summary>
    public class WmhTimeNowToNumbers : WormHoleBase
    {
        [Header("标记是否在开始的时候就直接启动，不勾选的话就配置StartTransData进行交互启动")]
        public bool startAtBeginning;

        [Header("【方法参数必须是int值】小时数字驱动的事件")]
        public UnityEvent drivingEventByHour;

        [Header("【方法参数必须是int值】分钟数字驱动的事件")]
        public UnityEvent drivingEventByMinute;

        [Header("【方法参数必须是int值】秒数字驱动的事件")]
        public UnityEvent drivingEventBySecond;
        
        [Header("【方法参数必须是float值】小时数字驱动的float类事件")]
        //注意此处处理参数是float
        public UnityEvent drivingEventByHourFloat;

        [Header("【方法参数必须是float值】分钟数字驱动的float类事件")] //注意此处处理参数是float
        public UnityEvent drivingEventByMinuteFloat;

        [Header("【方法参数必须是float值】秒数字驱动的float类事件")] //注意此处处理参数是float
        public UnityEvent drivingEventBySecondFloat;

        public override void Initialize()
        {
            base.Initialize();
            if (startAtBeginning)
            {
                // Starts right away at initialization instead of waiting for an external call to
                // StartTransData.
                StartTransData();
            }
        }

        //当意图驱动虫洞启动数据传输
        public void StartTransData()
        {
            OnStartTransData();
            // Setting this flag is what lets the base class begin driving events through
            // OnUpdateDrivingEvent.
            haveResultData = true;
        }

        protected override void OnUpdateDrivingEvent()
        {
            base.OnUpdateDrivingEvent();
            if (drivingEventByHour != null)
            {
                // Values range 0–23 for hours and 0–59 for minutes and seconds, taken from the
                // device's local clock.
                DriveEventWithInt(drivingEventByHour, DateTime.Now.Hour, out transferring);
            }

            if (drivingEventByMinute != null)
            {
                DriveEventWithInt(drivingEventByMinute, DateTime.Now.Minute, out transferring);
            }

            if (drivingEventBySecond != null)
            {
                DriveEventWithInt(drivingEventBySecond, DateTime.Now.Second, out transferring);
            }

            
            if (drivingEventByHourFloat != null)
            {
                // The float events receive the same whole numbers. For example, 14:05:09 gives
                // 14f, 5f and 9f, with no fractional part.
                DriveEventWithFloat(drivingEventByHourFloat, DateTime.Now.Hour, out transferring);
            }

            if (drivingEventByMinuteFloat != null)
            {
                DriveEventWithFloat(drivingEventByMinuteFloat, DateTime.Now.Minute, out transferring);
            }

            if (drivingEventBySecondFloat != null)
            {
                DriveEventWithFloat(drivingEventBySecondFloat, DateTime.Now.Second, out transferring);
            }
        }
    }
}
