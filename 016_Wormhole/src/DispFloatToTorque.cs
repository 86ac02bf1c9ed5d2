/*
 * Turns a float into a single push of torque on a rigidbody around one axis. Show scales the input
 * by floatToTorqueScale and puts it on X, Y or Z according to torqueAxis. It applies the torque in
 * local space by default, or in world space when relative is cleared, using forceMode. The class
 * keeps no state between calls.
 */
using UnityEngine;



namespace Wormhole
{
    /// <summary>
    /// 浮点数转添加力矩
    /// </summary>
    public class DispFloatToTorque : DisplayBase
    {
        [Header("要加力矩的目标刚体")]
        public Rigidbody targetRigidboy;
        [Header("输入的小数到力矩的缩放值，如果数值0.5，缩放值10，那力值为5")]
        public float floatToTorqueScale = 1;
        /// <summary>
        /// Defaults to true, so unless this is changed the torque follows the body's own axes.
        /// </summary>
        [Header("在局部坐标中添加力矩")]
        public bool relative = true;
        [Header("添加力的轴")]
        public AxisXYZ torqueAxis;
        [Header("力模式")]
        public ForceMode forceMode;

        /// <summary>
        /// 异步方法中调用此方法
        /// </summary>
        public void Show(float _floatValue)
        {
            // With no rigidbody, the call logs an error and returns before OnStartShow.
            if (targetRigidboy == null)
            {
                Debug.LogError("没有指定targetRigidboy");
                return;
            }

            OnStartShow();

            // The torque is input times scale: 0.5 with scale 10 gives 5 about the chosen axis,
            // and a negative input spins the opposite way.
            switch (torqueAxis)
            {
                case AxisXYZ.X:
                    // AddRelativeTorque reads the vector in the body's local axes, so it spins
                    // around its own X even when rotated. AddTorque uses world X.
                    if (relative)
                    {
                        targetRigidboy.AddRelativeTorque(new Vector3(_floatValue * floatToTorqueScale, 0, 0), forceMode);
                    }
                    else
                    {
                        targetRigidboy.AddTorque(new Vector3(_floatValue * floatToTorqueScale, 0, 0), forceMode);
                    }
                    break;
                case AxisXYZ.Y:
                    if (relative)
                    {
                        targetRigidboy.AddRelativeTorque(new Vector3(0, _floatValue * floatToTorqueScale, 0), forceMode);
                    }
                    else
                    {
                        targetRigidboy.AddTorque(new Vector3(0, _floatValue * floatToTorqueScale, 0), forceMode);
                    }
                    break;
                // Any torqueAxis value other than X and Y ends up here and spins about Z.
                default:
                    if (relative)
                    {
                        targetRigidboy.AddRelativeTorque(new Vector3(0, 0, _floatValue * floatToTorqueScale), forceMode);
                    }
                    else
                    {
                        targetRigidboy.AddTorque(new Vector3(0, 0, _floatValue * floatToTorqueScale), forceMode);
                    }
                    break;
            }

        }
    }
}
