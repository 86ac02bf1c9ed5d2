/*
 * Runs a two-dimensional multiple-choice panel for a Common2DChoosingStep. InitializeTrigger
 * copies the step's options, title and analysis, spawns one Toggle per option, and wires the
 * confirm and close buttons. The first confirm press grades the toggles, colours them, shows the
 * analysis and deducts score from the step. It then rebinds the button so that the second press
 * runs ExecuteTrigger. ExecuteTrigger fires each selected option's event, runs the response
 * behaviour, finishes the step, destroys the panel and writes the chosen value into myDatum.
 * Options and toggles are paired by index, so the toggle list must stay in the order of
 * choosable2DTriggerOptionInfos.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 通用的二维选择题触发器
    /// </summary>
    public class CommonChoosable2DTrigger : MonoBehaviour
    {
        /// <summary> 自己所在任务的接口物件 </summary>
        protected CommonMissionSrc myMissionSrc;
        /// <summary> 所属的步骤 </summary>
        internal CommonStepBase targetStep;
        /// <summary> 自身组件的画布组 </summary>
        CanvasGroup canvasGroup;
        /// <summary> 结果的上下层级 </summary>
        Transform resultTran;
        /// <summary> 结果的文本组件 </summary>
        Text resultText;
        /// <summary> 标题文本组件 </summary>
        Text titleText;
        /// <summary> 文本类型的选项的父对象 </summary>
        public Transform choosableTextTriggerOptionTranParent;
        /// <summary> 图片类型的选项的父对象 </summary>
        public Transform choosableImageTriggerOptionTranParent;
        /// <summary>文本类型选项的预制对象</summary> 
        public Transform choosableTextTriggerOptionPrefab;
        /// <summary>图片类型选项的预制对象</summary> 
        public Transform choosableImageTriggerOptionPrefab;
        /// <summary> 每个选项的具体信息 </summary>
        protected Choosable2DTriggerOptionInfo[] choosable2DTriggerOptionInfos;
        /// <summary> 解析选项 </summary>
        protected string analysisStr;
        /// <summary> 确定选项的按钮 </summary>
        public Button confimBtn;
        /// <summary> 可选择的触发器选项的具体物件 </summary>
        protected List<Toggle> choosableTriggerOptionsList = new List<Toggle>();
        /// <summary> 当前的选项的数字 </summary>
        int curSltNum = -1;
        /// <summary> 选择的选项中是否有错误答案 </summary>
        bool selectWrongAnswer = false;
        /// <summary> 未选择的选项中是否有正确的答案 </summary>
        bool unselectRightAnswer = false;
        /// <summary> 关闭按钮 </summary>
        public Button closeBtn;
        /// <summary> 步骤的响应行为 </summary>
        internal CommonResponseBehaviour responseBehaviourWhenTrigger;
        /// <summary> 触发器的数据信息 </summary>
        internal CommonDatum myDatum;

        /// <summary>
        /// 获取界面组件
        /// </summary>
        private void Awake()
        {
            // Child UI is resolved by the fixed paths "Analysis/ResultText" and "Title/Text", so
            // the prefab must contain them; otherwise Find returns null and the GetComponent calls
            // that follow throw. The result text starts hidden until an answer is confirmed.
            canvasGroup = this.transform.GetComponentInChildren<CanvasGroup>();
            resultTran = transform.Find("Analysis/ResultText");
            resultText = resultTran.GetComponent<Text>();
            titleText = transform.Find("Title/Text").GetComponent<Text>();
            resultTran.gameObject.SetActive(false);
        }

        /// <summary>
        /// 初始化触发器
        /// </summary>
        /// <param name="step"></param>
        internal virtual void InitializeTrigger(Common2DChoosingStep step)
        {
            // The mission source is searched upward from the step; ExecuteTrigger needs it later
            // to close the 2D viewer window.
            myMissionSrc = step.GetComponentInParent<CommonMissionSrc>();
            targetStep = step;
            //本触发器赋值
            choosable2DTriggerOptionInfos = step.choosable2DTriggerOptionInfos;
            analysisStr = step.analysisStr;
            titleText.text = step.titleStr;

            // With an empty option array no toggles are created, and a confirm press then finds
            // nothing ticked and shows the no-choice dialog.
            if (choosable2DTriggerOptionInfos.Length > 0)
            {
                //根据数量实例化提示物件并生成按钮与绑定方法
                if (choosable2DTriggerOptionInfos[0].optionImage != null)
                {
                    // Only the first option decides the layout: if it has an image, every option
                    // uses the image prefab; otherwise every option uses the text prefab, whatever
                    // the other options hold.
                    for (int i = 0, length = choosable2DTriggerOptionInfos.Length; i < length; i++)
                    {
                        Transform imageTriggerOptionInstantiated = Instantiate(choosableImageTriggerOptionPrefab, choosableImageTriggerOptionTranParent);
                        Toggle imageTriggerOptionToggle = imageTriggerOptionInstantiated.GetComponent<Toggle>();
                        // SetIsOnWithoutNotify clears the toggle without raising onValueChanged,
                        // so no listener fires during setup.
                        imageTriggerOptionToggle.SetIsOnWithoutNotify(false);
                        imageTriggerOptionInstantiated.Find("Image").GetComponent<Image>().sprite = choosable2DTriggerOptionInfos[i].optionImage;

                        // An image option with null text hides its TextBG strip; an empty string
                        // still shows the strip, with blank text.
                        if (choosable2DTriggerOptionInfos[i].optionText != null)
                        {
                            imageTriggerOptionInstantiated.Find("TextBG/Label").GetComponent<Text>().text = choosable2DTriggerOptionInfos[i].optionText;
                        }
                        else
                        {
                            imageTriggerOptionInstantiated.Find("TextBG").gameObject.SetActive(false);
                        }
                        // Appending in loop order, here and in the text branch, keeps toggle i
                        // paired with option info i, which ConfirmChoosedOption and ExecuteTrigger
                        // index by.
                        choosableTriggerOptionsList.Add(imageTriggerOptionToggle);
                    }
                }
                else
                {
                    for (int i = 0, length = choosable2DTriggerOptionInfos.Length; i < length; i++)
                    {
                        Transform textTriggerOptionInstantiated = Instantiate(choosableTextTriggerOptionPrefab, choosableTextTriggerOptionTranParent);
                        Toggle textTriggerOptionToggle = textTriggerOptionInstantiated.GetComponent<Toggle>();
                        textTriggerOptionToggle.SetIsOnWithoutNotify(false);
                        textTriggerOptionInstantiated.Find("Label").GetComponent<Text>().text = choosable2DTriggerOptionInfos[i].optionText;
                        choosableTriggerOptionsList.Add(textTriggerOptionToggle);
                    }
                }
            }

            // When confimBtn is not assigned, the first Button found under this object is used.
            if (confimBtn == null)
            {
                confimBtn = this.transform.GetComponentInChildren<Button>();
            }
            // The first press grades. If nothing is ticked, MsgWinManager asks first, and on
            // acceptance the answer is confirmed as an automatic completion that costs the full
            // step score. With no MsgWinManager instance, the null-conditional call is skipped and
            // the press does nothing.
            confimBtn.onClick.AddListener(() =>
            {
                if (SelectedOneOptionAtLeast())
                {
                    ConfirmChoosedOption();
                }
                else
                {
                    MsgWinManager.Instance?.ShowMsg("没做任何选择，确定的话本步骤将不能得分。确定吗？", "确定", new Action(() =>
                    {
                        ConfirmChoosedOption(true);
                    }));
                }
            });
            // Closing skips grading and scoring entirely: ClearTrigger is called on the step and
            // the panel is destroyed, so neither the option events nor FinishSelf run.
            closeBtn.onClick.AddListener(() =>
            {
                if (targetStep != null)
                {
                    (targetStep as Common2DChoosingStep).ClearTrigger();
                }
                Destroy(gameObject);
            });
        }


        /// <summary>
        /// 至少选择了一个选项
        /// </summary>
        /// <returns></returns>
        private bool SelectedOneOptionAtLeast()
        {
            // Returns true at the first ticked toggle; an empty list returns false.
            for (int i = 0, length = choosableTriggerOptionsList.Count; i < length; i++)
            {
                if (choosableTriggerOptionsList[i].isOn == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 确定选择的选项
        /// </summary>
        private void ConfirmChoosedOption(bool isAuto = false)
        {
            Debug.Log("确定选择");
            string additionalMsg = "";//扣分的额外信息

            // Each toggle is handled by case. Ticked and correct turns it green and records its
            // index. Ticked and wrong turns the background red. Unticked but correct turns the
            // background green as a missed answer. Both kinds of mistake append that option's
            // wrongMsg. Example: the answers are A and C and the user ticks A and B. A goes green
            // with curSltNum 0, B goes red, and C goes green as missed. The message is B's
            // wrongMsg followed by C's.
            for (int i = 0, length = choosableTriggerOptionsList.Count; i < length; i++)
            {
                Toggle choosableTriggerOption = choosableTriggerOptionsList[i];
                Image isOnImage = choosableTriggerOption.transform.Find("Background/Checkmark").GetComponent<Image>();
                Image backGroundImage = choosableTriggerOption.transform.Find("Background").GetComponent<Image>();

                if (choosableTriggerOption.isOn == true)
                {
                    choosable2DTriggerOptionInfos[i].isSelected = true;

                    if (choosable2DTriggerOptionInfos[i].isAnswer == true)
                    {
                        //用了正确答案，改变其颜色
                        isOnImage.color = Color.green;
                        backGroundImage.color = Color.green;
                        // When several correct options are ticked, the last one's index is kept
                        // and becomes the value written to myDatum.
                        curSltNum = i;
                    }
                    else
                    {
                        backGroundImage.color = Color.red;
                        selectWrongAnswer = true;
                        additionalMsg += choosable2DTriggerOptionInfos[i].wrongMsg;
                    }
                }
                else
                {
                    if (choosable2DTriggerOptionInfos[i].isAnswer == true)
                    {
                        backGroundImage.color = Color.green;
                        unselectRightAnswer = true;
                        additionalMsg += choosable2DTriggerOptionInfos[i].wrongMsg;
                    }
                }

                //不可点击、不可确定
                choosableTriggerOption.interactable = false;
            }
            //激活结果
            if (analysisStr != "")
            {
                // The analysis is shown only when analysisStr is not empty; otherwise the result
                // text stays hidden from Awake.
                resultTran.gameObject.SetActive(true);
                resultText.text = analysisStr;
            }

            //扣分
            if (isAuto)
            {
                // An automatic completion always deducts the full ratio, whatever was ticked.
                targetStep.MinusOperateScoreOfStepByRatio(1, "自动完成步骤扣分；");
            }
            else
            {
                // Otherwise, a wrong pick deducts the full ratio and outranks a missed answer,
                // which deducts half; a fully correct answer deducts nothing. Any collected
                // wrongMsg text replaces the default reason.
                if (selectWrongAnswer)
                {
                    targetStep.MinusOperateScoreOfStepByRatio(1, additionalMsg != "" ? additionalMsg : "选错扣分；");
                }
                else if (unselectRightAnswer)
                {
                    targetStep.MinusOperateScoreOfStepByRatio(0.5f, additionalMsg != "" ? additionalMsg : "漏选扣分；");
                }
            }

            //绑定新方法

            confimBtn.onClick.RemoveAllListeners();
            // RemoveAllListeners drops the grading listener first, so the next press advances the
            // step instead of grading again.
            confimBtn.onClick.AddListener(ExecuteTrigger);
        }

        /// <summary>
        /// 执行该触发器的步骤
        /// </summary>
        private void ExecuteTrigger()
        {
            //本窗口可动画滑出消失
            canvasGroup.GetComponent<RectTransform>().DOScale(Vector3.zero, 0.5f);//动画滑出消失
            // The panel starts a 0.5 second shrink tween while the 2D viewer is closed at once
            // through the mission source found in InitializeTrigger.
            myMissionSrc.trigger2DViewer.CloseWindow();

            //回答结束,根据回答进行后续步骤
            for (int i = 0, length = choosable2DTriggerOptionInfos.Length; i < length; i++)
            {
                // isSelected is set only during confirm, so only options ticked at grading time
                // fire their selectedEvent; an automatic completion with nothing ticked fires
                // none.
                if (choosable2DTriggerOptionInfos[i].isSelected)
                {
                    choosable2DTriggerOptionInfos[i].selectedEvent?.Invoke();
                }
            }

            //联动响应搞完
            if (responseBehaviourWhenTrigger != null)
            {
                // FinishSelf and Destroy happen through this callback; with no response behaviour
                // they follow on the next frame, after the datum below is set.
                responseBehaviourWhenTrigger.Execute(ActionAfterResponsing);
            }
            else
            {
                Invoke(nameof(ActionAfterResponsing), 0);
            }

            //修改数据
            if (myDatum != null)
            {
                // curSltNum stays -1 when no correct option was ticked, and the datum then gets
                // its right value. Otherwise the option's text is stored, or its index as a string
                // when the text is null or empty; for example, a third option without text stores
                // "2".
                if (curSltNum == -1)
                {
                    myDatum.SetRightValue();
                    return;
                }
                string optionText = choosable2DTriggerOptionInfos[curSltNum].optionText;
                if (String.IsNullOrEmpty(optionText))
                {
                    myDatum.SetValue(curSltNum.ToString(), true);
                }
                else
                {
                    myDatum.SetValue(optionText, true);
                }
            }
        }

        /// <summary>
        /// 联动响应集后进行的行为
        /// </summary>
        private void ActionAfterResponsing()
        {
            //本步骤完成
            targetStep.FinishSelf();

            //自身销毁
            Destroy(gameObject);

        }

        /// <summary>
        /// 延时销毁
        /// </summary>
        /// <returns></returns>
        IEnumerator DelayToDestroy()
        {
            //本窗口可动画滑出消失
            canvasGroup.GetComponent<RectTransform>().DOScale(Vector3.zero, 0.5f);//动画滑出消失
            // The wait matches the 0.5 second scale tween, so the object is destroyed once it has
            // shrunk.
            yield return new WaitForSeconds(0.5f);
            Destroy(gameObject);
        }

        #region 接口成员

        public GameObject MyGameObject
        {
            get
            {
                return this.gameObject;
            }
        }


        public string MyTriggerName
        {
            get
            {
                return gameObject.name;
            }
            // The name always comes from the GameObject; a value given to the setter is discarded.
            set
            {

            }
        }

        /// <summary>
        /// Automatic execution only grades, with isAuto set and the full-score penalty; stepGObj is
        /// not read. ExecuteTrigger still needs a press of the rebound confirm button.
        /// </summary>
        public void AutoExecute(GameObject stepGObj)
        {
            ConfirmChoosedOption(true);
        }

        /// <summary>
        /// Tips are shown only when a step is set and its tipsContent is neither null nor empty.
        /// </summary>
        public void ShowTips()
        {
            if (targetStep != null)
            {
                if (!String.IsNullOrEmpty(targetStep.tipsContent))
                {
                    TipsWinManager.Instance?.ShowTips(targetStep.tipsContent, 0);
                }
            }
        }

        public bool IsInteractable()
        {
            return gameObject.activeInHierarchy;
        }
        public void SetTargetStep(GameObject _stepGObj)
        {
            targetStep = _stepGObj.GetComponent<CommonStepBase>();
        }


        /// <summary>
        /// Only the confirm button is switched; the toggles and the close button keep their state.
        /// </summary>
        public void SetTriggerActive(bool v)
        {
            if (confimBtn != null)
            {
                confimBtn.interactable = v;
            }
        }
        #endregion
    }
}
