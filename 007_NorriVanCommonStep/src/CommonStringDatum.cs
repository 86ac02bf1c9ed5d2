/*
 * Holds a string datum, stores text exactly as given, and appends unit when it is displayed. It
 * judges the value right by exact match against rightValues; an empty list counts every value as
 * right. Setters store the value and then forward to the CommonDatum overloads, with false for
 * recordOperation on the XML path. SetRightValue takes the first listed value, or "未设置" when the
 * list is empty.
 */
using UnityEngine;
using System.Xml;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 用于生成字符串类型的通用数据项，挂载于数据表节点中
    /// </summary>
    public class CommonStringDatum : CommonDatum
    {
        [Header("具体值")]
        public string value;

        
        [Header("哪几个字符串值是正确的，为空的话则说明都是正确的，无需判断正误均视为正确")]
        public string[] rightValues;


        protected override void Awake()
        {
            base.Awake();
            datumType = CommonDatumType.StringDatum;
        }

        protected override void Update()
        {
            base.Update();
        }

        internal override void SetValue(XmlNode xn)
        {
            id = xn["id"].InnerText;
            showName = xn["showName"].InnerText;
            datumType = CommonDatumType.StringDatum;
            SetValue(xn["value"].InnerText,false);
        }

        public override void SetValue(string _value)
        {
            value = _value;
            base.SetValue(_value);
        }

        internal override void SetValue(string _value, bool recordOperation = true)
        {
            value = _value;
            base.SetValue(_value,recordOperation);
        }

        public string GetValue()
        {
            return value;
        }

        internal override string GetValueString()
        {
            // Concatenation treats a null value as empty, so the result is then just the unit.
            return value+unit;
        }

        public override bool IsRight()
        {
            if (rightValues.Length != 0)
            {
                foreach (var item in rightValues)
                {
                    // String == is an ordinal, case-sensitive comparison: "abc" does not match
                    // "ABC".
                    if (value == item)
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                // With no listed values, IsRight returns true whatever value holds.
                return true;
            }
        }

        public override void SetRightValue()
        {
            if (rightValues.Length != 0)
            {
                // Always the first entry, not a random one as in the integer datum.
                value = rightValues[0];
            }
            else
            {
                value = "未设置";
            }
            base.SetRightValue();
        }

        public override string GetRightValueString()
        {
            if (string.IsNullOrEmpty(rightStatusDesc))
            {
                if (rightValues.Length != 0)
                {
                    // Values {"A", "B"} with an empty unit give "A 或 B".
                    string rightvaluestring = rightValues[0] + unit;
                    for (int i = 1; i < rightValues.Length; i++)
                    {
                        rightvaluestring += (" 或 " + rightValues[i] + unit);
                    }
                    return rightvaluestring;
                }
                else
                {
                    return "未设置";
                }
            }
            else
            {
                return rightStatusDesc;
            }

        }

    }
}
