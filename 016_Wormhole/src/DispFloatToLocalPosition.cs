/*
 * Drives a transform's local position, relative to its parent, from a float on one, two or all
 * three axes as targetAxis selects. Start resolves the target in this order: the assigned field,
 * then a scene lookup by name, then this object's own transform. It also records the starting
 * local position for Reset. With floatIsDelta set, Show moves the selected coordinates by the
 * value; otherwise it places them at the value.
 */
using UnityEngine;



namespace Wormhole
{
    /// <summary>
    /// 浮点数转局部坐标位置
    /// </summary>
    public class DispFloatToLocalPosition : DisplayBase
    {
        [Header("要驱动的目标物体")]
        public Transform targetTransform;
        [Header("如果targetTransform初始设置为空，脚本会自动按照该名字进行检索，设置找到的第一个同名Transform作为目标物体")]
        public string targetTransformName;
        [Header("要驱动的轴")]
        public Axis targetAxis;
        [Header("要呈现的数字是增量还是直接赋值，勾选表示是增量")]
        public bool floatIsDelta;

        /// <summary>
        /// Renaming affects only lookups that happen while targetTransform is still null.
        /// </summary>
        public string TargetTransformName
        {
            get => targetTransformName;
            set => targetTransformName = value;
        }

        /// <summary>
        /// Local position captured in Start; Reset moves the target back there.
        /// </summary>
        Vector3 oriValue;



        public void Show(float value)
        {
            // The lookup is repeated here for calls made while the target is null, such as before
            // Start or after the object has been destroyed.
            if (targetTransform == null)
            {
                var tg = GameObject.Find(targetTransformName);
                if (tg != null)
                {
                    targetTransform = tg.transform;
                }
            }
            if (targetTransform == null)
            {
                // Without a target the call returns before OnStartShow, so nothing changes.
                return;
            }

            OnStartShow();

            switch (targetAxis)
            {
                case Axis.X:
                    // With delta off, x is set to the value: value 2 puts x at 2 whatever it was.
                    // With delta on, x at 1 and value 2 gives 3.
                    targetTransform.localPosition = new Vector3(floatIsDelta ? targetTransform.localPosition.x + value : value,
                        targetTransform.localPosition.y, targetTransform.localPosition.z);
                    break;
                case Axis.Y:
                    targetTransform.localPosition = new Vector3(targetTransform.localPosition.x,
                        floatIsDelta ? targetTransform.localPosition.y + value : value, targetTransform.localPosition.z);
                    break;
                case Axis.Z:
                    targetTransform.localPosition = new Vector3(targetTransform.localPosition.x, targetTransform.localPosition.y,
                        floatIsDelta ? targetTransform.localPosition.z + value : value);
                    break;
                // XZ moves both horizontal coordinates by the same amount and leaves y unchanged.
                case Axis.XZ:
                    targetTransform.localPosition = new Vector3(
                        floatIsDelta ? targetTransform.localPosition.x + value : value,
                       targetTransform.localPosition.y, 
                       floatIsDelta ? targetTransform.localPosition.z + value : value);
                    break;
                case Axis.XY:
                    targetTransform.localPosition = new Vector3(
                       floatIsDelta ? targetTransform.localPosition.x + value : value,
                       floatIsDelta ? targetTransform.localPosition.y + value : value,
                       targetTransform.localPosition.z);
                    break;
                case Axis.YZ:
                    targetTransform.localPosition = new Vector3(
                       targetTransform.localPosition.x, 
                       floatIsDelta ? targetTransform.localPosition.y + value : value, 
                       floatIsDelta ? targetTransform.localPosition.z + value : value);
                    break;
                // Any Axis value not matched above applies the value to x, y and z alike; delta 1
                // from (0, 2, 4) gives (1, 3, 5).
                default:
                    targetTransform.localPosition = new Vector3(
                        floatIsDelta ? targetTransform.localPosition.x + value : value,
                        floatIsDelta ? targetTransform.localPosition.y + value : value,
                        floatIsDelta ? targetTransform.localPosition.z + value : value);
                    break;
            }
        }

        void Start()
        {
            if (targetTransform == null)
            {
                // GameObject.Find searches active objects only and returns the first one with the
                // name, so duplicate names make the choice uncertain.
                if (!string.IsNullOrEmpty(targetTransformName))
                {
                    var tg = GameObject.Find(targetTransformName);
                    if (tg != null)
                    {
                        targetTransform = tg.transform;
                    }
                }
                if (targetTransform == null)
                {
                    // When the name lookup also fails, the component drives its own transform.
                    targetTransform = this.transform;
                }
            }

            if (targetTransform != null)
            {
                // Captured after the target is resolved, so Reset restores the object that is
                // actually driven.
                oriValue = targetTransform.localPosition;
            }
        }

        public override void Reset()
        {
            if (targetTransform != null)
            {
                targetTransform.localPosition = oriValue;
            }
        }
    }
}
