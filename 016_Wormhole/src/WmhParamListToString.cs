/*
 * Builds one string from a template by replacing each {{paramID}} placeholder with the text fed to
 * the matching ParamItem. A caller first chooses the active item with one of the
 * SetActiveParamItem overloads, then feeds a value through a StartTrans…Data method, which stores
 * it as text on that item and runs JudgeAndDriveEvent. Once any item is filled, the any-datum
 * event receives the partly filled string. When every item is filled, or when EndTransData is
 * called by hand, the last-datum event receives it and Reset clears the filled flags for the next
 * run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace Wormhole
{
    public class WmhParamListToString : WormHoleBase
    {


        [TextArea(5, 15), Header("输出字符串的模板，所有参数的地方都用{{paramItemID}}替换")]
        public string outStringForm;

        [Header("参数条目列表")]
        public List<ParamItem> paramItemList;

        [Header("【参数必须为String】虫洞参数列表任意一个数据传入后都会驱动一次的事件")]
        public UnityEvent drivingEventOnceByAnyDatum;

        [Header("【参数必须为String】虫洞参数列表全部传入数据后自动驱动或者手动调用EndTransData进行驱动的事件")]
        public UnityEvent drivingEventByLastDatum;

        /// <summary>
        /// The next StartTrans…Data call writes into this ID and item. Reset does not clear them,
        /// so a new run keeps writing to the same item until another SetActiveParamItem call.
        /// </summary>
        string curActiveParamItemID;
        ParamItem curActiveParamItem;
        /// <summary>
        /// 设置当前激活的参数条目，没有指定具体的就找第一个为空的进行设置
        /// </summary>
        public void SetActiveParamItem()
        {
            // Scans in list order and stops at the first unfilled item. When every item is filled,
            // nothing changes and the earlier active item stays.
            for (int i = 0, iLen = paramItemList.Count; i < iLen; i++)
            {
                if (!paramItemList[i].filledValue)
                {
                    curActiveParamItem = paramItemList[i];
                    curActiveParamItemID = curActiveParamItem.paramID;
                    return;
                }
            }
        }

        /// <summary>
        /// 指定序号，设置当前激活的参数条目
        /// </summary>
        /// <param name="activeNum">参数条目序号</param>
        public void SetActiveParamItem(int activeNum)
        {
            // Numbers that are negative or past the end of the list are ignored, and the active
            // item stays as it was.
            if (activeNum < paramItemList.Count && activeNum >= 0)
            {
                curActiveParamItem = paramItemList[activeNum];
                curActiveParamItemID = curActiveParamItem.paramID;
            }
        }

        /// <summary>
        /// 指定ID,设置当前激活的参数条目
        /// </summary>
        public void SetActiveParamItem(string _id)
        {
            // The ID is stored before the search. If no paramID matches, curActiveParamItemID
            // holds the new ID while curActiveParamItem still points at the earlier item. If
            // several items share the ID, the first one wins.
            curActiveParamItemID = _id;
            for (int i = 0, iLen = paramItemList.Count; i < iLen; i++)
            {
                if (paramItemList[i].paramID == curActiveParamItemID)
                {
                    curActiveParamItem = paramItemList[i];
                    return;
                }
            }
        }


        public void StartTransBoolData(bool v)
        {
            OnStartTransData();
            haveResultData = true;
            // With no active item the value is dropped, but JudgeAndDriveEvent still runs on
            // whatever is already filled.
            if (curActiveParamItem != null)
            {
                // bool.ToString gives "True" or "False", and that text is what replaces the
                // placeholder.
                curActiveParamItem.ParamValue = v.ToString();
            }
            JudgeAndDriveEvent();
        }

        public void StartTransIntData(int v)
        {
            OnStartTransData();
            haveResultData = true;
            if (curActiveParamItem != null)
            {
                curActiveParamItem.ParamValue = v.ToString();
            }
            JudgeAndDriveEvent();
        }

        public void StartTransFloatData(float v)
        {
            OnStartTransData();
            haveResultData = true;
            if (curActiveParamItem != null)
            {
                // float.ToString follows the current culture, so the decimal separator in the
                // output can differ between machines.
                curActiveParamItem.ParamValue = v.ToString();
            }
            JudgeAndDriveEvent();
        }

        public void StartTransStringData(string v)
        {
            OnStartTransData();
            haveResultData = true;
            if (curActiveParamItem != null)
            {
                curActiveParamItem.ParamValue = v;
            }
            JudgeAndDriveEvent();
        }

        void JudgeAndDriveEvent()
        {
            int filledCount = 0;
            for (int i = 0, iLen = paramItemList.Count; i < iLen; i++)
            {
                if (paramItemList[i].filledValue)
                {
                    filledCount++;
                }
            }


            // Nothing is driven until at least one item is filled. The any-datum event is guarded
            // by drivenByFirstDatum, which DriveEventWithString sets through its out parameter.
            if (filledCount > 0)
            {
                if (!drivenByFirstDatum)
                {
                    DriveEventWithString(drivingEventOnceByAnyDatum, GenerateResult(), out drivenByFirstDatum);
                }

                // Filling the last item hands over to EndTransData, which drives the final string
                // and then resets. With an empty list, filledCount is 0 and neither branch runs.
                if (filledCount == paramItemList.Count && !drivenByLastDatum)
                {
                    EndTransData();
                }
            }
        }

        string GenerateResult()
        {
            // Example: the template "a={{x}} b={{y}}", with x filled as "1" and y unfilled, gives
            // "a=1 b=". Unfilled items blank their placeholders, and placeholders that name no
            // item stay as written.
            string result = outStringForm;
            foreach (var paramItem in paramItemList)
            {
                string findStr = "{{" + paramItem.paramID + "}}";
                var replaceStr = paramItem.filledValue ? paramItem.ParamValue : "";
                result = result.Replace(findStr, replaceStr);
            }
            return result;
        }

        public override void EndTransData()
        {
            base.EndTransData();
            // If this is called by hand while some items are still empty, the string carries
            // blanks for them. Reset runs whether or not the event was driven.
            if (!drivenByLastDatum && drivingEventByLastDatum != null)
            {
                DriveEventWithString(drivingEventByLastDatum, GenerateResult(), out drivenByLastDatum);
            }
            Reset();
        }

        /// <summary>
        /// 一次运行结束后清空各参数条目的值，下一次运行从空白开始（否则旧值留在提示词里，SetActiveParamItem也找不到空条目）
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // Only the flags are cleared. The old text stays in paramValue, but GenerateResult
            // ignores it until the item is filled again.
            foreach (var paramItem in paramItemList)
            {
                paramItem.filledValue = false;
            }
        }
    }

    [System.Serializable]
    public class ParamItem
    {
        [Header("参数ID")]
        public string paramID;

        /// <summary>
        /// Set only through the ParamValue setter, so assigning null still counts as filled;
        /// cleared by the list's Reset.
        /// </summary>
        internal bool filledValue;
        string paramValue;
        public string ParamValue
        {
            get
            {
                return paramValue;
            }
            internal set
            {
                paramValue = value;
                filledValue = true;
            }
        }
    }
}
