/*
 * Base class for UI triggers that complete a task step. User confirmation goes through
 * ExecuteTrigger and automatic completion through AutoExecuteTrigger. Each runs the optional
 * response behaviour, then the subclass hook, then finishes the assigned step.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using NorriVan.TaskFlow;

namespace NorriVan.TaskFlow
{
    public abstract class UITrigger : MonoBehaviour
    {
        protected TaskFlowSrc myTaskFlowSrc;

        //若该触发器属于step，则存储该step
        internal TFStep targetStep = null; //步骤确定后会订阅该触发器

        //可以无响应行为检测
        [Tooltip("触发后的响应行为，若无，可留空")]
        public ResponseBehaviour responseBehaviourWhenTrigger = null;

        protected virtual void Awake()
        {
            myTaskFlowSrc = GetComponentInParent<TaskFlowSrc>();
        }

        protected virtual void Start()
        {

        }

        public void AutoExecuteTrigger()
        {
            if (responseBehaviourWhenTrigger != null)
            {
                responseBehaviourWhenTrigger.Execute();
            }
            OnAutoExecute();
            DriveStep();
            // Destroy removes the trigger at the end of the frame, after the step has been
            // finished.
            Destroy(gameObject);
        }

        protected abstract void OnAutoExecute();

        /// <summary>
        /// Finishes the step directly, skipping the response behaviour and the subclass hook.
        /// </summary>
        public void Operate()
        {
            DriveStep();
        }

        protected virtual void ExecuteTrigger()
        {
            if (responseBehaviourWhenTrigger != null)
            {
                responseBehaviourWhenTrigger.Execute();
            }
            OnExecuteTrigger();
            DriveStep();
            
        }

        protected virtual void OnExecuteTrigger()
        {
        
        }

        //每个触发器的具体触发逻辑应该存在于该函数之前
        private void DriveStep()
        {
            targetStep.FinishSelf();
        }
    }
}
