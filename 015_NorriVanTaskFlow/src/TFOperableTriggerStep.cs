/*
 * Binds a task step to an OperableTrigger assigned in the inspector and manages its activation and
 * highlighting. InitializeStep registers this step with the trigger, makes sure the trigger's
 * GameObject carries an Outlinable, adds that outline once to tipsHighlightersList, and passes on
 * triggerCam with triggerCamTarget when a camera is set. OnEnter activates the trigger object, and
 * OnAutoExecute and OnSubmitStep forward to the trigger. The highlight methods also light up or
 * clear the target places of grabbable and draggable triggers.
 */
using UnityEngine;
using NorriVan;
using GeneralBehaviour;
using GeneralCtrller;
using EPOOutline;


namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 用户操作步骤
    /// </summary>
    public class TFOperableTriggerStep : TFStep
    {
        [Tooltip("该步骤需要触发的步骤触发器")]
        [Space(10)]
        public OperableTrigger myStepTrigger;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitializeStep()
        {
            if (myStepTrigger != null)
            {
                myStepTrigger.AddTargetStep(this);
            }
            else
            {
                // Returning here skips the outline and camera setup, so a step without a trigger
                // gets neither.
                Debug.LogError(transform.name + "物体所在的步骤没有设置步骤对应的触发器（myStepTrigger）");
                return;
            }
            // An Outlinable is added when missing, so the highlight list can hold an outline for
            // this trigger.
            Outlinable ColliderOutlinable = myStepTrigger.gameObject.GetComponent<Outlinable>();
            if (ColliderOutlinable == null)
            {
                ColliderOutlinable = myStepTrigger.gameObject.AddComponent<Outlinable>();
            }

            // The Contains check keeps the outline from being listed twice.
            if (!tipsHighlightersList.Contains(ColliderOutlinable))
            {
                tipsHighlightersList.Add(ColliderOutlinable);
            }
            if (triggerCam != null)
            {
                myStepTrigger.SetTriggerCam(triggerCam, triggerCamTarget);
            }
        }

        protected override void OnEnter()
        {
            base.OnEnter();
            if (myStepTrigger != null)
            {
                myStepTrigger.gameObject.SetActive(true);
            }
            else
            {
                Debug.Log("本操作步骤并没有指定操作触发器");
            }

        }

        protected override void OnAutoExecute()
        {
            // Assumes myStepTrigger is assigned; unlike OnEnter, there is no null check here.
            myStepTrigger.AutoExecute();
        }

        protected override void OnSubmitStep()
        {
            base.OnSubmitStep();
            // Only triggers whose GameObject has a component implementing ISubmitTriggerManually
            // get the extra submit call; for others, submitting does nothing beyond the base.
            var selfSubmitTrigger = myStepTrigger.GetComponent<ISubmitTriggerManually>();
            if (selfSubmitTrigger != null)
            {
                selfSubmitTrigger.OnSubmitTriggerManually();
            }
        }

        protected override void ShowHighLighter(float duration = 0f)
        {
            // The base always receives 0, whatever duration was asked for.
            base.ShowHighLighter(0);

            if (myStepTrigger == null)
            {
                Debug.Log("没指定myStepTrigger");
                return;
            }
            
            ///如果触发器是一个抓取型或者放置型的物体(包含有GrabbableSetDrop的组件)
            if (myStepTrigger is GrabbableTrigger)
            {
                var grabbPlaceTemp = (myStepTrigger as GrabbableTrigger);
                // Each target place is highlighted with the arguments 3 and 3; an empty
                // targetPlaces array highlights nothing.
                for (int i = 0, iCount = grabbPlaceTemp.targetPlaces.Length; i < iCount; i++)
                {
                    grabbPlaceTemp.targetPlaces[i].ShowHighlight(3, 3);
                }

            }
            ///如果触发器是一个可拖拽至目标型的物体(包含有GrabbableDragToTarget的组件)
            else if (myStepTrigger is DraggableTriggerToTarget)
            {
                var DragPlaceTemp = (myStepTrigger as DraggableTriggerToTarget);
                for (int i = 0, iCount = DragPlaceTemp.targetPlaces.Length; i < iCount; i++)
                {
                    DragPlaceTemp.targetPlaces[i].ShowHighlight(3, 3);
                }
            }
        }

        protected override void HideHighLighter()
        {
            base.HideHighLighter();

            // Unlike ShowHighLighter, a missing trigger is skipped here without a log.
            if (myStepTrigger != null)
            {
                ///如果触发器是一个抓取型或者放置型的物体(包含有GrabbableSetDrop的组件)
                if (myStepTrigger is GrabbableTrigger)
                {
                    var grabbPlaceTemp = (myStepTrigger as GrabbableTrigger);
                    for (int i = 0, iCount = grabbPlaceTemp.targetPlaces.Length; i < iCount; i++)
                    {
                        // Clears the same target places that ShowHighLighter lit, using the same
                        // order of type checks.
                        grabbPlaceTemp.targetPlaces[i].HideHighlight();
                    }
                }
                ///如果触发器是一个可拖拽至目标型的物体(包含有GrabbableDragToTarget的组件)
                else if (myStepTrigger is DraggableTriggerToTarget)
                {
                    var DragPlaceTemp = (myStepTrigger as DraggableTriggerToTarget);
                    for (int i = 0, iCount = DragPlaceTemp.targetPlaces.Length; i < iCount; i++)
                    {
                        DragPlaceTemp.targetPlaces[i].HideHighlight();
                    }
                }
            }

        }
    }

}
