/*
 * Holds a float datum that can be loaded from XML, parsed from text with rounding, or set
 * directly. It is judged against either a list of exact right values or an inclusive interval. The
 * text setters parse, round to decimalPlacesCount places and then call the base setter, which logs
 * the original text rather than the rounded number. SetRightValue picks a random right value, and
 * GetRightValueString describes the allowed values for display.
 */
using UnityEngine;
using System.Xml;
namespace NorriVan.CommonStep
{
    public class CommonFloatDatum : CommonDatum
    {
        [Header("具体值")]
        public float value;
        [Header("只要具体的几个数值是正确的，则在此指定，指定以后，rightInterval的设置将被屏蔽")]
        public float[] rightValues;
        [Header("数据在某个范围内都是正确的，指定最小值最大值区间")]
        public Vector2 rightInterval;
        [Header("保留到小数点后的位数")]
        public int decimalPlacesCount = 1;//保留小数点后的位数，最多为4位
        protected override void Awake()
        {
            base.Awake();
            datumType = CommonDatumType.FloatDatum;
        }
        protected override void Update()
        {
            base.Update();
        }
        internal override void SetValue(XmlNode xn)
        {
            // The id, showName and value elements are all required here.
            this.id = xn["id"].InnerText;
            this.showName = xn["showName"].InnerText;
            this.datumType = CommonDatumType.FloatDatum;
            //使经过规范化处理控制float数值的有效小数点位数
            SetValue(xn["value"].InnerText, false);
        }
        /// <summary>
        /// 设置显示的数据值
        /// </summary>
        /// <param name="_value"></param>
        public override void SetValue(string _value)
        {
            //将输入字符串转换为对应数据类型的数据
            if (!float.TryParse(_value, out value))
            {
                // Text that cannot be parsed becomes 0 instead of causing an error.
                value = 0;
            }
            int expNum = 1;
            if (decimalPlacesCount>0&&decimalPlacesCount <5)
            {
                expNum= (int)Mathf.Pow(10, decimalPlacesCount);
            }
            // Example: "3.14159" with 2 places gives RoundToInt(314.159) = 314, then 3.14.
            value = Mathf.RoundToInt(value * expNum) * 1.0f / expNum;
            base.SetValue(_value);
        }
        internal override void SetValue(string _value,bool recordOperation=true)
        {
            //将输入字符串转换为对应数据类型的数据
            if (!float.TryParse(_value, out value))
            {
                value = 0;
            }
            int expNum = 1;
            if (decimalPlacesCount > 0 && decimalPlacesCount < 5)
            {
                expNum = (int)Mathf.Pow(10, decimalPlacesCount);
            }
            value = Mathf.RoundToInt(value * expNum) * 1.0f / expNum;
            // With recordOperation false, as during XML loading, nothing is logged and ValueBeSet
            // stays unchanged.
            base.SetValue(_value, recordOperation);
        }
        /// <summary>
        /// 设置float数据显示
        /// </summary>
        /// <param name="_value"></param>
        public void SetFloatValue(float _value)
        {
            // Stores the float as given, without the rounding that the text setters apply.
            this.value = _value;
            base.SetValue(_value.ToString());//将float数据转成字符串给基类   
        }
        /// <summary>
        /// 获取因变量数值
        /// </summary>
        /// <returns></returns>
        public float GetValue()
        {
            return this.value;
        }
        internal override string GetValueString()
        {
            // Float text plus the unit with no space, for example "3.14V".
            return value.ToString()+unit;
        }
        /// <summary>
        /// 检查数据是不是正确
        /// </summary>
        /// <returns></returns>
        public override bool IsRight()
        {
            //检查数据取值列表
            if (rightValues.Length>0)
            {
                foreach (float item in rightValues)
                {
                    // Exact float equality, so the value must match a listed number precisely.
                    if (value==item)
                    {
                        return true;  //只要给出的值在取值列表里面，那就是正确值
                    }
                }
                return false;//在值列表里面没有发现正确值，那就是不正确
            }
            //没有值列表，检查数据取值范围
            if (value>=rightInterval.x&&value<=rightInterval.y)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 将当前显示的数据值设置为正确值
        /// </summary>
        public override void SetRightValue()
        {

            if (rightValues.Length>0)
            {
                // The int overload of Random.Range excludes the upper bound, so the index stays
                // inside the array.
                int index = Random.Range(0, rightValues.Length);
                value = rightValues[index];
            }
            else
            {
                // The float overload of Random.Range can return either endpoint, and the result is
                // not rounded to decimalPlacesCount.
                value = Random.Range(rightInterval.x, rightInterval.y);
            }
            base.SetRightValue();
        }

        /// <summary>
        /// 得到正确值的字符串描述
        /// </summary>
        /// <returns></returns>
        public override string GetRightValueString()
        {
            if (string.IsNullOrEmpty(rightStatusDesc))
            {
                if (rightValues.Length > 0)
                {
                    // Example: values 1.5 and 2 with unit V give "1.5V 或 2V".
                    string temp = rightValues[0] + unit;
                    for (int i = 1; i < rightValues.Length; i++)
                    {
                        temp += " 或 " + rightValues[i] + unit;
                    }
                    return temp;
                }
                else
                {
                    // Example: interval 1..2 with unit V gives "1V - 2V".
                    return rightInterval.x + unit + " - " + rightInterval.y + unit;
                }
            }
            else
            {
                return rightStatusDesc;
            }
        }
    }
}
