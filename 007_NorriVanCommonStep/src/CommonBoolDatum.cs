/*
 * Holds a true/false datum that can be loaded from XML, set from text or set directly, and checked
 * against rightValue. Text counts as true only for "true" or "1", in any letter case; any other
 * text becomes false. Each setter stores the bool first and then calls the base setter, so the
 * operation record and the ValueBeSet flag follow the new value.
 */
using UnityEngine;
using System.Xml;
namespace NorriVan.CommonStep
{
    public class CommonBoolDatum : CommonDatum
    {
        [Header("具体值")]
        public bool value;
        /// <summary>
        /// The value that IsRight compares against and that SetRightValue copies into value; it
        /// defaults to true.
        /// </summary>
        public bool rightValue=true;
        protected override void Awake()
        {
            base.Awake();
            datumType = CommonDatumType.BoolDatum; 
        }
        protected override void Update()
        {
            base.Update();
        }
        internal override void SetValue(XmlNode xn)
        {
            // The id element may be missing, which leaves id null, but the showName and value
            // elements are required. Base SetValue is not called here, so nothing is recorded and
            // ValueBeSet is unchanged.
            this.id = xn["id"]?.InnerText;
            this.showName = xn["showName"].InnerText;
            this.datumType = CommonDatumType.BoolDatum;
            this.value = xn["value"].InnerText.ToLower() == "true";
        }
        internal override void SetValue(string _value, bool recordOperation=true)
        {
            this.value = _value.ToLower() == "true"||_value.ToLower()=="1";
            base.SetValue(_value, recordOperation);
        }
        public override void SetValue(string _value)
        {
            this.value = _value.ToLower() == "true" || _value.ToLower() == "1";
            base.SetValue(_value);
        }
        /// <summary>
        /// 设置显示给用户的因变量具体数字
        /// </summary>
        /// <param name="_value"></param>
        public void SetBoolValue(bool _value)
        {
            this.value = _value;
            // bool.ToString gives "True" or "False", and that text is what the operation record
            // shows.
            base.SetValue(_value.ToString());
        }
        /// <summary>
        /// 获取因变量数值
        /// </summary>
        /// <returns></returns>
        public bool GetValue()
        {
            return this.value;
        }
        /// <summary>
        /// 检查当前显示值是否正确
        /// </summary>
        /// <returns></returns>
        public override bool IsRight()
        {
            return value == rightValue;
        }
        /// <summary>
        /// 将当前显示的数据值设置为正确值
        /// </summary>
        public override void SetRightValue()
        {
            value=rightValue;
            base.SetRightValue();
        }
        internal override string GetValueString()
        {
            // Gives the bool text followed by the unit with no space between them, for example
            // "True".
            return value.ToString()+unit;
        }
        /// <summary>
        /// 得到正确值的字符串描述
        /// </summary>
        /// <returns></returns>
        public override string GetRightValueString()
        {
            // A non-empty rightStatusDesc replaces the generated text completely.
            if (string.IsNullOrEmpty(rightStatusDesc))
            {
                return rightValue.ToString()+unit;
            }
            else
            {
                return rightStatusDesc;
            }

        }
    }
}
