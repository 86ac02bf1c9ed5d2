using System.Xml;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace NorriVan.TaskFlow
{
    public class TaskStringDatum : TaskDatum
    {
        public string value;

        public string[] rightValues;

        protected override void Awake()
        {
            base.Awake();
            datumType = TaskDatumType.StringDatum;
        }

        protected override void Update()
        {
            base.Update();
        }

        internal override void SetValue(XmlNode xn)
        {
            id = xn["id"].InnerText;
            showName = xn["showName"].InnerText;
            datumType = TaskDatumType.StringDatum;
            value = xn["value"].InnerText;
        }

        public override void SetValue(string _value)
        {
            value = _value;
            base.SetValue(_value);
        }

        internal override void SetValue(string _value, bool recordOperation = true)
        {
            value = _value;
            base.SetValue(_value, recordOperation);
        }


        public string GetValue()
        {
            return value;
        }

        internal override string GetValueString()
        {
            return value + unit;
        }

        public override bool IsRight()
        {
            foreach (var item in rightValues)
            {
                if (value == item)
                    return true;
            }
            return false;
        }

        public override void SetRightValue()
        {
            if (rightValues.Length != 0)
            {
                int i = UnityEngine.Random.Range(0, rightValues.Length);
                value = rightValues[i];
                base.SetRightValue();
            }
        }

        public override string GetRightValueString()
        {
            if (rightValues.Length != 0)
            {
                string rightValueStr = rightValues[0].ToString() + unit;
                for (int i = 1; i < rightValues.Length; i++)
                {
                    rightValueStr = rightValueStr + " 或 " + rightValues[i] + unit;
                }
                return rightValueStr;
            }
            else
            {
                return "";
            }
        }
    }
}
