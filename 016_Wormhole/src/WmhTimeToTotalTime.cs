/*
 * Reports the seconds elapsed since the transfer started, both as a float and as a truncated int.
 * StartTransData backdates the start time by the last reported value, so starting again resumes
 * the count. Reset zeroes that value, so the next start counts from zero.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    public class WmhTimeToTotalTime : WormHoleBase
    {
        [Header("标记是否在开始的时候就直接启动，不勾选的话就配置StartTransData进行交互启动")]
        public bool startAtBeginning;

        private float startTime;
        private float value;

        [Header("【方法参数必须是float值】秒数字驱动的事件")] //注意此处处理 参数是float
        public UnityEvent drivingEventByTotalFloatSeconds;

        [Header("【方法参数必须是int值】秒数字驱动的事件")]
        public UnityEvent drivingEventByTotalIntSeconds;

        public override void Initialize()
        {
            base.Initialize();
            if (startAtBeginning)
            {
                StartTransData();
            }
        }

        //当意图驱动虫洞启动数据传输
        public void StartTransData()
        {
            OnStartTransData();
            haveResultData = true;
            // Example: if value is 12.5 and Time.time is 100, startTime becomes 87.5, so the next
            // update reports at least 12.5.
            startTime = Time.time - value;
        }

        protected override void OnUpdateDrivingEvent()
        {
            base.OnUpdateDrivingEvent();
            value = Time.time - startTime;
            if (drivingEventByTotalFloatSeconds != null)
            {
                DriveEventWithFloat(drivingEventByTotalFloatSeconds, value, out transferring);
            }

            if (drivingEventByTotalIntSeconds != null)
            {
                // The cast truncates toward zero, so 12.9 seconds is reported as 12.
                DriveEventWithInt(drivingEventByTotalIntSeconds, (int) value, out transferring);
            }
        }

        public override void Reset()
        {
            base.Reset();
            value = 0;
        }
    }
}
