/*
 * Marks a spot where a grabbed object can be put. targetPosTran falls back to the spot's own
 * transform in Start, and hasBeenTriggered records whether the spot is taken.
 */
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 被拖放触发器的目标区
    /// </summary>
    public class GrabbableTriggerTargetPlace : Actor
    {
        public Transform targetPosTran;                 //目标位置的控制点
        [Tooltip("抓取式触发器，在触发后是否要设置为triggerable的子物体")]
        public bool setParentAfterPlacing = true;       //触发完成后是否要设置为triggerable的子物体
        private GrabbableTrigger curWorkingGrabTrigger;
        internal GrabbableTrigger CurWorkingGrabTrigger { get { return curWorkingGrabTrigger; } }
        internal bool hasBeenTriggered;                 //标定是否已经触发过了

        void Start()
        {
            if (targetPosTran == null)
            {
                targetPosTran = transform;
            }
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void WorkAtThePlace(GrabbableTrigger grabTrigger)
        {
            // WorkAtThePlace and ReleaseMyPlace set or clear the flag together with the occupying
            // trigger. GrabbableTrigger writes the flag directly.
            hasBeenTriggered = true;
            curWorkingGrabTrigger = grabTrigger;
        }

        public void ReleaseMyPlace()
        {
            hasBeenTriggered = false;
            curWorkingGrabTrigger = null;
        }
    }
}
