/*
 * A course step finished by an external driver. Awake finds an IStepDriver on
 * gameObjectDrivingStep and registers this step with it, and DriveStep finishes the step.
 * ShowUnactiveError plays an error sound and deducts a quarter of the step score.
 */
namespace NorriVan.CommonStep
{
    using UnityEngine;

    /// <summary>
    /// 指定步骤由操作者带动整个流程走向下一步
    /// </summary>
    public class CommonActorStep : CommonStepBase , IStep
    {

        [Header("本步骤对应的触发器所在物体,一般为GeneralEventActor、GeneralSourceActor、GeneralExtMediaActor系列")]
        public GameObject gameObjectDrivingStep;
        /// <summary>
        /// Both properties only report IsActiveStep.
        /// </summary>
        public override bool TrigerIsActive
        {
            get
            {
                return IsActiveStep;
            }
        }
        public bool IsActive
        {
            get
            {
                return IsActiveStep;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (gameObjectDrivingStep != null)
            {
                myDriver = gameObjectDrivingStep.GetComponent<IStepDriver>();
                if (myDriver != null)
                {
                    myDriver.SetTargetStep(this.gameObject);
                }
                else
                {
                    Debug.LogWarning("指定的stepTriggerGameObject物体" + gameObjectDrivingStep.name + "上没有找到可用的触发器");
                }
            }
            else
            {
                // A step without a driver object is deactivated and worth zero points; an object
                // lacking an IStepDriver only logs a warning and the step stays active.
                Debug.LogError("没有为“" + stepName + "”（" + this.gameObject.name + "）指定相应的触发器物体（stepTriggerGameObject）");
                IsActiveStep = false;
                scoreOfStep = 0;
            }
        }
        public void DriveStep()
        {
            FinishSelf();
        }
        
        public void ShowUnactiveError()
        {
            GeneralBehaviour.SoundManager.Instance?.PlaySimpleErrorAudioClip();
            // The deduction is the quarter rounded to one decimal, e.g. fullScoreOfStep 10 deducts
            // 2.5, and the message shows 2.5 of 10.
            MinusOperateScoreOfStepByRatio(0.25f, "当前步骤不应该做此操作，扣除该步骤内" + (fullScoreOfStep / 4).ToString("F1") + "分，该步骤共" + GetFullScoreOfStep.ToString() + "分");
        }

        /// <summary>
        /// Lock and unlock hide and show the whole driver object.
        /// </summary>
        public override void LockStep()
        {
            base.LockStep();
            if (gameObjectDrivingStep != null)
            {
                gameObjectDrivingStep.gameObject.SetActive(false);
            }
        }

        public override void UnlockStep()
        {
            base.UnlockStep();
            if (gameObjectDrivingStep != null)
            {
                gameObjectDrivingStep.gameObject.SetActive(true);
            }
        }
    }
}
