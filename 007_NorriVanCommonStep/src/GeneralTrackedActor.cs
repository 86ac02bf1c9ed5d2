/*
 * Tracks a step through an assigned Actor: SetTrackingAction makes the actor's tracking action
 * call TrackSelf with trackedInfo, and Awake names an unnamed step after its GameObject.
 */
using GeneralCtrller;
using UnityEngine;

namespace NorriVan.CommonStep
{
    public class GeneralTrackedActor : GeneralTrackedObject
    {
        /// <summary>
        /// 追踪触发后记录的信息，文本
        /// </summary>
        [Header("追踪触发后记录的信息，文本")] public string trackedInfo = "";

        public Actor targetActor;

        protected override void Awake()
        {
            base.Awake();

            if (stepName == "")
            {
                stepName = "操作" + transform.name;
            }
        }

        protected override void SetTrackingAction()
        {
            // Without a target actor, no tracking action is set.
            if (targetActor != null)
            {
                targetActor.trackingAction = () =>
                {
                    TrackSelf(trackedInfo);
                };
            }
        }
    }
}
