/*
 * Base for scene objects that complete steps when operated: subclasses call ExecuteTrigger from a
 * hand event. ExecuteTrigger first applies JudgeSpecialCondition, which rejects the operation and
 * deducts a quarter of the step score when the step is not active or the required tools are not
 * held. It then starts the tools, runs the response behaviour with ActionAfterResponsing as its
 * callback, and calls the OnExecuteTrigger hook. ActionAfterResponsing finishes the current step,
 * moves targetStep to the next unfinished step in targetSteps and finishes the tools. AutoExecute
 * runs the same sequence without the checks and calls OnAutoExecute instead.
 */
using GeneralBehaviour;
using GeneralCtrller;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{
    public abstract class CommonStepTrigger : Actor
    {
        /// <summary>
        /// The step currently driven. Start chooses it from targetSteps, and DriveStep advances it.
        /// </summary>
        internal CommonStepBase targetStep;

        [Header("鼠标或射线进入该物体的时候执行的行为")]
        public UnityEvent enterEvent;

        [Header("鼠标或射线离开该物体的时候执行的行为")]
        public UnityEvent exitEvent;

        [Space(10)]
        [Header("本触发器可以被操作的必要工具（CommonTool）,操作前要先抓取对应的工具，否则扣分")]
        public CommonTool[] conditionTools;

        [Header("触发后要执行的行为")]
        public CommonResponseBehaviour responseBehaviourWhenTrigger = null;
        
        /// <summary>
        /// True from the start of an execution until ActionAfterResponsing. In between, Update
        /// calls OnUpdateTrigger every frame.
        /// </summary>
        private bool triggerIsExecuting = false;

        [Header("标记触发器是否始终有效，默认不勾选意味着对应步骤操作后将失活，勾选以为着自始不会再执行后处理为失活")]
        public bool allwaysActive = false;
        /// <summary>
        /// Steps this trigger serves, filled by SetTargetStep without duplicates. Start only sees
        /// the entries added before it runs.
        /// </summary>
        protected List<CommonStepBase> targetSteps = new List<CommonStepBase>();





        protected abstract void OnAutoExecute();
        /// <summary>
        /// True when there is no response behaviour; otherwise it reports that behaviour's own
        /// HaveFinished state.
        /// </summary>
        internal bool ResponseBehaviourHaveFinished
        {
            get
            {
                if (this.responseBehaviourWhenTrigger == null)
                {
                    return true;
                }

                return this.responseBehaviourWhenTrigger.HaveFinished;
            }
        }

        /// <summary>
        /// Set by ExecuteTrigger and AutoExecute after their hooks run, unless allwaysActive is on.
        /// Subclasses use it to write their datum only once.
        /// </summary>
        public bool triggered
        {
            get;
            protected set;
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
            if (targetSteps != null && targetSteps.Count > 0)
            {
                targetStep = targetSteps[0];
            }
        }
        public override void DoWnHandEnter(Hand hand)
        {
            base.DoWnHandEnter(hand);
            enterEvent?.Invoke();
        }
        public override void DoWnHandExit(Hand hand)
        {
            base.DoWnHandExit(hand);
            exitEvent?.Invoke();
        }

        #region 特定工具时才能操作的相关方法
        /// <summary>
        /// 判断目标工具是否已在手中
        /// </summary>
        /// <param name="_hand"></param>
        /// <returns></returns>
        protected bool ConditionToolIsInHand(Hand _hand)
        {
            // A null hand passes, so calls made without a hand skip the tool check. Otherwise
            // every non-null tool must be held by this same hand. An empty array passes.
            if (_hand == null)
            {
                return true;
            }
            foreach (var tool in conditionTools)
            {
                if (tool != null)
                {
                    if (tool.curHand == null || tool.curHand != _hand)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion


        protected override void Update()
        {
            base.Update();
            if (this.triggerIsExecuting)
            {
                UpdateTrigger();
            }
        }

        protected void UpdateTrigger()
        {
            OnUpdateTrigger();
        }

        /// <summary>
        /// The response is started before OnExecuteTrigger, and triggered is set only after that
        /// hook, so the hooks still read the previous triggered value.
        /// </summary>
        protected void ExecuteTrigger(Hand _hand = null)
        {

            //增加特殊条件的判断
            if (!JudgeSpecialCondition(_hand))
            {
                return;
            }

            this.triggerIsExecuting = true;

            //对应的条件工具开始自动工作
            if (conditionTools != null)
            {
                foreach (var tool in conditionTools)
                {
                    if (tool != null)
                    {
                        tool.Work();
                    }
                }
            }

            //触发响应行为
            if (responseBehaviourWhenTrigger != null)
            {
                responseBehaviourWhenTrigger.Execute(ActionAfterResponsing);
            }

            OnExecuteTrigger();

            if (!allwaysActive)
            {
                this.triggered = true;
            }

            if (responseBehaviourWhenTrigger == null)
            {
                ActionAfterResponsing();
            }
        }

        //增加特殊条件的判断：1, 步骤的特殊性（为前置步骤时也能操作，而不是必须等到活跃步骤才能操作）2, 工具的特殊性（如泵为了操作必须工具在手中才能操作）
        protected virtual bool JudgeSpecialCondition(Hand _hand)
        {
            // Operating outside the active step deducts a quarter of the step score; with
            // fullScoreOfStep at 10, the message cites 2.5.
            if (targetStep != null && !targetStep.IsActiveStep)
            {
                SoundManager.Instance?.PlaySimpleErrorAudioClip();
                targetStep.MinusOperateScoreOfStepByRatio(1 / 4F, "当前步骤不应该做此操作，扣除该步骤内" + (targetStep.fullScoreOfStep / 4F).ToString("F1") + "分，该步骤共" + targetStep.GetFullScoreOfStep.ToString() + "分");
                return false;
            }

            if (conditionTools != null && conditionTools.Length > 0)
            {
                bool _isInHand = ConditionToolIsInHand(_hand);
                if (!_isInHand)
                {
                    var toolsNamesStr = "";
                    for (int i = 0; i < conditionTools.Length; i++)
                    {
                        // Joins the tool names with semicolons; for example, tools A and B give
                        // "A;B".
                        toolsNamesStr += (i > 0 ? ";" : "") + conditionTools[i].actorName;
                    }

                    SoundManager.Instance?.PlaySimpleErrorAudioClip();
                    if (this.targetStep != null)
                    {
                        targetStep.MinusOperateScoreOfStepByRatio(1 / 4f, "操作该触发器，需要先拾取工具(" + toolsNamesStr + ")，扣除该步骤内" + (targetStep.fullScoreOfStep / 4F).ToString("F1") + "分，该步骤共" + targetStep.GetFullScoreOfStep.ToString() + "分");
                    }
                    else
                    {
                        // Without a target step there is no score to deduct, so only a tip is
                        // shown.
                        TipsWinManager.Instance.ShowTips("操作该触发器，需要先拾取工具【" + toolsNamesStr + "】");
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs through the response behaviour's callback, or at once when there is no response
        /// behaviour.
        /// </summary>
        private void ActionAfterResponsing()
        {
            OnTriggerAfterResponse();

            // DriveStep runs after the subclass hook, so OnTriggerAfterResponse still sees the
            // step that was just operated.
            DriveStep();

            if (conditionTools != null && conditionTools.Length > 0)
            {
                foreach (var tool in conditionTools)
                {
                    tool.Finish();
                }

            }

            // Clearing the flag stops the per-frame OnUpdateTrigger calls from Update.
            this.triggerIsExecuting = false;
        }

        protected virtual void OnUpdateTrigger()
        {

        }

        protected virtual void OnExecuteTrigger()
        {

        }

        protected virtual void OnTriggerAfterResponse()
        {

        }

        /// <summary>
        /// Finishes the current step, then points targetStep at the first step in targetSteps that
        /// is not finished. For example, with [S1, S2] and S1 current, S2 becomes current. When all
        /// are finished, targetStep stays unchanged.
        /// </summary>
        private void DriveStep()
        {
            if (this.targetStep != null)
            {
                this.targetStep.FinishSelf();
            }

            for (int i = 0, len = targetSteps.Count; i < len; i++)
            {
                if (!targetSteps[i].IsFinished)
                {
                    this.targetStep = this.targetSteps[i];

                    break;
                }
            }
        }



        #region 以下为实现接口 - ITrigger 的属性和方法
        /// <summary>
        /// Checks the current target first, then the rest of targetSteps. A null argument counts as
        /// active, and an unknown step counts as inactive.
        /// </summary>
        public bool IsTargetStepActiving(GameObject stepGObj = null)
        {
            if (stepGObj == null)  //当参数步骤对象为空时，则一定是可执行该物体脚本的，
            {
                return true;
            }

            if (this.targetStep != null && this.targetStep.gameObject == stepGObj)
            {
                return this.targetStep.IsActiveStep;
            }
            else
            {
                for (int i = 0, len = targetSteps.Count; i < len; i++)
                {
                    if (this.targetSteps[i].gameObject == stepGObj)
                    {
                        return this.targetSteps[i].IsActiveStep;
                    }
                }
            }

            return false;
        }

        public GameObject MyGameObject
        {
            get => this.gameObject;
        }

        public string MyTriggerName
        {
            get => this.actorName;
        }

        /// <summary>
        /// Runs the execution sequence without JudgeSpecialCondition or the tools' Work, so no
        /// score is deducted. An inactive step is only logged, not refused.
        /// </summary>
        public void AutoExecute(GameObject stepGObj)
        {
            if (!IsTargetStepActiving(stepGObj))
            {
                Debug.Log("目标步骤尚不可执行。");
            }

            this.ShowHighlight(3, 1); //加强度的闪现提示
            this.triggerIsExecuting = true;

            //触发响应行为
            if (responseBehaviourWhenTrigger != null)
            {
                responseBehaviourWhenTrigger.Execute(ActionAfterResponsing);
            }

            OnAutoExecute();
            if (!allwaysActive)
            {
                this.triggered = true;
            }

            if (responseBehaviourWhenTrigger == null)
            {
                ActionAfterResponsing();
            }
        }
        public void ShowTips() //展示工具应该要生效的地方来提示学员
        {
            this.ShowHighlight(3, 3);
        }
        /// <summary>
        /// True when any collider is enabled on an active object; with no colliders it is false.
        /// SetTriggerActive toggles these colliders.
        /// </summary>
        public bool IsInteractable()
        {
            foreach (var collider in colliders)
            {
                if (collider.enabled && collider.gameObject.activeInHierarchy)
                {
                    return true;
                }
            }

            return false;
        }
        public void SetTargetStep(GameObject _stepGObj)
        {

            // Objects without a CommonStepBase are ignored.
            var step = _stepGObj.GetComponent<CommonStepBase>();
            if (step != null && !this.targetSteps.Contains(step))
            {
                this.targetSteps.Add(step);
            }
        }

        public void SetTriggerActive(bool v)
        {
            SetColliderActive(v);
        }

        #endregion
    }
}
