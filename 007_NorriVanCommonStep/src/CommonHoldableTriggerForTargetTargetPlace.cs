/*
 * Marks a drop place for a dragged object: its colliders are matched against the ray hit,
 * targetPosTran gives the final pose, and Start defaults it to this transform.
 */
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 拖动某物体到某物体上的操作类型触发器中的目标位置
    /// </summary>
    public class CommonHoldableTriggerForTargetTargetPlace:Actor
    {
        [Header("放置后是否要绑定到目标物体上")]
        public bool setParentAfterPlacing = true;

        [Header("目标位置最终要放置的位置的参考Transform,为空即为本物体Transform")]
        public Transform targetPosTran;

        /// <summary>
        /// Once set, later drops here are refused.
        /// </summary>
        internal bool hasBeenTriggered;

        protected override void Start()
        {
            base.Start();
            if(targetPosTran == null)
            {
                targetPosTran = transform;
            }
        }

    }
}
