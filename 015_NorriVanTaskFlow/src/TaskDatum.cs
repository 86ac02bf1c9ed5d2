/*
 * Abstract base for task data components. Subclasses hold the actual value and implement
 * correctness checks, formatting and XML loading. This class keeps the shared id, display name and
 * unit, the running operation record, and a flag for whether the system has set the correct value.
 * Subclass setters assign their own value first and then call the base setters here, which only
 * append text to OperationRecord.
 */
using System;
using System.Xml;
using UnityEngine;

namespace NorriVan.TaskFlow
{
    [Serializable]
    public abstract class TaskDatum : MonoBehaviour
    {
        [Tooltip("数据访问和查询时用的名称,为空，则自动以物体名称为ID，所以切记不要有数据物体的名称一样的情况，不然重复的后一个数据将会被屏蔽掉")]
        internal string id = "";//数据访问和查询时用的名称,为空，则自动以物体名称为ID，所以切记不要有数据物体的名称一样的情况，不然重复的后一个数据将会被屏蔽掉
        [Tooltip("数据显示出来给人看的名称")]
        public string showName = "";//数据显示出来给人看的名称
        [Header("该数值的单位，不明确可以保持为空")]
        public string unit = "";//数值后面的单位，如6米，6小时的 “米” “小时”，不明确可以保持为空
        [Header("数值错误的时候，是否给出反馈提示，true则显示提示，false则不显示提示")]
        public bool showTipsAfterSettingRightValue = true;
        public string OperationRecord { get; protected set; }  //对该数据操作记录
        public bool ValueBeSet { get; protected set; }      //用于记录该数据是否被操作过

        internal TaskDatumType datumType { get; set; }

        internal abstract void SetValue(XmlNode xn);//用于子类使用SetValue给自己赋值

        //用于设置数据value的值
        internal virtual void SetValue(string _value, bool recordOperation = true)
        {
            // The recordOperation flag lets internal callers change a value without adding to the
            // record. The public overload below always appends.
            if (recordOperation)
            {
                OperationRecord += showName + "被操作为：" + _value + " " + unit + "；";
            }
        }

        public virtual void SetValue(string _value)//用于外界使用SetValue给常规数据对象设置数据
        {
            OperationRecord += showName + "被操作为：" + _value + " " + unit + "；";
        }

        protected virtual void Awake()
        {
            // Subclasses call base.Awake, so an empty id falls back to the GameObject's name.
            if (id == "")
            {
                id = transform.name;
            }
        }

        protected virtual void Update()
        {

        }

        public abstract bool IsRight();

        public abstract string GetRightValueString();   //返回正确的数值 例如：1或者200

        /// <summary>
        /// 量的合理性检测，例如，温度计的温度不可能有45678度，不可能有-567度，该接口则 负责检验当前数值的物理意义合理
        /// </summary>
        /// <returns></returns>
        public virtual bool IsRational()
        {
            // The default accepts any value. TaskFloatDatum overrides this with its physical
            // range.
            return true;
        }

        public virtual void SetRightValue()
        {
            // Subclasses store their right value before calling this, so GetRightValueString
            // reports what was just set. In this class, ValueBeSet is set only here, not by the
            // ordinary setters.
            OperationRecord += "被系统自动设置为：" + GetRightValueString() + " " + unit + "；";
            ValueBeSet = true;
        }

        internal abstract string GetValueString(); //返回数值和单位
    }
}
