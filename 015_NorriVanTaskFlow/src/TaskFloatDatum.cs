/*
 * Float task value with two optional rules, each given either as a list of allowed values or as an
 * inclusive interval. The physical rule is checked by IsRational, and the correct rule is checked
 * by IsRight. In both, a non-empty list takes precedence and the interval is ignored.
 * SetRightValue draws a random correct value from the same rule, and GetRightValueString describes
 * that rule as text.
 */
using System;
using System.Xml;
using UnityEngine;

namespace NorriVan.TaskFlow
{
    public class TaskFloatDatum : TaskDatum
    {
        public float value;     //当前值

        [Tooltip("离散的物理范围指定，指定以后，physicalInterval将被屏蔽")]
        public float[] physicalValues;//没有完全禁止操作的范围，有的话，取代物理范围physicalInterval

        [Tooltip("数据的物理范围")]
        public Vector2 physicalInterval;//数据的物理范围，禁止操作不符合实际意义的数值

        [Tooltip("离散的正确范围指定，指定以后，rightInterval将被屏蔽")]
        public float[] rightValues;//正确的数值，有的话，取代范围rightInterval

        [Tooltip("数据的正确范围")]
        public Vector2 rightInterval;//数据的正确范围

        protected override void Awake()
        {
            base.Awake();
            datumType = TaskDatumType.FloatDatum;
        }

        protected override void Update()
        {
            base.Update();
        }

        public override void SetValue(string _value)
        {
            // Text that does not parse gives 0. The original text is still recorded by the base
            // call.
            if (!float.TryParse(_value, out value))
            {
                value = 0;
            }
            base.SetValue(_value);
        }

        internal override void SetValue(XmlNode xn)
        {
            id = xn["id"].InnerText;
            showName = xn["showName"].InnerText;
            datumType = TaskDatumType.FloatDatum;

            // The XML value goes through the public setter, so loading also appends an entry to
            // OperationRecord.
            SetValue(xn["value"].InnerText);
        }

        internal override void SetValue(string _value, bool recordOperation = true)
        {
            // Same parsing as the public overload. Only the base call differs, in whether the
            // change is recorded.
            if (!float.TryParse(_value, out value))
            {
                value = 0;
            }
            base.SetValue(_value, recordOperation);
        }

        public float GetValue()
        {
            return value;
        }

        internal override string GetValueString()
        {
            return value.ToString() + unit;
        }

        public override bool IsRational()
        {
            // List matching uses exact float equality. For example, a value of 2.5 matches the
            // list {2.5, 5}, but 2.5001 does not.
            if (physicalValues.Length != 0)//离散的取值范围
            {
                foreach (var i in physicalValues)//对每个数据循环
                {
                    if (value == i)//假数据是其中的一个数
                    {
                        return true;
                    }
                }
                return false;//假数据不是其中的数
            }
            else if (value >= physicalInterval.x && value <= physicalInterval.y)//连续范围
            {
                return true;
            }
            return false;
        }

        public override bool IsRight()
        {
            // Same precedence as IsRational: a non-empty rightValues ignores rightInterval.
            if (rightValues.Length != 0)//离散的取值范围
            {
                foreach (var i in rightValues)//对每个数据循环
                {
                    if (value == i)//假数据是其中的一个数
                    {
                        return true;
                    }
                }
                return false;//假数据不是其中的数
            }
            else if (value >= rightInterval.x && value <= rightInterval.y)//连续范围
            {
                return true;
            }
            return false;
        }

        public override void SetRightValue()
        {
            if (rightValues.Length != 0)
            {
                // The int overload of Random.Range excludes its upper bound, so r runs from 0 to
                // Length - 1.
                int r = UnityEngine.Random.Range(0, rightValues.Length);
                value = rightValues[r];
            }
            else
            {
                // The float overload includes both ends, so the drawn value always passes
                // IsRight's interval test.
                value = UnityEngine.Random.Range(rightInterval.x, rightInterval.y);
            }
            base.SetRightValue();
        }

        /// <summary>
        /// 返回数值和单位 例如：200时
        /// </summary>
        /// <returns></returns>
        public override string GetRightValueString()
        {
            if (rightValues.Length != 0)
            {
                // Example: rightValues {1, 200} with unit "时" gives "1时 或 200时".
                string s = rightValues[0] + unit;
                for (int i = 1; i < rightValues.Length; i++)
                {
                    s += " 或 " + rightValues[i] + unit;
                }
                return s;//返回所有离散的正确值
            }
            else
            {
                // Example: interval 10..20 with unit "米" gives "10米 - 20米".
                return rightInterval.x + unit + " - " + rightInterval.y + unit;
            }
        }
    }
}
