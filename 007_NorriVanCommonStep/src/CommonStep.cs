/*
 * Makes a step that is completed through a CommonStepTrigger: it hands the trigger this step's
 * GameObject as target, forwards auto-execution and tips to it, and switches the trigger's
 * GameObject off and on with the step's lock state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.CommonStep {
    public class CommonStep : CommonStepBase {
        ///<summary>本步骤对应的步骤触发器</summary>
        [Header("本步骤对应的步骤触发器")]
        public CommonStepTrigger stepTrigger;
        

        protected override void Awake() {
            base.Awake();
        }

        public override void SetTargetStepForTrigger() {
            base.SetTargetStepForTrigger();
            if (stepTrigger != null) {
                stepTrigger.SetTargetStep(this.gameObject);
            }
            else
            {
                Debug.LogWarning("没有为步骤【"+stepName+this.gameObject.name+"】指定stepTrigger");
            }
        }


        /// <summary>
        /// Called by AutoExecuteStep after the full step score has been deducted; without a trigger
        /// nothing is executed here.
        /// </summary>
        protected override void OnAutoExecuteStep()
        {
            if(stepTrigger!=null)
            {
                 stepTrigger.AutoExecute(this.gameObject);
            }
        }

        /// <summary>
        /// Replaces the base version without calling it: the trigger's tips are shown instead of
        /// myDriver's, and the text is queued through AddTips.
        /// </summary>
        internal override void ShowStepTips() {
            MinusOperateScoreOfStepByRatio(0.25f, "显示提示扣1/4的分数；");

           
            if (tipCamera != null&&GeneralCtrller.CtrllerManager.instance!=null) {

              GeneralCtrller.CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(tipCamera,tipCameraTarget);
            }

            //显示提示的时候也应提示触发该步骤的方式
            if (stepTrigger != null) {
                stepTrigger.ShowTips();
            }
            
            if(!string.IsNullOrEmpty(tipsContent))
            {
                TipsWinManager.Instance?.AddTips(tipsContent);
            }
        }



        public override void SetStepActive(bool v) {
        
            base.SetStepActive(v);
          
        }



        public override void LockStep()
        {
             base.LockStep();
              // The trigger's own GameObject is deactivated as well, which also covers a trigger
              // placed outside this step's hierarchy.
              if(stepTrigger != null)
                 stepTrigger.gameObject.SetActive(false);  
        }
        public override void UnlockStep()
        {
            base.UnlockStep();
            if(stepTrigger != null)
                  stepTrigger.gameObject.SetActive(true);  
        }

    }

}
