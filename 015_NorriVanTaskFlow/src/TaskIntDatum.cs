using UnityEngine;
using System.Xml;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace NorriVan.TaskFlow
{
    public class TaskIntDatum : TaskDatum
    {
        public int value;

        [Tooltip("非连续整数的物理范围指定，指定以后physicalIntervalMin和physicalIntervalMax将被屏蔽")]
        public int[] physicalValues;
        [Tooltip("数据的物理范围最小值")]
        public int physicalIntervalMin;
        [Tooltip("数据的物理范围最小值")]
        public int physicalIntervalMax;

        [Tooltip("非连续整数的正确范围指定，指定以后rightIntervalMin和rightIntervalMax将被屏蔽")]
        public int[] rightValues;
        [Tooltip("数据的正确范围最小值")]
        public int rightIntervalMin;
        [Tooltip("数据的正确范围最大值")]
        public int rightIntervalMax;

        protected override void Awake()
        {
            base.Awake();
            datumType = TaskDatumType.IntDatum;
        }

        protected override void Update()
        {
            base.Update();
        }


        public override void SetValue(string _value)
        {
            if (!int.TryParse(_value, out value))
            {
                value = 0;
            }
            base.SetValue(_value);
        }

        internal override void SetValue(XmlNode xn)
        {
            id = xn["id"].InnerText;
            showName = xn["showName"].InnerText;
            datumType = TaskDatumType.IntDatum;
            SetValue(xn["value"].InnerText);
        }

        internal override void SetValue(string _value, bool recordOperation = true)
        {
            if (!int.TryParse(_value, out value))
            {
                value = 0;
            }
            base.SetValue(_value, recordOperation);
        }

        public int GetValue()
        {
            return value;
        }

        internal override string GetValueString()
        {
            return value.ToString() + unit;
        }

        public override bool IsRational()
        {
            if (physicalValues.Length != 0)
            {
                foreach (var item in physicalValues)
                {
                    if (value == item)
                        return true;
                }
                return false;
            }
            else
            {
                if (value >= physicalIntervalMin && value <= physicalIntervalMax)
                    return true;
            }
            return false;
        }

        public override bool IsRight()
        {
            if (rightValues.Length != 0)
            {
                foreach (var item in rightValues)
                {
                    if (value == item)
                        return true;
                }
                return false;
            }
            else
            {
                if (value >= rightIntervalMin && value <= rightIntervalMax)
                    return true;
            }
            return false;
        }

        public override void SetRightValue()
        {
            if (rightValues.Length != 0)
            {
                int i = Random.Range(0, rightValues.Length);
                value = rightValues[i];
            }
            else
            {
                value = Random.Range(rightIntervalMin, rightIntervalMax + 1);
            }
            base.SetRightValue();
        }

        public override string GetRightValueString()
        {
            if (rightValues.Length != 0)
            {
                string rightValueStr = rightValues[0].ToString() + unit;
                for (int i = 1; i < rightValues.Length; i++)
                {
                    rightValueStr = rightValueStr + " 或 " + rightValues[i].ToString() + unit;
                }
                return rightValueStr;
            }
            else
            {
                return rightIntervalMin.ToString() + unit + " - " + rightIntervalMax.ToString() + unit;
            }
        }
    }

}
