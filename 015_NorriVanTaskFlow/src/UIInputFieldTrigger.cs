/*
 * An input field with a confirm button. Typed text goes into the datum, and confirming checks it
 * against the expected value. If it differs, an error sound plays, 1 point is deducted from the
 * current step and the right value is restored.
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
    public class UIInputFieldTrigger : UITrigger
    {
        [Tooltip("触发改变的实验数据，一般为TaskIntDatum、TaskFloatDatum、TaskStringDatum")]
        public TaskDatum triggerDatum = null;

        public InputField inputField;
        public Button confirmBtn;

        protected override void Start()
        {
            base.Start();
            if (inputField == null)
            {
                inputField = GetComponentInChildren<InputField>();
            }
            // onEndEdit fires when editing finishes, so the datum is not updated on each
            // keystroke.
            inputField.onEndEdit.AddListener((_value) =>
            {
                if (triggerDatum != null)
                {
                    triggerDatum.SetValue(_value);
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
                // The field's text is read again on confirm, which covers the case where the
                // button is pressed before the edit has ended.
                triggerDatum.SetValue(inputField.text);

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
        /// Used by AutoExecuteTrigger: fills in the right value and shows it for 3 seconds, without
        /// any penalty.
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
