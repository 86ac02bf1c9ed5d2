/*
 * A confirm button that, when clicked, sets its datum to "true" and checks it against the expected
 * value. If the value is wrong, the current step is penalized and the value corrected before the
 * step finishes.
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
    public class UIButtonTrigger : UITrigger
    {
        [Tooltip("触发改变的实验数据，一般为TaskBoolDatum")]
        public TaskDatum triggerDatum = null;

        public Button confirmBtn;

        protected override void Start()
        {
            base.Start();
            if (confirmBtn == null)
            {
                confirmBtn = GetComponentInChildren<Button>();
            }
            // After the trigger runs, the whole trigger object is deactivated, which hides it
            // after one confirmation.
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
                triggerDatum.SetValue("true");

                if (!triggerDatum.IsRight())
                {
                    if (SoundManager.Instance != null)
                    {
                        SoundManager.Instance.PlaySimpleErrorAudioClip();
                    }
                    // A wrong value costs 1 point on the current step and is then replaced by the
                    // right one, so the tip shows both the expected and the corrected value.
                    myTaskFlowSrc.CurTask.CurStep.MinusOperateScoreOfTask(1f, "");
                    triggerDatum.SetRightValue();
                    TipsWinManager.Instance?.ShowTips("正确取值应该为： " + triggerDatum.GetRightValueString() + "，已自动帮你重新设置为：" + triggerDatum.GetValueString(), 3f);
                }
            }
        }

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
