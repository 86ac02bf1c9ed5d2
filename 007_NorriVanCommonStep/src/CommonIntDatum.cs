/*
 * Holds an integer datum, parses it from XML or text, and judges it right either by an explicit
 * list of accepted values or, when that list is empty, by an inclusive interval. Each setter
 * stores the int first and then forwards the string to the matching CommonDatum overload; the XML
 * path passes false for recordOperation. SetRightValue picks a random right value, and
 * GetRightValueString describes the right values unless rightStatusDesc is set.
 */
using UnityEngine;
using System.Xml;
using System;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 用于生成整形类型的通用数据项，挂载于数据表节点中
    /// </summary>
    public class CommonIntDatum : CommonDatum
    {
        [Header("具体值")]
        public int value;

        [Header("只要具体的几个数值是正确的，则在此指定，指定以后rightIntervalMin和rightIntervalMax将被屏蔽")]
        public int[] rightValues;

        [Header("数据在某个范围内都是正确的，指定最小值最大值区间")]
        public Vector2Int rightInterval;

        protected override void Awake()
        {
            base.Awake();
            datumType = CommonDatumType.IntDatum;
        }

        protected override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Expects child elements id, showName and value; a missing child makes the indexer return
        /// null and the InnerText access throws.
        /// </summary>
        internal override void SetValue(XmlNode xn)
        {
            id = xn["id"].InnerText;
            showName = xn["showName"].InnerText;
            datumType = CommonDatumType.IntDatum;
            SetValue(xn["value"].InnerText, false);
        }

        public override void SetValue(string _value)
        {
            // Text that is not an integer, such as "abc" or "2.5", leaves value at 0, while the
            // base still receives the original string.
            if (!int.TryParse(_value, out value))
            {
                value = 0;
            }

            base.SetValue(_value);
        }

        internal override void SetValue(string _value, bool recordOperation=true)
        {
            if (!int.TryParse(_value, out value))
            {
                value = 0;
            }

            base.SetValue(_value, recordOperation);
        }

        public void SetIntValue(int _value)
        {
            value = _value;
            base.SetValue(_value.ToString());
        }

        public int GetValue()
        {
            return value;
        }

        internal override string GetValueString()
        {
            // The unit is appended with no separator: value 5 with unit "kg" gives "5kg".
            return value.ToString()+unit;
        }

        public override bool IsRight()
        {
            // A non-empty list takes over completely, so the interval is ignored even when the
            // value lies inside it.
            if (rightValues.Length!=0)
            {
                foreach (var item in rightValues)
                {
                    if (value == item)
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                if (value>=rightInterval.x && value <= rightInterval.y)
                {
                    return true;
                }
                return false;
            }
        }

        public override void SetRightValue()
        {
            if (rightValues.Length!=0)
            {
                int id = UnityEngine.Random.Range(0, rightValues.Length);
                value = rightValues[id];
            }
            else
            {
                // The int overload of Random.Range excludes its maximum, so the +1 makes
                // rightInterval.y reachable: an interval of 3..5 yields 3, 4 or 5.
                value = UnityEngine.Random.Range(rightInterval.x, rightInterval.y+1);
            }
            base.SetRightValue();
        }

        public override string GetRightValueString()
        {
            if (string.IsNullOrEmpty(rightStatusDesc))
            {
                if (rightValues.Length != 0)
                {
                    // Values {1, 3} with unit "V" give "1V 或 3V".
                    string rightvaluestring = rightValues[0].ToString() + unit;
                    for (int i = 1; i < rightValues.Length; i++)
                    {
                        rightvaluestring += (" 或 " + rightValues[i].ToString() + unit);
                    }
                    return rightvaluestring;
                }
                else
                {
                    return rightInterval.x.ToString() + unit + " - " + rightInterval.y.ToString() + unit;
                }
            }
            else
            {
                return rightStatusDesc;
            }

        }
    }
}
