/*
 * Fires a UnityEvent a set time after Show is called. Each call stops any pending delay coroutine
 * and starts a new one, so of several quick calls only the last one's event fires. The float
 * overload also replaces delayTime with its argument, and later parameterless calls reuse that
 * delay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;


namespace Wormhole
{

    /// <summary>
    /// 浮点数转延时事件(点击开始，经过一段延时后所需事件)
    /// </summary>
    public class DispFloatToDelayEvent : DisplayBase
    {
        [Header("Show方法调用后，延时的时长")]
        public float delayTime = 1;
        [Header("延时驱动的事件，无所谓参数")]
        public UnityEvent drivingEvent;



        Coroutine delayCoroutine=null;
        

        /// <summary>
        /// 异步方法中调用此方法
        /// </summary>
        /// <param name="_floatValue">存在转发时输入的参数</param>
        public void Show(float _floatValue)
        {
            // The argument is kept as the new delay, not used once: Show(3) followed by Show()
            // waits 3 seconds both times.
            delayTime = _floatValue;
            OnStartShow();
            //被触发后如果之前的延时还未完成，会中断原先的延时
            if (delayCoroutine != null)
            {
                StopCoroutine(delayCoroutine);
            }
            delayCoroutine = StartCoroutine(DelayCall());
        }

        /// <summary>
        /// 异步方法中调用此方法
        /// </summary>
        public void Show()
        {
            OnStartShow();
            //被触发后如果之前的延时还未完成，会中断原先的延时
            if (delayCoroutine != null)
            {
                StopCoroutine(delayCoroutine);
            }
            delayCoroutine = StartCoroutine(DelayCall());
        }


        IEnumerator DelayCall()
		{
			// WaitForSeconds counts scaled time, so the wait stretches with Time.timeScale.
			yield return new WaitForSeconds(delayTime);
			drivingEvent?.Invoke();
		}
	}
}
