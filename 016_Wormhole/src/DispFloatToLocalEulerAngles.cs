/*
 * Drives a transform's local Euler angles from a float, on one, two or all three axes as
 * targetAxis selects. Start resolves the target in this order: the assigned field, then a scene
 * lookup by targetTransformName, then this object's own transform. It also records the target's
 * starting angles for Reset. Show either writes the value into the selected components or, when
 * floatIsDelta is set, adds it to them, and leaves the other components unchanged.
 */
using UnityEngine;



namespace Wormhole
{
    /// <summary>
    /// 浮点数转局部旋转（欧拉角）
    /// </summary>
    public class DispFloatToLocalEulerAngles : DisplayBase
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
        /// Changing the name matters only while targetTransform is still null, because Start and
        /// Show search by name only in that case.
        /// </summary>
        public string TargetTransformName
        {
            get => targetTransformName;
            set => targetTransformName = value;
        }

        /// <summary>
        /// Local Euler angles captured in Start once the target is settled; Reset writes them back.
        /// </summary>
        Vector3 oriValue;

        public void Show(float value)
        {
            // This covers Show running while the target is null, for example before Start or after
            // the referenced object has been destroyed, which Unity's == null reports as null.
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
                // Returning before OnStartShow means a call that finds no target has no effect at
                // all.
                return;
            }

            OnStartShow();
            

            switch (targetAxis)
            {
                case Axis.X:
                    // In delta mode, x at 30 with value 15 becomes 45. Without delta, x becomes
                    // 15. Y and z keep their current values either way.
                    targetTransform.localEulerAngles = new Vector3(floatIsDelta ? targetTransform.localEulerAngles.x + value : value,
                        targetTransform.localEulerAngles.y, targetTransform.localEulerAngles.z);
                    break;
                case Axis.Y:
                    targetTransform.localEulerAngles = new Vector3(targetTransform.localEulerAngles.x,
                        floatIsDelta ? targetTransform.localEulerAngles.y + value : value, targetTransform.localEulerAngles.z);
                    break;
                case Axis.Z:
                    targetTransform.localEulerAngles = new Vector3(targetTransform.localEulerAngles.x, targetTransform.localEulerAngles.y,
                        floatIsDelta ? targetTransform.localEulerAngles.z + value : value);
                    break;
                // For two-axis cases, the same value is written to, or added to, both named
                // components.
                case Axis.XZ:
                    targetTransform.localEulerAngles = new Vector3(
                        floatIsDelta ? targetTransform.localEulerAngles.x + value : value,
                       targetTransform.localEulerAngles.y,
                       floatIsDelta ? targetTransform.localEulerAngles.z + value : value);
                    break;
                case Axis.XY:
                    targetTransform.localEulerAngles = new Vector3(
                       floatIsDelta ? targetTransform.localEulerAngles.x + value : value,
                       floatIsDelta ? targetTransform.localEulerAngles.y + value : value,
                       targetTransform.localEulerAngles.z);
                    break;
                case Axis.YZ:
                    targetTransform.localEulerAngles = new Vector3(
                       targetTransform.localEulerAngles.x,
                       floatIsDelta ? targetTransform.localEulerAngles.y + value : value,
                       floatIsDelta ? targetTransform.localEulerAngles.z + value : value);
                    break;
                // Any other Axis value drives all three angles with the same value.
                default:
                    targetTransform.localEulerAngles = new Vector3(
                        floatIsDelta ? targetTransform.localEulerAngles.x + value : value,
                        floatIsDelta ? targetTransform.localEulerAngles.y + value : value,
                        floatIsDelta ? targetTransform.localEulerAngles.z + value : value);
                    break;
            }
        }

        void Start()
        {
            if (targetTransform == null)
            {
                // An empty name skips the search. GameObject.Find finds only active objects and
                // returns the first match by name.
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
                    // When there is no reference and no match, the last fallback is this
                    // component's own transform. That makes the target non-null after Start unless
                    // it is later destroyed.
                    targetTransform = this.transform;
                }
            }

            if (targetTransform != null)
            {
                oriValue = targetTransform.localEulerAngles;
            }
        }

        public override void Reset()
        {
            if (targetTransform != null)
            {
                targetTransform.localEulerAngles = oriValue;
            }
        }
    }
}
