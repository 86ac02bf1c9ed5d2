/*
 * Fires the event of the first segment whose half-open range, start inclusive and end exclusive,
 * contains the incoming float. Segments are checked in array order and the scan stops at the first
 * match, so overlapping ranges resolve to the earliest entry. A value outside every range does
 * nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// One range-to-event entry. Because the end is exclusive, adjacent ranges such as 0..1 and
    /// 1..2 share no values.
    /// </summary>
    [Serializable]
    public class FloatSegEvent
    {
        [Header("区段起始值，包含")]
        public float dicKeyIncludeStart;
        [Header("区段终止值,不包含")]
        public float dicKeyExcludeEnd;
        [Header("要触发的事件")]
        public UnityEvent targetEvent;
    }


    /// <summary>
    /// 浮点数转区段事件
    /// </summary>
    public class DispFloatToSegEvent : DisplayBase
    {
        [Header("Float区段触发事件,每个分段起始数值包含在本区段，终止数值不包含在本区段")]
        public FloatSegEvent[] segToEventsDictionary;

        private float value;

        public void Show(float _value)
        {
            OnStartShow();

            this.value = _value;
            // Any exception raised during the scan, including one thrown by an event listener, is
            // logged with its message and does not propagate.
            try
            {
                foreach (FloatSegEvent de in this.segToEventsDictionary)
                {
                    // With ranges [0,1) and [1,2), the value 1.0 fails the first range and fires
                    // the second, while 2.0 fires neither.
                    if (value>=de.dicKeyIncludeStart&& value < de.dicKeyExcludeEnd)
                    {
                        if (de.targetEvent != null)
                        {
                            de.targetEvent.Invoke();
                            break;
                        }
                        else
                        {
                            // A matching range with no event only logs, and the loop still stops,
                            // so later ranges are not checked.
                            Debug.Log("segToEventsDictionary的dicKey项("+de.dicKeyIncludeStart.ToString()+"-"+ de.dicKeyExcludeEnd.ToString() + ")对应的targetEvent为空");
                        }
                        break;
                    }
                }
            }
            catch(Exception e)
            {
                Debug.Log("DispFloatToDicSegEvent运行出错." + e.Message);
            }
        }
    }
}
