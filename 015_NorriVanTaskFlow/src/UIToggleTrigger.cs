/*
 * A toggle with a confirm button for a boolean datum. The toggle state is written into the datum
 * as text and checked on confirm, with the usual error sound, 1-point deduction and correction
 * when it is wrong.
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
    public class UIToggleTrigger : UITrigger
    {
        [Tooltip("触发改变的实验数据，一般为TaskBoolDatum")]
        public TaskDatum triggerDatum = null;

        public Toggle toggle;
        public Button confirmBtn;

        protected override void Start()
        {
            base.Start();
            if (toggle == null)
            {
                toggle = GetComponentInChildren<Toggle>();
            }
            // bool.ToString yields "True" or "False" with a capital first letter, and that exact
            // text is what the datum receives.
            toggle.onValueChanged.AddListener((_value) =>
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
                // Reads isOn again on confirm, so the check does not depend on onValueChanged
                // having fired, for example when the toggle was never clicked.
                triggerDatum.SetValue(toggle.isOn.ToString());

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
        /// Automatic path: sets the right value and tells the user, with no deduction.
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
