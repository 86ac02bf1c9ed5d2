/*
 * Step trigger with one correct object and several distractor objects. Releasing on this object
 * runs ExecuteTrigger, while releasing on a CommonSelectableStepTriggerWrongOption calls
 * ChooseWrong, which deducts half the step score. After a correct or automatic execution, the
 * distractors can be destroyed so they do not stay beyond this step.
 */
using GeneralBehaviour;
using GeneralCtrller;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.CommonStep
{
    //可选择触发器 - 一般用于辐射仪量程选择、测量数据等有正确选项和干扰项有选择性的步骤
    public class CommonSelectableStepTrigger : CommonStepTrigger
    {

        [Header("可选择触发器的干扰选项")]
        public CommonSelectableStepTriggerWrongOption[] wrongOptions = null;

        [Header("本触发器所对应的干扰项是否仅仅在本步骤中显示，为true的话步骤完成会自动隐藏")]
        public bool interferenceOptionsOnlyExistInThisStep = true;

        [Header("触发改变的实验数据，一般为CommonBoolDatum")]
        public CommonBoolDatum triggerDatum = null;

        /// <summary>
        /// When no options are assigned, the distractors are collected from the children. Each is
        /// pointed back at this trigger so its click reaches ChooseWrong.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (wrongOptions == null)
            {
                wrongOptions = GetComponentsInChildren<CommonSelectableStepTriggerWrongOption>();
            }
            if (wrongOptions != null)
            {
                for (int i = 0, len = wrongOptions.Length; i < len; i++)
                {
                    wrongOptions[i].mySelectableTrigger = this;
                }
            }
        }
        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);

            ExecuteTrigger(hand);
        }

        /// <summary>
        /// Plays the error sound, deducts half of the step score with the given message or a
        /// default one, and flashes this correct object as a hint. For example, a 10-point step
        /// loses 5. Without a target step, only the sound and the highlight happen.
        /// </summary>
        internal void ChooseWrong(string _wrongMsg = "")
        {

            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.PlaySimpleErrorAudioClip();
            }
            //考核成绩-50%
            if (targetStep != null)
            {
                targetStep.MinusOperateScoreOfStepByRatio(0.5f, string.IsNullOrEmpty(_wrongMsg) ? "此处操作错误。扣掉一半的步骤分。" : _wrongMsg);
            }
            //重要步骤提示翻倍
            this.ShowHighlight(3, 2);
        }

        protected override void OnExecuteTrigger()
        {
            base.OnExecuteTrigger();
            // ExecuteTrigger sets triggered only after this hook returns, so this check sees the
            // state before the current execution. The first run sets the datum; later runs do so
            // only when allwaysActive keeps triggered false.
            if (triggerDatum != null && !this.triggered)
            {
                triggerDatum.SetRightValue();
            }

            if (this.interferenceOptionsOnlyExistInThisStep)
            {
                for (int i = 0, len = this.wrongOptions.Length; i < len; i++)
                {
                    // Unity's null comparison also treats destroyed objects as null, so entries
                    // that were already removed are skipped.
                    if (this.wrongOptions[i] != null && this.wrongOptions[i].gameObject != null)
                    {
                        Destroy(this.wrongOptions[i].gameObject);
                    }
                }
            }

        }

        //如果步骤自动化执行时执行
        protected override void OnAutoExecute()
        {
            base.ShowHighlight(3, 1);
            if (triggerDatum != null && !this.triggered)
            {
                triggerDatum.SetRightValue();
                TipsWinManager.Instance?.ShowTips("该步骤的值已自动设置为", 3);
            }

            if (this.interferenceOptionsOnlyExistInThisStep)
            {
                for (int i = 0, len = this.wrongOptions.Length; i < len; i++)
                {
                    if (this.wrongOptions[i] != null && this.wrongOptions[i].gameObject != null)
                    {
                        Destroy(this.wrongOptions[i].gameObject);
                    }
                }
            }
        }
    }

}
