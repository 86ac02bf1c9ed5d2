/*
 * Names the four kinds of value that step configuration data can take: bool, int, float and
 * string.
 */
namespace NorriVan.CommonStep
{
    /// <summary>
    /// 公共数据类型-步骤配置使用
    /// </summary>
    public enum CommonDatumType
    {
        BoolDatum,
        IntDatum,
        FloatDatum,
        StringDatum
    }
}
