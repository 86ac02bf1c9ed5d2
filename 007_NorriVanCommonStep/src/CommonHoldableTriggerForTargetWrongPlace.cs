/*
 * Marks a distractor place. A held object snaps to its targetPosTran while the ray hits its
 * colliders, but release there is refused; Start defaults targetPosTran to this transform.
 */
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 拖动某物体到某物体上的操作类型触发器中的干扰项位置
    /// </summary>
    public class CommonHoldableTriggerForTargetWrongPlace : Actor
    {
        [Header("目标位置最终要放置的位置的参考Transform,为空即为本物体Transform")]
        public Transform targetPosTran;

        protected override void Start()
        {
            base.Start();
            if (targetPosTran == null)
            {
                targetPosTran = transform;
            }
        }

    }
}
