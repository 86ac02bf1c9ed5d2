/*
 * Base class for the typed datum components. Subclasses store their own typed value and override
 * parsing, formatting and correctness checks, while this class keeps the shared id, display name,
 * unit and a running text log of changes. Subclass setters assign their value first and then call
 * the base SetValue or SetRightValue here, which appends to OperationRecord and, on the public
 * paths, marks ValueBeSet. Drivers and text displays read the value through GetValueString or
 * through the subclass fields.
 */
using UnityEngine;
using System.Xml;
namespace NorriVan.CommonStep
{
    /// <summary>
    /// 数据脚本之父类，各个类型的数据继承此类
    /// </summary>
    [System.Serializable]
    public abstract class CommonDatum : MonoBehaviour
    {
        [Tooltip("数据访问和查询时用的名称,为空，则自动以物体名称为ID，所以切记不要有数据物体的名称一样的情况，不然重复的后一个数据将会被屏蔽掉")]
        internal string id = "";
        /// <summary>
        /// 数据显示出来给人看的名称
        /// </summary>
        [Tooltip("数据显示出来给人看的名称")]
        public string showName = "";
        /// <summary>
        /// 数值单位
        /// </summary>
        [Header("该数值的单位，不明确可以保持为空")]
        public string unit = "";
        [Header("数值错误的时候，是否给出反馈提示，true则显示提示，false则不显示提示")]
        public bool showTipsAfterSettingRightValue = true;
        [Header("数值正确的情况描述，如果是具体数值而非主观感受此处可为空。如“确保仪器箭头指在黑点附近”、“确保滑动变阻器大约在三分之一处”")]
        public string rightStatusDesc;
        /// <summary>
        /// 操作记录
        /// </summary>
        public string OperationRecord { get;protected set; }
        /// <summary>
        /// 类型
        /// </summary>
        internal CommonDatumType datumType { get; set; }
        /// <summary>
        /// 数值有没有经过设置
        /// </summary>
        public bool ValueBeSet { get;protected set; } = false;
    
        /// <summary>
        /// 对应数据类型的数据显示类型规范化设置
        /// </summary>
        /// <param name="_value"></param>
        public virtual void SetValue(string _value)
        {
            // Example: showName "电压", value "3" and unit "V" append "电压被操作为：3 V；".
            OperationRecord += showName+"被操作为："+_value+" "+unit+"；";
            ValueBeSet = true;
        }
        /// <summary>
        /// 数值经过直接设置
        /// </summary>
        /// <param name="_value"></param>
        /// <param name="recordOperation"></param>
        internal virtual void SetValue(string _value, bool recordOperation=true)
        {
            // Unlike the public overload, this path leaves ValueBeSet untouched, so loading or
            // internal updates do not mark the datum as set.
            if (recordOperation)
            {
                OperationRecord += showName + "被操作为：" + _value + " "+ unit+"；";
            }
        }
        protected virtual void Awake()
        {
            // Only an empty id is replaced; a null id left by XML loading stays null.
            if (id == "")
            {
                id = transform.name;
            }
        }
        protected virtual void Update()
        {

        }
        /// <summary>
        /// 解析xml文件数据并更新
        /// </summary>
        /// <param name="xn"></param>
        internal abstract void SetValue(XmlNode xn);
        /// <summary>
        /// 把数据数值由字符串返回
        /// </summary>
        /// <returns></returns>
        internal abstract string GetValueString();
        /// <summary>
        /// 检查数据是不是正确
        /// </summary>
        /// <returns></returns>
        public  abstract bool IsRight();
        /// <summary>
        /// 更新数据为正确答案
        /// </summary>
        public virtual void SetRightValue()
        {
            // The logged text comes from the subclass's GetRightValueString, so a subclass must
            // assign its value before calling this.
            OperationRecord += "被系统自动设置为："+ GetRightValueString() + " "+unit+"；";
            ValueBeSet = true;
        }
        /// <summary>
        /// 得到正确值的字符串描述
        /// </summary>
        /// <returns></returns>
        public abstract string GetRightValueString();
    }
}
