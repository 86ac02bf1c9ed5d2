/*
 * Invokes the UnityEvent whose integer key equals the value passed to Show. Entries are checked in
 * order and the first matching key wins, so any later entry with the same key never fires. An
 * unmatched value does nothing, and exceptions from the scan or from listeners are logged and not
 * propagated.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// One key-to-event pair, edited as an array element in the inspector.
    /// </summary>
    [Serializable]
    public class DicIntEvent
    {
        public int dicKey;

        public UnityEvent targetEvent;
    }


    public class DispIntToDicIntEvent : DisplayBase
    {
        [Header("int整形对应的触发事件")]
        public DicIntEvent[] intToEventsDictionary;

        public void Show(int value)
        {
            OnStartShow();
            try
            {
                foreach (DicIntEvent de in this.intToEventsDictionary)
                {
                    if (value == de.dicKey)
                    {
                        if (de.targetEvent != null)
                        {
                            de.targetEvent.Invoke();
                            break;
                        }
                        else
                        {
                            // A matching key with a null event only logs, and the loop still stops
                            // at that entry.
                            Debug.Log("intToEventsDictionary的dicKey项" + de.dicKey.ToString() + "对应的targetEvent为空");
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log("DispIntToDicEvent运行出错." + e.Message);
            }
        }
    }
}
