/*
 * Declares conversion of operation data to HTTP POST parameter text, both as an interface and as
 * an abstract MonoBehaviour.
 */
using UnityEngine;

namespace NorriVan.Course
{
    /*教学资源操作数据转换抽象接口*/
    public interface ISrcOpDataTransfer
    {
        string TransformDataToHTTPPostPara(object obj, int type);
    }

    //用于提供教学资源数据转换逻辑的向上兼容
    public abstract class SrcOpDataTransfer : MonoBehaviour
    {
        //抽象接口，用于添加扩展
        public abstract string TransformDataToHTTPPostPara(object obj, int type);
    }
}
