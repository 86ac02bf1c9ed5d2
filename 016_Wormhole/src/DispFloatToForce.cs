/*
 * Turns a float into a single push of force on a rigidbody along one axis. Show scales the input
 * by floatToForceScale and puts it on X, Y or Z according to forceAxis. It then applies the force
 * in world space or in the body's local space according to relative, using forceMode. The class
 * keeps no state between calls.
 */
using UnityEngine;


namespace Wormhole
{
    /// <summary>
    /// 浮点数转添加力
    /// </summary>
    public class DispFloatToForce : DisplayBase
    {
        [Header("要加力的目标刚体")]
        public Rigidbody targetRigidboy;
        [Header("输入的小数到力的缩放值，如果数值0.5，缩放值10，那力值为5")]
        public float floatToForceScale = 1;
        [Header("在局部坐标中添加力")]
        public bool relative;
        [Header("添加力的轴")]
        public AxisXYZ forceAxis;
        [Header("力模式")]
        public ForceMode forceMode;


        /// <summary>
        /// 异步方法中调用此方法
        /// </summary>
        /// <param name="_floatValue"></param>
        public void Show(float _floatValue)
        {
            // With no rigidbody, the call logs an error and returns before OnStartShow, so nothing
            // else happens.
            if (targetRigidboy == null)
            {
                Debug.LogError("没有指定targetRigidboy");
                return;
            }

            OnStartShow();

            // The magnitude is input times scale: 0.5 with scale 10 gives 5 on the chosen axis,
            // and a negative input pushes the opposite way.
            switch (forceAxis)
            {
                case AxisXYZ.X:
                    // AddRelativeForce reads the vector in the body's local axes, so the push
                    // follows the body's rotation. AddForce uses world axes.
                    if (relative)
                    {
                        targetRigidboy.AddRelativeForce(new Vector3(_floatValue * floatToForceScale, 0, 0), forceMode);
                    }
                    else
                    {
                        targetRigidboy.AddForce(new Vector3(_floatValue * floatToForceScale, 0, 0), forceMode);
                    }
                    break;
                case AxisXYZ.Y:
                    if (relative)
                    {
                        targetRigidboy.AddRelativeForce(new Vector3(0, _floatValue * floatToForceScale, 0), forceMode);
                    }
                    else
                    {
                        targetRigidboy.AddForce(new Vector3(0, _floatValue * floatToForceScale, 0), forceMode);
                    }
                    break;
                // Any forceAxis value other than X and Y ends up here and pushes along Z.
                default:
                    if (relative)
                    {
                        targetRigidboy.AddRelativeForce(new Vector3(0, 0, _floatValue * floatToForceScale), forceMode);
                    }
                    else
                    {
                        targetRigidboy.AddForce(new Vector3(0, 0, _floatValue * floatToForceScale), forceMode);
                    }
                    break;
            }
            
        }



    }
}
