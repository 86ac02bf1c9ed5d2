/*
 * Produces random floats between minValueInclusive and maxValueInclusive. StartTransData draws one
 * value, drives the first-value event once and records the time. OnUpdateDrivingEvent then draws
 * and drives a new value on every call, or once each time interval seconds have passed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace Wormhole
{
    public class WmhRandomFloat : WormHoleBase
    {
        [Header("随机取值的范围最小值，包含该值")]
        public float minValueInclusive;
        [Header("随机取值的范围最大值，包含该值")]
        public float maxValueInclusive = 1;
        public float MinValueInclusive { get => minValueInclusive; set => minValueInclusive = value; }
        public float MaxValueInclusive { get => maxValueInclusive; set => maxValueInclusive = value; }

        float value;

        [Header("【方法参数必须是float值】第一个数值驱动的事件")]
        public UnityEvent drivingEventByFirst;

        [Header("【方法参数必须是float值】每帧取一个随机值驱动的事件")]
        public UnityEvent drivingEventAlways;

        [Header("drivingEventAlways事件的间隔时间（秒），为0则每帧产生并执行，大于0则以秒")]
        public float interval;
        float preTime;

        public void StartTransData()
        {
            OnStartTransData();
            value = Random.Range(minValueInclusive, maxValueInclusive);
            haveResultData = true;
            // Guarded by drivenByFirstDatum, which DriveEventWithFloat sets through its out
            // parameter.
            if (!drivenByFirstDatum && drivingEventByFirst != null)
            {
                DriveEventWithFloat(drivingEventByFirst, value, out drivenByFirstDatum);
            }
            preTime = Time.time;
        }

        protected override void OnUpdateDrivingEvent()
        {
            base.OnUpdateDrivingEvent();
            if (drivingEventAlways != null)
            {
                // Approximately treats an interval very close to zero as zero, which gives a new
                // value on every call.
                if (Mathf.Approximately(interval, 0f))
                {
                    value = Random.Range(minValueInclusive, maxValueInclusive);
                    DriveEventWithFloat(drivingEventAlways, value, out transferring);
                }
                else
                {
                    // Fires only once more than interval seconds have passed since preTime. For
                    // example, with interval 0.5 and preTime 3.0, it first fires after Time.time
                    // passes 3.5. A negative interval never fires.
                    if (interval > 0 && Time.time - preTime > interval)
                    {
                        value = Random.Range(minValueInclusive, maxValueInclusive);
                        DriveEventWithFloat(drivingEventAlways, value, out transferring);
                        preTime = Time.time;
                    }
                }
            }
        }
    }
}
