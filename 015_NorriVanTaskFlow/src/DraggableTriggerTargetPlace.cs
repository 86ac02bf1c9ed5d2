/*
 * Marks a spot where a DraggableTrigger can be placed. WorkAtThePlace records the trigger, flags
 * the place as used and optionally reparents the trigger under targetPosTran. ReleaseMyPlace
 * clears both and returns the trigger to its original pose.
 */
using DG.Tweening;
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 可拖动的碰撞触发器的目标位置，
    /// 当可拖拽触发器到达当前位置时，
    /// 可拖拽触发器会以此为父物体，
    /// 也可以开关是否拖拽触发后设为其子节点。
    /// </summary>
    public class DraggableTriggerTargetPlace : Actor
    {
        public Transform targetPosTran;

        public bool setParentAfterPlacing = true;
        private DraggableTrigger curAttachDraggableTrigger;
        internal DraggableTrigger CurAttachDraggableTrigger
        {
            get { return curAttachDraggableTrigger; }
        }

        internal bool hasBeenTriggered;


        protected override void Start()
        {
            base.Start();

            // Without a target transform, the place itself is used.
            if (targetPosTran == null)
            {
                targetPosTran = transform;
            }
        }

        public void WorkAtThePlace(DraggableTrigger draggableTrigger)
        {
            hasBeenTriggered = true;
            curAttachDraggableTrigger = draggableTrigger;
            if (setParentAfterPlacing)
            {
                draggableTrigger.transform.SetParent(targetPosTran);
            }
        }

        /// <summary>
        /// Needs a prior WorkAtThePlace, since it uses the attached trigger.
        /// </summary>
        public void ReleaseMyPlace()
        {
            hasBeenTriggered = false;
            curAttachDraggableTrigger.SetCurPoseToOriPose();
            curAttachDraggableTrigger = null;
        }
    }
}
