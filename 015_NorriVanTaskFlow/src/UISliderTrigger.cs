/*
 * A slider with a confirm button that writes the slider value as text into a numeric datum. On
 * confirm it checks the value and applies the same error sound, 1-point deduction and
 * auto-correction as the other UI triggers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using GeneralBehaviour;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 将触发操作绑定到该类，从而停止积极等待外部调用
    /// </summary>
    public class UISliderTrigger : UITrigger
    {
        [Tooltip("触发改变的实验数据，一般为TaskIntDatum、TaskFloatDatum")]
        public TaskDatum triggerDatum = null;

        public Slider slider;
        public Button confirmBtn;

        protected override void Start()
        {
            base.Start();
            if (slider == null)
            {
                slider = GetComponentInChildren<Slider>();
            }
            // Every slider move converts the float with ToString and passes that text to the
            // datum.
            slider.onValueChanged.AddListener((_value) =>
            {
                if (triggerDatum != null)
                {
                    triggerDatum.SetValue(_value.ToString());
                }
            });
            confirmBtn.onClick.AddListener(() =>
            {
                ExecuteTrigger();
                gameObject.SetActive(false);
            });
        }

        protected override void OnExecuteTrigger()
        {
            base.OnExecuteTrigger();
            if (triggerDatum != null)
            {
                // The value is converted again on confirm, so the check uses the slider's current
                // position.
                triggerDatum.SetValue(slider.value.ToString());

                if (!triggerDatum.IsRight())
                {
                    if (SoundManager.Instance != null)
                    {
                        SoundManager.Instance.PlaySimpleErrorAudioClip();
                    }
                    myTaskFlowSrc.CurTask.CurStep.MinusOperateScoreOfTask(1f, "");
                    triggerDatum.SetRightValue();
                    TipsWinManager.Instance?.ShowTips("正确取值应该为： " + triggerDatum.GetRightValueString() + "，已自动帮你重新设置为：" + triggerDatum.GetValueString(), 3f);
                }
            }
        }

        /// <summary>
        /// Sets the right value with no penalty; the step then finishes through the base class.
        /// </summary>
        protected override void OnAutoExecute()
        {
            if (triggerDatum != null)
            {
                triggerDatum.SetRightValue();
                TipsWinManager.Instance?.ShowTips("该步骤的值以自动设置为" + triggerDatum.GetValueString(), 3f);
            }
        }

    }
}
