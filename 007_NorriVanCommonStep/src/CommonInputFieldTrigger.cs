/*
 * Builds the 2D form for an input-field step, one prefab row per item, each with an optional title
 * and a voice-to-text button. InitializeTrigger must run once after the panel is created; it fills
 * the rows and wires the buttons. Confirm locks the rows and grades every item that has standard
 * answers. A wrong answer deducts the step score, shows the collected analysis and rebinds confirm
 * so the next press continues; otherwise ExecuteTrigger runs at once. ExecuteTrigger writes each
 * value to its datum, closes the panel and finishes the step after the response behaviour, while
 * close clears the step's trigger without finishing it.
 */
using GeneralBehaviour;
using GeneralCtrller;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using NorriVan;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 输入等操作类型实例对应的触发器实例脚本
    /// </summary>
    public class CommonInputFieldTrigger : MonoBehaviour
    {
        /// <summary>
        /// Found among the step's parents in InitializeTrigger; ExecuteTrigger closes its
        /// trigger2DViewer window.
        /// </summary>
        protected CommonMissionSrc myMissionSrc;
        internal CommonInputFieldStep targetStep;

        /// <summary>
        /// First CanvasGroup found in this object or its children; ExecuteTrigger scales its
        /// RectTransform to zero.
        /// </summary>
        private CanvasGroup canvasGroup;
        internal Actor myConfirmActor;      //触发这次条选择的判断新的选择的操作
        protected Transform triggerCamTarget;

        public Text titleText;
        public Transform inputFieldItemsTranParent;
        public Transform inputFieldItemWithTitlePrefab;
        public Transform inputFieldItemPrefab;
        /// <summary>
        /// Index i matches step.inputItemInfoList[i]; ConfirmInputInfo grades only when the counts
        /// are equal.
        /// </summary>
        private List<InputField> inputFieldsList = new List<InputField>();

        /// <summary>
        /// Wrong items' analyses are appended with no separator, e.g. "A；" and "B；" give "A；B；";
        /// concatenation turns the starting null into a string.
        /// </summary>
        private string analysisStr;
        public Button confimBtn;
        public Button closeBtn;
        private Transform analysisTran;
        private Text analysisText;

        /// <summary>
        /// Both flags are only ever set to true, by ConfirmInputInfo.
        /// </summary>
        private bool haveStandardAnswer;
        private bool answerWrong;

        private void Awake()
        {
            canvasGroup = transform.GetComponentInChildren<CanvasGroup>();
            // Bottom/Analysis stays hidden until an answer is wrong; if the child is absent,
            // analysisTran stays null.
            analysisTran = transform.Find("Bottom/Analysis");
            if (analysisTran != null)
            {
                analysisText = analysisTran.Find("AnalysisText").GetComponent<Text>();
                analysisTran.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Each call adds rows and listeners again, so calling it twice duplicates both.
        /// </summary>
        internal virtual void InitializeTrigger(CommonInputFieldStep step)
        {
            myMissionSrc = step.GetComponentInParent<CommonMissionSrc>();
            targetStep = step;
            titleText.text = step.titleStr;
            if (step.inputItemInfoList != null && step.inputItemInfoList.Count > 0)
            {
                for (int i = 0, length = step.inputItemInfoList.Count; i < length; i++)
                {
                    Transform inputFieldItemTran;
                    // An empty title picks the plain row prefab; otherwise the titled prefab is
                    // used and its Title text is filled.
                    if (string.IsNullOrEmpty(step.inputItemInfoList[i].title))
                    {
                        inputFieldItemTran = Instantiate(inputFieldItemPrefab, inputFieldItemsTranParent);
                    }
                    else
                    {
                        inputFieldItemTran = Instantiate(inputFieldItemWithTitlePrefab, inputFieldItemsTranParent);
                        inputFieldItemTran.Find("Title").GetComponent<Text>().text = step.inputItemInfoList[i].title;
                    }
                    InputField inputField = inputFieldItemTran.Find("InputField").GetComponent<InputField>();
                    // The item's inputFieldAreaHeight becomes the field's minimum layout height.
                    inputField.GetComponent<LayoutElement>().minHeight = step.inputItemInfoList[i].inputFieldAreaHeight;
                    inputFieldsList.Add(inputField);
                    MultiButton voiceBtn = inputFieldItemTran.Find("Panel/VoiceBtn").GetComponent<MultiButton>();
				    if (voiceBtn!=null)
                    {
                        // Pressing starts speech-to-text. The first callback writes the recognised
                        // text into this row's field, which is declared inside the loop so each
                        // row keeps its own; the third shows its string as a tip.
                        voiceBtn.onClickDown?.AddListener(delegate
                        {
                            if (SoundManager.Instance != null)
                            {
                                SoundManager.Instance.StartTranVoiceToString(
                                (string str)=> 
                                { 
                                    inputField.text = str; 
                                },
                                null,
                                (string str) => 
                                { 
                                    TipsWinManager.Instance.ShowTips(str); 
                                });
                            }
                            else
                            {
                                TipsWinManager.Instance.ShowTips("当前环境不支持语音转换文本，请发布后在ImageSpace客户端进行尝试");
                            }
                        });
                        // Releasing or cancelling the press ends recognition.
                        voiceBtn.onClickUp?.AddListener(delegate
                        {
                            if (SoundManager.Instance != null)
                            {
                                SoundManager.Instance.EndTranVoiceToString();
                            }
                        });
                        voiceBtn.onClickCancel?.AddListener(delegate
                        {
                            if (SoundManager.Instance != null)
                            {
                                SoundManager.Instance.EndTranVoiceToString();
                            }
                        });
                    }
                }
            }
            if (confimBtn == null)
            {
                // Without an assigned button, the first Button found in the children serves as
                // confirm.
                confimBtn = transform.GetComponentInChildren<Button>();
            }
            confimBtn.onClick.AddListener(delegate
            {
                // With a field left empty, submission only happens from the dialog's confirm
                // callback; if there is no MsgWinManager instance, pressing does nothing.
                if (InputAllField())
                {
                    ConfirmInputInfo();
                }
                else
                {
                    MsgWinManager.Instance?.ShowMsg("存在没有输入的项，确定的话会影响本步骤的得分。确定吗？",
                        "确定",
                        delegate
                        {
                            ConfirmInputInfo();
                        });
                }
            });
            closeBtn.onClick.AddListener(delegate
            {
                // Accepting clears the step's trigger and destroys the panel without finishing the
                // step.
                MsgWinManager.Instance?.ShowMsg("退出窗口意味着放弃本次输入，本步骤并未完成。确定吗？",
                        "确定",
                        delegate
                        {
                            if (targetStep != null)
                            {
                                targetStep.ClearTrigger();
                            }
                            Destroy(gameObject);
                        });
            });
        }

        /// <summary>
        /// 是不是已经输入了所有字段
        /// </summary>
        /// <returns></returns>
        private bool InputAllField()
        {
            for (int i = 0, length = inputFieldsList.Count; i < length; i++)
            {
                // Only empty text counts as missing; whitespace passes, and an empty list returns
                // true.
                if (string.IsNullOrEmpty(inputFieldsList[i].text))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 确定输入的信息
        /// </summary>
        private void ConfirmInputInfo(bool isAuto=false)
        {
            Debug.Log("确定提交");
            // Locking and grading need matching, non-zero counts; otherwise no row is locked or
            // graded and control falls through.
            if (targetStep.inputItemInfoList != null 
                && targetStep.inputItemInfoList.Count > 0
                && targetStep.inputItemInfoList.Count == inputFieldsList.Count)
            {
                for (int i = 0, length = targetStep.inputItemInfoList.Count; i < length; i++)
                {
                    inputFieldsList[i].interactable = false;
                    if (inputFieldsList[i].transform.parent != null)
                    {
                        Transform panelTran = inputFieldsList[i].transform.parent.Find("Panel");
                        if (panelTran != null)
                        {
                            CanvasGroup panelCanvasGroup = panelTran.GetComponent<CanvasGroup>();
                            if (panelCanvasGroup == null)
                            {
                                // A CanvasGroup is added when missing so the whole Panel, voice
                                // button included, can be made non-interactive.
                                panelCanvasGroup = panelTran.gameObject.AddComponent<CanvasGroup>();
                            }
                            panelCanvasGroup.interactable = false;
                        }
                    }
                    // Items without standard answers are never graded and cannot make the answer
                    // wrong.
                    if (targetStep.inputItemInfoList[i].standardAnswers!=null&&targetStep.inputItemInfoList[i].standardAnswers.Count>0)
                    {
                        haveStandardAnswer = true;
                        targetStep.inputItemInfoList[i].answerRight = false;
                        for (int j = 0, length1 = targetStep.inputItemInfoList[i].standardAnswers.Count; j < length1; j++)
                        {
                            // Exact, case-sensitive string equality: "5 " does not match "5".
                            if (targetStep.inputItemInfoList[i].standardAnswers[j]==inputFieldsList[i].text)
                            {
                                targetStep.inputItemInfoList[i].answerRight = true;
                                break;
                            }
                        }
                        if (!targetStep.inputItemInfoList[i].answerRight)
                        {
                            //证明这个字段回答错误了
                            answerWrong = true;
                            analysisStr += targetStep.inputItemInfoList[i].analysisStr;
                        }
                    }
                }
            }
            if (isAuto)
            {
                // Auto completion deducts at ratio 1 whatever the answers were and skips the
                // analysis view.
                targetStep.MinusOperateScoreOfStepByRatio(1, "自动完成本步骤扣分；");
                ExecuteTrigger();
                return;
            }
            // A wrong item costs the score even when it has no analysis text; the deduction
            // message then falls back to a plain one.
            if (haveStandardAnswer && answerWrong)
            {
                targetStep.MinusOperateScoreOfStepByRatio(1, analysisStr != "" ? analysisStr : "回答错误扣分；");
                // The analysis is shown and confirm is rebound, so the next press goes straight to
                // ExecuteTrigger with the rows still locked.
                analysisTran.gameObject.SetActive(true);
                analysisText.text = analysisStr;
                confimBtn.onClick.RemoveAllListeners();
                confimBtn.onClick.AddListener(ExecuteTrigger);
            }
            else
            {
                ExecuteTrigger();
            }
        }

        /// <summary>
        /// 执行输入操作之后的响应动作
        /// </summary>
        private void ExecuteTrigger()
        {
            // The shrink tweens over 0.5 s, while the viewer window closes at once.
            canvasGroup.GetComponent<RectTransform>().DOScale(Vector3.zero, 0.5f);
            myMissionSrc.trigger2DViewer.CloseWindow();
            // Each item with a datum receives its row's text, empty text included, matched by
            // index to inputFieldsList.
            for (int i = 0, length = targetStep.inputItemInfoList.Count; i < length; i++)
            {
                if (targetStep.inputItemInfoList[i].targetDatum != null)
                {
                    string value = inputFieldsList[i].text;
                    if (!string.IsNullOrEmpty(value))
                    {
                        targetStep.inputItemInfoList[i].targetDatum.SetValue(value, true);
                    }
                    else
                    {
                        targetStep.inputItemInfoList[i].targetDatum.SetValue(value, true);
                    }
                }
            }
            // The step finishes through the response behaviour's callback, or at once when there
            // is no response behaviour.
            if (targetStep.responseBehaviourWhenTrigger != null)
            {
                targetStep.responseBehaviourWhenTrigger.Execute(ActionAfterResponsing);
            }
            else
            {
                ActionAfterResponsing();
            }

        }

        /// <summary>
        /// 触发x触发后的行为结束后的动作
        /// </summary>
        private void ActionAfterResponsing()
        {
            // The step is finished before this panel is destroyed.
            targetStep.FinishSelf();
            Destroy(gameObject);
        }


        /// <summary>
        /// 2D触发器所在的游戏物体
        /// </summary>
        public GameObject MyGameObject
        {
            get
            {
                return gameObject;
            }
        }
        /// <summary>
        /// 自定义2D栏目子类在列表中显示的名称
        /// </summary>
        public string MyTriggerName
        {
            get
            {
                return gameObject.name;
            }
            set
            {

            }
        }

        /// <summary>
        /// 设置这个触发器所对应的目标挂载触发器的步骤
        /// </summary>
        /// <param name="_stepGObj"></param>
        public void SetTargetStep(GameObject _stepGObj)
        {
            // Only targetStep is replaced; myMissionSrc keeps whatever InitializeTrigger found.
            targetStep = _stepGObj.GetComponent<CommonInputFieldStep>();
        }

    }
}
