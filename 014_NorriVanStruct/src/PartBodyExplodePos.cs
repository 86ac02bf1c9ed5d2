/*
 * Lets a part name a reference transform whose position becomes its exploded-view target.
 */
using DG.Tweening;
using GeneralCtrller;
using NorriVan.Course;
using UnityEngine;


namespace NorriVan.Struct
{
    public class PartBodyExplodePos : MonoBehaviour
    {
        [Header("指定爆炸的目标位置参考物体")]
        public Transform explodePosRefTransform = null;
    }
}
