/*
 * Contract exposing a resource's start timestamp, its SrcOpData record and its report text.
 */
using UnityEngine;

namespace NorriVan.Course
{
    /*资源数据的抽象接口，用于定义资源数据的访问方式*/
    public interface ISrcOpData
    {
        long StartTimeStamp { get; set; }
        /*输出包含资源相关操作数据的SrcOpData*/
        SrcOpData GetSrcOpData();

        /*获取操作数据的Report*/
        string GetReportText();
    }
}
