/*
 * Drives the panel for a voice-judging step. InitializeTrigger ties the panel to a
 * CommonVoiceJudgeStep and wires its buttons for playback, re-recording, confirming and skipping.
 * Confirming uploads the clip for judging, or, when there is no clip, asks first and deducts the
 * step score. Update polls the step's judged flag and then either shows the analysis and turns
 * confirm into a finish button, or finishes at once. Finishing shrinks the panel, closes the
 * viewer window, writes resultStr to targetDatum, runs the step's response behaviour, then calls
 * FinishSelf and destroys the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using GeneralCtrller;
using NorriVan;
using DG.Tweening;
using GeneralBehaviour;

namespace NorriVan.CommonStep
{
    public class CommonVoiceJudgeTrigger : MonoBehaviour
    {
        protected CommonMissionSrc myMissionSrc;
        
        internal CommonVoiceJudgeStep targetStep;
        
        CanvasGroup canvasGroup;
        internal Actor myConfirmActor;
        protected Transform triggerCamTarget;
        
        public Transform analysisTran;
        public Text analysisText;

        public UpdateLayout updateLayout;

        public Button playVoiceBtn;
        public Button reRecordBtn;
        public Button confimBtn;
        public Button autoBtn;

        Text confirmBtnText;

        internal CommonResponseBehaviour responseBehaviourWhenTrigger;

        public GameObject MyGameObject { get { return gameObject; } }
        public string MyTriggerName { get { return gameObject.name; } set { } }

        void Awake()
        {
            // GetComponentInChildren also searches this object, so the CanvasGroup may sit on the
            // panel root. The analysis area stays hidden until ShowAnalysisText.
            canvasGroup = transform.GetComponentInChildren<CanvasGroup>();
            if (null != analysisTran)
            {
                analysisTran.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Must run before the first Update, which reads targetStep and confirmBtnText. Each call
        /// adds another set of button listeners.
        /// </summary>
        internal virtual void InitializeTrigger(CommonVoiceJudgeStep step)
        {
            myMissionSrc = step.GetComponentInParent<CommonMissionSrc>();
            targetStep = step;

            playVoiceBtn.onClick.AddListener(PlayTheRecordedVoice);
            reRecordBtn.onClick.AddListener(ReRecordVoice);
            if (null ==confimBtn)
            {
                confimBtn = transform.GetComponentInChildren<Button>();
            }
            confirmBtnText = confimBtn.GetComponentInChildren<Text>();
            confimBtn.onClick.AddListener(() =>
            {
                if (HaveVoice())
                {
                    ConfirmVoiceInfo();
                }
                else
                {
                    // With no recorded clip, a message window asks first. Accepting deducts the
                    // step score at a ratio of 1f and finishes the step without judging.
                    MsgWinManager.Instance?.ShowMsg("没有录制任何音频，确定的话会影响本步骤的得分。确定吗？", "确定", () =>
                    {
                        targetStep.MinusOperateScoreOfStepByRatio(1f, "未录制音频，扣除本步骤的分数");
                        ExecuteTrigger();

                    });
                }
            });

            autoBtn.onClick.AddListener(() =>
            {                
                targetStep.MinusOperateScoreOfStepByRatio(1f, "跳过评判，扣除本步骤的分数"); 
                ExecuteTrigger();
            });

        }

         void Update()
        {
            if (targetStep.judged)
            {
                // The button text works as a one-shot guard. ConfirmVoiceInfo sets it to 评判中, and
                // once the judged result is handled it becomes 确定, so this block does not repeat
                // on later frames.
                if (confirmBtnText.text!="确定")
                {
                    if (targetStep.showAnalysis)
                    {
                        Debug.Log("显示解析");
                        ShowAnalysisText();
                        // The first listener would upload again or ask about a missing clip, so it
                        // is replaced by one that only finishes the step. The button is re-enabled
                        // because ConfirmVoiceInfo disabled it.
                        confimBtn.onClick.RemoveAllListeners();
                        confimBtn.onClick.AddListener(() =>
                        {
                            ExecuteTrigger();
                        });
                        confimBtn.interactable = true;
                    }
                    else
                    {
                        ExecuteTrigger();
                    }

                    confirmBtnText.text = "确定";
                }

            }

        }

        /// <summary>
        /// A clip of any positive length counts here, while playback needs more than 0.1 s. A 0.05
        /// s clip can therefore be confirmed but not played back.
        /// </summary>
        bool HaveVoice()
        {
            if (null!=targetStep.voiceAudioClip && targetStep.voiceAudioClip.length>0)
            {
                return true;
            }
            return false;
        }

        void ShowAnalysisText()
        {
            analysisTran.gameObject.SetActive(true);
            analysisText.text = targetStep.analysisStr;
            updateLayout.Refresh();
        }
        /// <summary>
        /// 播放录制的音频文件
        /// </summary>
        void PlayTheRecordedVoice() 
        {
            if (null!= targetStep.voiceAudioClip)
            {
                if (targetStep.voiceAudioClip.length>0.1f)
                {
                    if (null != SoundManager.Instance)
                    {
                        SoundManager.Instance?.PlayAudioClipSource(targetStep.voiceAudioClip);
                    }
                    else
                    {
                        TipsWinManager.Instance.ShowTips("录音回放仅支持在客户端上使用");
                    }
                }
                else
                {
                    Debug.Log("voiceAudioClip.length："+ targetStep.voiceAudioClip.length);
                    TipsWinManager.Instance.ShowTips("音频过短，被判别为无效音频");
                }
            }
            else
            {
                TipsWinManager.Instance.ShowTips("当前没有录制任何有效的音频");
            }

        }

        /// <summary>
        /// 重新录制音频
        /// </summary>
        void ReRecordVoice() 
        {
            // Confirming clears the stored clip, has the step clear its trigger and destroys this
            // panel; cancelling does nothing.
            MsgWinManager.Instance.ShowMsg("确定重新录制么？", "确定", 
                () =>
                {
                    Debug.Log("确定重新录制");

                    targetStep.voiceAudioClip = null;

                    if (null!= targetStep)
                    {
                        targetStep.ClearTrigger();
                    }
                    Destroy(gameObject);

                }, () =>
                {
                    
                });
        }

        /// <summary>
        /// 确认音频信息
        /// </summary>
        void ConfirmVoiceInfo(bool isAuto=false) 
        {
            if (isAuto)
            {
                targetStep.MinusOperateScoreOfStepByRatio(1f, "自动完成本步骤扣分；");
                ExecuteTrigger();
            }
            else
            {
                // Disabling the button and changing its text blocks a second upload while judging
                // is pending. The result arrives through the step's judged flag, which Update
                // reads.
                confimBtn.interactable = false;
                confirmBtnText.text = "评判中";
                Debug.Log("确定提交当前音频");

                targetStep.UploadAudioClipDataToServer();
            }

        }

        //获得正确的结果后执行的行为，产生的目标数据的赋值等。
        void ExecuteTrigger()
        {           
            // Shrinks the panel over 0.5 s while the response runs. The object is destroyed in
            // ActionAfterResponsing.
            canvasGroup.GetComponent<RectTransform>().DOScale(Vector3.zero, 0.5f);
            myMissionSrc.trigger2DViewer.CloseWindow();


            // The judged result string is copied into the step's target datum, when one is set,
            // before the response behaviour runs.
            if (null!= targetStep.targetDatum)
            {
                targetStep.targetDatum.SetValue(targetStep.resultStr, true);
            }
            // Without a response behaviour, ActionAfterResponsing is called at once.
            if(null!=targetStep.responseBehaviourWhenTrigger)
            {
                // The response receives ActionAfterResponsing as its done callback, so FinishSelf
                // and destruction wait until behaviourTime has passed and the after-behaviour
                // events have run.
                targetStep.responseBehaviourWhenTrigger.Execute(ActionAfterResponsing);
            }     
            else
            {
                ActionAfterResponsing();
            }
        }

        void ActionAfterResponsing()
        {
            targetStep.FinishSelf();
            Destroy(gameObject);
        }


        #region 方法

        /// <summary>
        /// Only sets targetStep from the GameObject's CommonVoiceJudgeStep; myMissionSrc and the
        /// button listeners still need InitializeTrigger.
        /// </summary>
        public void SetTargetStep(GameObject _stepGObj)
        {
            targetStep = _stepGObj.GetComponent<CommonVoiceJudgeStep>();
        }
        #endregion
    }
}
