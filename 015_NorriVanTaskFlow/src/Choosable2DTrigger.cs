/*
 * Builds a one-question choice panel from a TF2DChoosingStep, grades the answer, then applies the
 * result and finishes the step. InitializeTrigger copies the step's options, title and analysis
 * text and creates one toggle per option. It also wires the confirm button to
 * ConfirmChoosedOption. Confirming colours and locks the toggles, shows the analysis, deducts
 * score and then rebinds the same button to ExecuteTrigger. A second press therefore aligns the
 * camera, fires option events, runs the response behaviour and writes the datum. A coroutine then
 * waits for the response, calls FinishSelf on the step and fades the panel before destroying it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DG.Tweening;
using GeneralCtrller;
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.TaskFlow
{
    public class Choosable2DTrigger : MonoBehaviour
    {
        /// <summary>
        /// Found among the step's parents in InitializeTrigger; used only to reach the current step
        /// for score deductions.
        /// </summary>
        protected TaskFlowSrc myTaskFlowSrc;
        internal TFStep targetStep;

        [Tooltip("触发器预置摄像机,子物体有激活的摄像机，则运行后会自动认，子物体无激活摄像机，则可以通过拖动的方式赋值，若均无，而对应的Step存在预置的触发摄像机，则运行时Step会自动赋值给到触发器")]
        protected Camera triggerCam;
        protected Transform triggerCamTarget;

        [Header("触发摄像机设置")]
        protected bool followTriggerCamera = false;
        bool isFollowingTriggerCamera;

        CanvasGroup canvasGroup;

        public Transform choosableTextTriggerOptionTranParent;
        public Transform choosableImageTriggerOptionTranParent;

        public Transform choosableTextTriggerOptionPrefab;
        public Transform choosableImageTriggerOptionPrefab;
        /// <summary>
        /// Same array object as the step's, so isSelected flags written on confirm land in the
        /// step's own entries; entry i pairs with toggle i in choosableTriggerOptionsList.
        /// </summary>
        protected Choosable2DTriggerOptionInfo[] choosable2DTriggerOptionInfos;

        protected string analysisStr;

        public Button confimBtn;

        /// <summary>
        /// Optional; when set, Execute runs on the second press and ExecuteAfterResponsing runs
        /// after its behaviourTime.
        /// </summary>
        internal ResponseBehaviour responseBehaviourWhenTrigger;

        /// <summary>
        /// 选择后需要驱动的对应数据
        /// </summary>
        internal TaskDatum myDatum;

        Transform resultTran;
        Text resultText;
        Text titleText;

        /// <summary>
        /// 是否选择了错误选项
        /// </summary>
        bool selectWrongAnswer;
        /// <summary>
        /// 是否存在没有选择的正确选项
        /// </summary>
        bool unselectRightAnswer;

        /// <summary>
        /// Child UI is found by fixed paths, so the prefab must contain Analysis/ResultText and
        /// Title/Text; the analysis line stays hidden until confirmation.
        /// </summary>
        void Awake()
        {
            canvasGroup = transform.GetComponentInChildren<CanvasGroup>();
            resultTran = transform.Find("Analysis/ResultText");
            resultText = resultTran.GetComponent<Text>();
            titleText = transform.Find("Title/Text").GetComponent<Text>();
            resultTran.gameObject.SetActive(false);
        }

        /// <summary>
        /// Must run after Awake, since it writes to titleText found there.
        /// </summary>
        internal virtual void InitializeTrigger(TF2DChoosingStep step)
        {
            myTaskFlowSrc = step.GetComponentInParent<TaskFlowSrc>();
            targetStep = step;

            triggerCam = step.TriggerCam;
            followTriggerCamera = step.followTriggerCamera;
            choosable2DTriggerOptionInfos = step.choosable2DTriggerOptionInfos;
            analysisStr = step.analysisStr;

            titleText.text = step.titleStr;

            if (choosable2DTriggerOptionInfos.Length != 0)
            {
                // The layout is chosen from option 0 alone: if it has an image, every option uses
                // the image prefab, otherwise every option uses the text prefab.
                if (choosable2DTriggerOptionInfos[0].optionImage != null)
                {
                    for (int i = 0, c = choosable2DTriggerOptionInfos.Length; i < c; i++)
                    {
                        Transform clone = Instantiate(choosableImageTriggerOptionPrefab, choosableImageTriggerOptionTranParent);
                        Toggle toggle = clone.GetComponent<Toggle>();
                        toggle.SetIsOnWithoutNotify(false);
                        clone.Find("Image").GetComponent<Image>().sprite = choosable2DTriggerOptionInfos[i].optionImage;
                        // Image options with null text hide the caption background instead of
                        // showing an empty label.
                        if (choosable2DTriggerOptionInfos[i].optionText != null)
                        {
                            clone.Find("TextBG/Label").GetComponent<Text>().text = choosable2DTriggerOptionInfos[i].optionText;
                        }
                        else
                        {
                            clone.Find("TextBG").gameObject.SetActive(false);
                        }

                        // List order follows the info array, which grading relies on to pair
                        // toggles with infos by index.
                        choosableTriggerOptionsList.Add(toggle);
                    }
                }
                else
                {
                    for (int i = 0, c = choosable2DTriggerOptionInfos.Length; i < c; i++)
                    {
                        Transform clone = Instantiate(choosableTextTriggerOptionPrefab, choosableTextTriggerOptionTranParent);
                        Toggle toggle = clone.GetComponent<Toggle>();
                        toggle.SetIsOnWithoutNotify(false);
                        clone.Find("Label").GetComponent<Text>().text = choosable2DTriggerOptionInfos[i].optionText;
                        choosableTriggerOptionsList.Add(toggle);
                    }
                }
            }

            // Falls back to the first Button among the children when none is assigned.
            if (confimBtn == null)
            {
                confimBtn = transform.GetComponentInChildren<Button>();
            }
            confimBtn.onClick.AddListener(() => ConfirmChoosedOption());
        }

        /// <summary>
        /// Grades the current toggles like a press but always costs 1 point; it only rebinds the
        /// button, so ExecuteTrigger still waits for a press.
        /// </summary>
        public void AutoExecuteTrigger()
        {
            ConfirmChoosedOption(true);
        }

        /// <summary>
        /// Index of a ticked correct option, -1 when none; with several ticked, the highest index
        /// wins because the loop overwrites it.
        /// </summary>
        private int curSltNum = -1;
        protected List<Toggle> choosableTriggerOptionsList = new List<Toggle>();

        void ConfirmChoosedOption(bool isAuto = false)
        {
            Debug.Log("确定选择");
            for (int i = 0, c = choosableTriggerOptionsList.Count; i < c; i++)
            {
                Toggle toggle = choosableTriggerOptionsList[i];
                Image checkmarkImg = toggle.transform.Find("Background/Checkmark").GetComponent<Image>();
                Image backgroundImg = toggle.transform.Find("Background").GetComponent<Image>();
                // Ticked right answer: green checkmark and background. Ticked wrong answer: red
                // background and the wrong-choice flag. Unticked right answer: green background
                // and the missed-answer flag. Unticked wrong answers keep their colours.
                if (toggle.isOn)
                {
                    choosable2DTriggerOptionInfos[i].isSelected = true;
                    if (choosable2DTriggerOptionInfos[i].isAnswer)
                    {
                        checkmarkImg.color = Color.green;
                        backgroundImg.color = Color.green;
                        curSltNum = i;
                    }
                    else
                    {
                        backgroundImg.color = Color.red;
                        selectWrongAnswer = true;
                    }
                }
                else
                {
                    if (choosable2DTriggerOptionInfos[i].isAnswer)
                    {
                        backgroundImg.color = Color.green;
                        unselectRightAnswer = true;
                    }
                }
                // Locking stops the graded state from changing before the second press.
                toggle.interactable = false;
            }

            if (analysisStr != "")
            {
                resultTran.gameObject.SetActive(true);
                resultText.text = analysisStr;
            }


            // Auto mode costs 1. Otherwise any wrong pick costs 1, else a missed right answer
            // costs 0.5, and a fully correct answer costs nothing. For example, one right and one
            // wrong tick costs 1, not 1.5.
            if (isAuto)
            {
                myTaskFlowSrc.CurTask.CurStep.MinusOperateScoreOfTask(1);
            }
            else
            {
                if (selectWrongAnswer)
                {
                    myTaskFlowSrc.CurTask.CurStep.MinusOperateScoreOfTask(1);
                }
                else
                {
                    if (unselectRightAnswer)
                    {
                        myTaskFlowSrc.CurTask.CurStep.MinusOperateScoreOfTask(0.5f);
                    }
                }
            }

            // Clearing first keeps grading from running again; from here the button only executes
            // the trigger.
            confimBtn.onClick.RemoveAllListeners();
            confimBtn.onClick.AddListener(() => ExecuteTrigger());
        }

        void ExecuteTrigger()
        {
            // With followTriggerCamera set, only a flag is raised; otherwise the controller's head
            // is aligned to triggerCam once.
            if (triggerCam != null)
            {
                if (followTriggerCamera)
                {
                    isFollowingTriggerCamera = true;
                }
                else
                {
                    GeneralCtrller.CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(triggerCam,
                         triggerCamTarget, null);
                }
            }
            else
            {
                Debug.Log("没有设置触发预置摄像头");
            }

            // Every ticked option fires its selectedEvent, right or wrong, in array order.
            for (int i = 0, c = choosable2DTriggerOptionInfos.Length; i < c; i++)
            {
                if (choosable2DTriggerOptionInfos[i].isSelected)
                {
                    if (choosable2DTriggerOptionInfos[i].selectedEvent != null)
                    {
                        choosable2DTriggerOptionInfos[i].selectedEvent.Invoke();
                    }
                }
            }



            if (responseBehaviourWhenTrigger != null)
            {
                responseBehaviourWhenTrigger.Execute();
            }
            // With no correct option ticked, the datum takes its own right value. Otherwise it
            // takes that option's text, or the index as a string when the text is empty; for
            // example, index 2 without text gives "2".
            if (myDatum != null)
            {
                if (curSltNum == -1)
                {
                    myDatum.SetRightValue();
                }
                else
                {
                    string value = choosable2DTriggerOptionInfos[curSltNum].optionText;
                    if (string.IsNullOrEmpty(value))
                    {
                        myDatum.SetValue(curSltNum.ToString(), recordOperation: true);
                    }
                    else
                    {
                        myDatum.SetValue(value, recordOperation: true);
                    }
                }
            }
            StartCoroutine(ExecuteAfterResponsing());
        }

        /// <summary>
        /// Waits behaviourTime seconds, or until frame end when that is zero or less. Without a
        /// response behaviour, the step finishes inside the StartCoroutine call itself.
        /// </summary>
        IEnumerator ExecuteAfterResponsing()
        {
            if (responseBehaviourWhenTrigger != null)
            {
                if (responseBehaviourWhenTrigger.behaviourTime > 0)
                {
                    yield return new WaitForSeconds(responseBehaviourWhenTrigger.behaviourTime);
                }
                else
                {
                    yield return new WaitForEndOfFrame();
                }
                responseBehaviourWhenTrigger.ExecuteAfterResponsing();
            }

            if (followTriggerCamera)
            {
                isFollowingTriggerCamera = false;
            }
            DriveStep();

            StartCoroutine(DelayToDestroy());
        }

        void DriveStep()
        {
            targetStep.FinishSelf();
        }

        /// <summary>
        /// Both tweens last 0.5 s, matching the wait, so the object is destroyed as the animation
        /// ends.
        /// </summary>
        IEnumerator DelayToDestroy()
        {
            canvasGroup.DOFade(0, 0.5f);
            canvasGroup.GetComponent<RectTransform>().DOScale(Vector3.zero, 0.5f);

            yield return new WaitForSeconds(0.5f);
            Destroy(gameObject);
        }

    }
}
