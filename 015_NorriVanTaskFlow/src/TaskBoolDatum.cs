/*
 * Holds one boolean task value, loaded from an XML node or set from a string, and checks it
 * against a configured correct value. The string setters and SetRightValue assign the field first
 * and then call the base class, which appends the change to the operation record. GetValueString
 * and GetRightValueString print the bool followed by the unit, for example "True" plus the unit
 * text.
 */
using System;
using System.Xml;
using UnityEngine;

namespace NorriVan.TaskFlow
{
    public class TaskBoolDatum : TaskDatum
    {
        public bool value;     //当前值

        public bool rightValue = true;//测试正确值


        protected override void Awake()
        {
            base.Awake();
            datumType = TaskDatumType.BoolDatum;
        }

        protected override void Update()
        {
            base.Update();
        }

        internal override void SetValue(XmlNode xn)
        {
            id = xn["id"]?.InnerText;
            showName = xn["showName"].InnerText;
            datumType = TaskDatumType.BoolDatum;

            // Only the text "true", in any letter case, gives true here. "1" or anything else
            // gives false, unlike the string overloads below.
            value = xn["value"].InnerText.ToLower() == "true";
        }

        internal override void SetValue(string _value, bool recordOperation = true)
        {
            // Accepts "true" in any letter case or exactly "1". So "TRUE" and "1" give true, while
            // "yes" or "0" give false. The value is assigned before the base call, so the record
            // and the field agree.
            value = _value.ToLower() == "true" || _value == "1";

            base.SetValue(_value, recordOperation);
        }

        public override void SetValue(string _value)
        {
            value = _value.ToLower() == "true" || _value == "1";

            base.SetValue(_value);
        }

        public bool GetValue()
        {
            return value;
        }

        public override bool IsRight()
        {
            return value == rightValue;
        }

        public override void SetRightValue()
        {
            // The base call then appends the system-set entry to OperationRecord and sets
            // ValueBeSet.
            value = rightValue;

            base.SetRightValue();
        }

        internal override string GetValueString()
        {
            return value.ToString() + unit;
        }

        public override string GetRightValueString()
        {
            return rightValue.ToString() + unit;
        }
    }
}
