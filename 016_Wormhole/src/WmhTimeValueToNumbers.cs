/*
 * Splits a duration given in seconds into hours, minutes and seconds, and fires the assigned int
 * and float events once for each StartTransData call. The float overload truncates its input to an
 * int first, so both overloads produce the same whole-number parts. Hours are not wrapped at 24,
 * and each Drive call overwrites drivenByFirstDatum, so the last assigned event decides its value.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// 将值转换为时分秒对应的数值
    /// </summary>
    public class WmhTimeValueToNumbers : WormHoleBase
    { 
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

        //当意图驱动虫洞启动数据传输
        public void StartTransData(float value)
        {
            OnStartTransData();
            haveResultData = true;
            
            if (drivingEventByHour != null)
            {
                // Example: 3725.8 truncates to 3725, which gives 1 hour, then (3725 % 3600) / 60 =
                // 2 minutes, then 3725 % 60 = 5 seconds. 90000 gives 25 hours.
                DriveEventWithInt(drivingEventByHour, (int)value / 3600, out drivenByFirstDatum);
            }

            if (drivingEventByMinute != null)
            {
                DriveEventWithInt(drivingEventByMinute, ((int)value % 3600) / 60, out drivenByFirstDatum);
            }

            if (drivingEventBySecond != null)
            {
                DriveEventWithInt(drivingEventBySecond, (int)value % 60, out drivenByFirstDatum);
            }
            
            if (drivingEventByHourFloat != null)
            {
                // The float events get the same whole numbers as the int events. The fraction of
                // the input never reaches them.
                DriveEventWithFloat(drivingEventByHourFloat, ((int)value / 3600), out drivenByFirstDatum);
            }

            if (drivingEventByMinuteFloat != null)
            {
                DriveEventWithFloat(drivingEventByMinuteFloat, ((int)value % 3600) / 60, out drivenByFirstDatum);
            }

            if (drivingEventBySecondFloat != null)
            {
                DriveEventWithFloat(drivingEventBySecondFloat, ((int)value % 60), out drivenByFirstDatum);
            }
        }
        
        
        //当意图驱动虫洞启动数据传输
        public void StartTransData(int value)
        {
            // Integer division and remainder keep the sign of the input, so -3725 gives -1 hour,
            // -2 minutes and -5 seconds.
            OnStartTransData();
            haveResultData = true;
            
            if (drivingEventByHour != null)
            {
                DriveEventWithInt(drivingEventByHour, value / 3600, out drivenByFirstDatum);
            }

            if (drivingEventByMinute != null)
            {
                DriveEventWithInt(drivingEventByMinute, (value % 3600) / 60, out drivenByFirstDatum);
            }

            if (drivingEventBySecond != null)
            {
                DriveEventWithInt(drivingEventBySecond, value % 60, out drivenByFirstDatum);
            }
            
            if (drivingEventByHourFloat != null)
            {
                // value / 3600 is integer division before the conversion to float, so 5400 gives
                // 1f, not 1.5f.
                DriveEventWithFloat(drivingEventByHourFloat, value / 3600, out drivenByFirstDatum);
            }

            if (drivingEventByMinuteFloat != null)
            {
                DriveEventWithFloat(drivingEventByMinuteFloat, (value % 3600) / 60, out drivenByFirstDatum);
            }

            if (drivingEventBySecondFloat != null)
            {
                DriveEventWithFloat(drivingEventBySecondFloat, value % 60, out drivenByFirstDatum);
            }
        }

    }
}
