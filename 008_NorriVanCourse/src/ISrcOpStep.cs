/*
 * Contract for objects that render a step as a string.
 */
using UnityEngine;

namespace NorriVan.Course
{
    /*教学资源数据的抽象接口*/
    public interface ISrcOpStep
    {
        string GetSrcOpStepString();
    }
}
