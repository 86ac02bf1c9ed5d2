/*
 * Makes a selectable answer that counts as chosen when the hand's function button is released,
 * with optional wrong-answer objects linked back to it. Awake gives each interference option a
 * reference to this trigger. An option calls ChooseWrong, which costs half a point on the current
 * step and highlights this trigger. Executing the trigger, manually or automatically, sets the
 * linked datum and, when configured, destroys every interference option so none can be picked
 * after the step.
 */
using DG.Tweening;
using GeneralBehaviour;
using GeneralCtrller;
using NorriVan;
using NorriVan.Course;
using UnityEngine;
using UnityEngine.Events;

namespace NorriVan.TaskFlow
{
    /// <summary>
    ///  可选择触发器，目前提供选择正确，以及选项选择干扰选择过程的项
    /// </summary>
    public class SelectableTrigger : OperableTrigger
    {
        [Header("ClickableTrigger专有属性区")]
        [Tooltip("触发改变的实验数据，一般为TaskBoolDatum")]
        public TaskDatum triggerDatum;

        [Header("可选择触发器的干扰选项")]
        public SelectableTriggerInterferenceOption[] interferenceOptions;

        /// <summary>
        /// When true, both manual and automatic execution destroy all interference options.
        /// </summary>
        [Header("本触发器所对应的干扰项是否仅仅在本步骤中显示，为true的话开始会自动隐藏，步骤完成也会自动隐藏")]
        public bool interferenceOptionsOnlyExistInThisStep = true;

        protected override void Awake()
        {
            base.Awake();
            // Every array element must be assigned, since each one is written to here.
            for (int i = 0, j = interferenceOptions.Length; i < j; i++)
            {
                interferenceOptions[i].mySelectableTrigger = this;
            }
        }

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// 重写物体抬起时调用函数，当手柄抬起扳机即选择该选项进行确认 
        /// </summary>
        /// <param name="hand"></param>
        public override void DoWnFuncBtnUp(Hand hand)
        {
            base.DoWnFuncBtnUp(hand);
            ExecuteTrigger(hand);
        }

        /// <summary>
        /// 选择本触发器的干扰选项的时候调用的函数
        /// </summary>
        internal void ChooseWrong()
        {
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.PlaySimpleErrorAudioClip();
            }
            // Deducts 0.5 from the current step with an empty note, then highlights this trigger,
            // the correct choice, via ShowHighlight(3f, 2).
            myTaskFlowSrc.CurTask.CurStep.MinusOperateScoreOfTask(0.5f, "");
            base.ShowHighlight(3f, 2);
        }

        /// <summary>
        /// 子类OperableTrigger必须实现的函数，该函数会在ExecuteTrigger调用
        /// </summary>
        protected override void OnExecuteTrigger()
        {
            base.OnExecuteTrigger();
            if(triggerDatum != null)
            {
                // Selecting writes the string true; if that is not the expected value, one point
                // is deducted with the expected value in the note, and the datum is set to the
                // right value so later steps see it.
                triggerDatum.SetValue("true");
                if (!triggerDatum.IsRight())
                {
                    SoundManager.Instance?.PlaySimpleErrorAudioClip();
                    myTaskFlowSrc.CurTask.CurStep.MinusOperateScoreOfTask(1f, "正确取值应该为： " + triggerDatum.GetRightValueString() + "，已自动更正以确保后续步骤正常执行");
                    triggerDatum.SetRightValue();
                }
            }
            if (interferenceOptionsOnlyExistInThisStep)
            {
                for (int i = 0, j = interferenceOptions.Length; i < j; i++)
                {
                    Destroy(interferenceOptions[i].gameObject);
                }
            }
        }

        protected override void OnAutoExecute()
        {
            // Automatic execution applies no penalty: it highlights, writes the right value
            // directly and shows it in a 3-second tip.
            base.ShowHighlight(3f, 1);
            if (triggerDatum != null)
            {
                triggerDatum.SetRightValue();
                TipsWinManager.Instance?.ShowTips("该步骤的值以自动设置为" + triggerDatum.GetValueString(), 3f);
            }
            if (interferenceOptionsOnlyExistInThisStep)
            {
                for (int i = 0, j = interferenceOptions.Length; i < j; i++)
                {
                    Destroy(interferenceOptions[i].gameObject);
                }
            }
        }

    }
}
