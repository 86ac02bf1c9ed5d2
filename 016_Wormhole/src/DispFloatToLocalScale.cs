/*
 * Drives a transform's local scale from a float on one, two or all three axes as targetAxis
 * selects. Start resolves the target in this order: the assigned field, then a scene lookup by
 * name, then this object's own transform. It also stores the starting scale for Reset. With
 * floatIsDelta set, Show adds the value to the selected scale components; otherwise it replaces
 * them.
 */
using UnityEngine;



namespace Wormhole
{
    /// <summary>
    /// 浮点数转局部缩放
    /// </summary>
    public class DispFloatToLocalScale : DisplayBase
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
        /// A new name is used only by lookups made while targetTransform is null.
        /// </summary>
        public string TargetTransformName
        {
            get => targetTransformName;
            set => targetTransformName = value;
        }

        /// <summary>
        /// Local scale recorded in Start and restored by Reset.
        /// </summary>
        Vector3 oriValue;

        void Start()
        {
            if (targetTransform == null)
            {
                if (!string.IsNullOrEmpty(targetTransformName))
                {
                    // GameObject.Find returns the first active object with that name and ignores
                    // inactive ones.
                    var tg = GameObject.Find(targetTransformName);
                    if(tg!=null)
                    {
                        targetTransform = tg.transform;
                    }
                }
                if (targetTransform == null)
                {
                    // This falls back to the component's own transform when neither a reference
                    // nor a named object exists.
                    targetTransform = this.transform;
                }
            }

            if (targetTransform != null)
            {
                oriValue = targetTransform.localScale;
            }
        }

        public void Show(float value)
        {
            // Show repeats the name lookup for calls made while the target is null, without
            // Start's empty-name check.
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
                // With no target the call does nothing, and OnStartShow is skipped too.
                return;
            }

            OnStartShow();

            switch (targetAxis)
            {
                case Axis.X:
                    // Delta mode adds rather than multiplies: scale x 1 with value 0.5 becomes
                    // 1.5. In set mode, a value of 0 flattens the axis and a negative value
                    // mirrors it.
                    targetTransform.localScale = new Vector3(floatIsDelta ? targetTransform.localScale.x + value : value,
                        targetTransform.localScale.y, targetTransform.localScale.z);
                    break;
                case Axis.Y:
                    targetTransform.localScale = new Vector3(targetTransform.localScale.x,
                        floatIsDelta ? targetTransform.localScale.y + value : value, targetTransform.localScale.z);
                    break;
                case Axis.Z:
                    targetTransform.localScale = new Vector3(targetTransform.localScale.x, targetTransform.localScale.y,
                        floatIsDelta ? targetTransform.localScale.z + value : value);
                    break;
                case Axis.XZ:
                    targetTransform.localScale = new Vector3(
                        floatIsDelta ? targetTransform.localScale.x + value : value,
                       targetTransform.localScale.y,
                       floatIsDelta ? targetTransform.localScale.z + value : value);
                    break;
                case Axis.XY:
                    targetTransform.localScale = new Vector3(
                       floatIsDelta ? targetTransform.localScale.x + value : value,
                       floatIsDelta ? targetTransform.localScale.y + value : value,
                       targetTransform.localScale.z);
                    break;
                // YZ scales the two components by the same value and keeps x.
                case Axis.YZ:
                    targetTransform.localScale = new Vector3(
                       targetTransform.localScale.x,
                       floatIsDelta ? targetTransform.localScale.y + value : value,
                       floatIsDelta ? targetTransform.localScale.z + value : value);
                    break;
                // Any remaining Axis value sets or shifts all three components uniformly; set mode
                // with 2 gives (2, 2, 2).
                default:
                    targetTransform.localScale = new Vector3(
                        floatIsDelta ? targetTransform.localScale.x + value : value,
                        floatIsDelta ? targetTransform.localScale.y + value : value,
                        floatIsDelta ? targetTransform.localScale.z + value : value);
                    break;
            }
        }

        public override void Reset()
        {
            if (targetTransform != null)
            {
                targetTransform.localScale = oriValue;
            }
        }
    }
}
