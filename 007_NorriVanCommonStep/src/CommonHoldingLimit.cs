/*
 * Keeps the settings that limit a hold: limit-area colliders, a rotation reference and axis
 * choices. When limitAreaCollidersEnableOnlyHolding is true, Awake disables every limit collider
 * and SetLimitActive switches them all on or off together. limitArea records whether any limit
 * collider is set, and RayOverLimitAreaCollider tests a collider by reference against the list.
 */
using GeneralCtrller;
using UnityEngine;
namespace NorriVan.CommonStep
{
    /// <summary>
    /// 交互行为的约束
    /// </summary>
    [System.Serializable]
    public class CommonHoldingLimit : MonoBehaviour
    {
        [Header("限制区域碰撞体是否仅仅在Hold本触发器的时候才可用，为true则初始和松手的时候，limitAreaColliders会自动全部失活")]
        public bool limitAreaCollidersEnableOnlyHolding=true;

        [Header("Hold拖拽的时候要限制的区域，超出则中止拖动")]
        public Collider[] limitAreaColliders;
        private bool limitArea;

        [Header("约束旋转的参考物体Transform")]
        public Transform constraintsRotRefTran;

        [Header("")]
        public HoldNormalAxis normalAxis;

        public HoldConstraints constraintByLimitAreaTran;

        internal void LimitArea()
        {

        }

        protected void Awake()
        {
            // A null or empty array both leave limitArea false.
            if (limitAreaColliders != null && limitAreaColliders.Length > 0)
            {
                limitArea = true;
            }
            else
            {
                limitArea = false;
            }
            if (limitAreaCollidersEnableOnlyHolding&& limitAreaColliders != null)
            {
                for (int i = 0, length = limitAreaColliders.Length; i < length; i++)
                {
                    limitAreaColliders[i].enabled = false;
                }
            }
        }

        /// <summary>
        /// Does nothing when limitAreaCollidersEnableOnlyHolding is false, so the colliders then
        /// keep whatever state the scene gives them.
        /// </summary>
        internal void SetLimitActive(bool isActive)
        {
            if (limitAreaCollidersEnableOnlyHolding && limitAreaColliders != null)
            {
                for(int i=0,length= limitAreaColliders.Length;i<length;i++)
                {
                    limitAreaColliders[i].enabled = isActive;
                }
            }
        }

        private bool RayOverLimitAreaCollider(Collider curCollider)
        {
            // Reference comparison only; a child collider of a listed one does not match.
            for(int i=0,length=limitAreaColliders.Length;i<length;i++)
            {
                if (curCollider == limitAreaColliders[i])
                {
                    return true;
                }
            }
            return false;
        }
    }
}
