/*
 * Runs a three-dimensional multiple-choice question for a Common3DChoosingStep. InitializeTrigger
 * spawns a CommonChoosable3DTriggerOption per option in a two-column grid, gives the confirm actor
 * a grading callback, and tells the close actor which object and step to clear. Grading asks each
 * option to show its result, reads back the mistake flags the option computed, wraps and shows the
 * analysis, and deducts score. It then rebinds the confirm actor to ExecuteTrigger. ExecuteTrigger
 * fires the selected options' events, runs the response behaviour that ends in FinishSelf and
 * destruction, and writes the chosen value into myDatum.
 */
using DG.Tweening;
using GeneralCtrller;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorriVan.CommonStep
{
    /// <summary>
    /// 通用的三维选择题触发器
    /// </summary>
    public class CommonChoosable3DTrigger : MonoBehaviour
    {
        /// <summary> 自己所在任务的接口物件 </summary>
        protected CommonMissionSrc myMissionSrc;
        /// <summary> 确定选项的对象 </summary>
        public Actor myConfirmActor;
        /// <summary> 摄像机所要看向的目标位置 </summary>
        protected Transform triggerCamTarget;
        /// <summary> 标题文本组件 </summary>
        public TextMesh titleText;
        /// <summary> 
        ///  可选择的触发器选项的父对象
        /// </summary>
        public Transform choosableTriggerOptionTranParent;
        /// <summary>
        /// 可选择的触发器选项的预制物件
        /// </summary>
        public Transform choosableTriggerOptionPrefab;
        /// <summary> 可选择的触发器选项 (预制体)</summary>
        protected List<CommonChoosable3DTriggerOption> choosable3DTriggerOptionsList = new List<CommonChoosable3DTriggerOption>();
        /// <summary> 每行结果拥有的最大字符数 </summary>
        private int resultLineLength = 18;
        /// <summary> 当前的选项的数字 </summary>
        private int curSltNum = -1;
        /// <summary> 解析选项 </summary>
        protected string analysisStr;
        /// <summary> 确定选项的按钮 </summary>
        private CommonChoosable3DTriggerConfirm choosableTriggerConfirm;
        /// <summary> 关闭按钮 </summary>
        private CommonChoosable3DTriggerClose choosable3DTriggerClose;
        /// <summary> 所属的步骤 </summary>
        internal CommonStepBase targetStep;
        /// <summary> 步骤的响应行为 </summary>
        CommonResponseBehaviour responseBehaviourWhenTrigger;
        /// <summary> 结果的上下层级 </summary>
        Transform resultTran;
        /// <summary> 选择的选项中是否有错误答案 </summary>
        bool selectWrongAnswer = false;
        /// <summary> 未选择的选项中是否有正确的答案 </summary>
        bool unselectRightAnswer = false;
        /// <summary> 是否自动完成 </summary>
        bool isAuto;
        /// <summary> 自定义数据 </summary>
        internal CommonDatum myDatum;
        /// <summary>
        /// 初始化步骤
        /// </summary>
        private void Awake()
        {
            // The Result child is optional here, but ConfirmChoosedOption uses it whenever the
            // analysis text is not empty.
            resultTran = transform.Find("Result");
            if (resultTran != null)
            {
                resultTran.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 初始化触发器
        /// </summary>
        /// <param name="step"></param>
        internal virtual void InitializeTrigger(Common3DChoosingStep step)
        {
            myMissionSrc = step.GetComponentInParent<CommonMissionSrc>();
            targetStep = step;
            // An empty analysis falls back to the step's tips content, so the result panel also
            // appears when only tips exist.
            analysisStr = step.analysisStr == "" ? step.tipsContent : step.analysisStr;
            titleText.text = step.titleStr;
            //实例化选项物件
            for (int i = 0, length = step.choosableTriggerOptionInfos.Length; i < length; i++)
            {
                Transform all3DChoosingOptionInstantiated = Instantiate(choosableTriggerOptionPrefab, choosableTriggerOptionTranParent);
                CommonChoosable3DTriggerOption all3DChoosingOption = all3DChoosingOptionInstantiated.GetComponent<CommonChoosable3DTriggerOption>();
                // Integer i / 2 gives the row and i % 2 the column. Options 0 to 3 land at (-1,
                // 0.7), (1, 0.7), (-1, -0.7) and (1, -0.7), and a fifth option lands at (-1,
                // -2.1).
                all3DChoosingOptionInstantiated.localPosition = new Vector3((i % 2 - 0.5f) * 2, (i / 2 - 0.5f) * -1.4f, 0);
                all3DChoosingOption.InitializeOption(step.choosableTriggerOptionInfos[i]);
                //隐藏的对象上的组件失效，所以这里需要手动激活
                all3DChoosingOption.enabled = true;
                // The list order matches step.choosableTriggerOptionInfos, which ExecuteTrigger
                // relies on when it looks up the text for curSltNum.
                choosable3DTriggerOptionsList.Add(all3DChoosingOption);
            }

            //获取确定按钮的脚本并绑定方法
            choosableTriggerConfirm = this.transform.GetComponentInChildren<CommonChoosable3DTriggerConfirm>();
            // With nothing selected, the callback asks first and then grades as usual. Every
            // correct option then counts as unselected, so when the question has a correct option,
            // half the score is deducted.
            choosableTriggerConfirm.DelegateConfirmAction(() =>
            {
                if (SelectedOneOptionAtLeast())
                {
                    ConfirmChoosedOption();

                }
                else
                {
                    MsgWinManager.Instance?.ShowMsg("没做任何选择，确定的话本步骤将不能得分。确定吗？", "确定", new Action(() =>
                    {
                        ConfirmChoosedOption();
                    }));
                }
            });

            //获取关闭按钮并绑定方法
            choosable3DTriggerClose = this.transform.GetComponentInChildren<CommonChoosable3DTriggerClose>();
            // The close actor receives this object and the step, so it can clear and destroy the
            // trigger by itself.
            choosable3DTriggerClose.targetChoosable3DTriggerGObj = gameObject;
            choosable3DTriggerClose.target3DChoosingStep = step;

            //步骤响应
            responseBehaviourWhenTrigger = step.responseBehaviourWhenTrigger;

            //数据
            myDatum = step.myDatum;
        }

        /// <summary>
        /// 自动执行触发器
        /// </summary>
        public void AutoExecuteTrigger()
        {
            // isAuto is set before grading, so the full-ratio automatic penalty applies instead of
            // the mistake-based one.
            isAuto = true;
            ConfirmChoosedOption();
        }

        /// <summary>
        /// 至少选择了一个选项了
        /// </summary>
        /// <returns></returns>
        private bool SelectedOneOptionAtLeast()
        {
            // Returns true at the first selected option; with no options it returns false.
            for (int i = 0, length = choosable3DTriggerOptionsList.Count; i < length; i++)
            {
                if (choosable3DTriggerOptionsList[i].IsSelected)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 确定已选择的选项
        /// </summary>
        private void ConfirmChoosedOption()
        {
            string additionalMsg = "";//扣分的额外信息

            // ShowResult must run before the flags are read, because it is what sets
            // SelectWrongAnswer and UnselectRightAnswer on each option.
            for (int i = 0, length = choosable3DTriggerOptionsList.Count; i < length; i++)
            {
                //展示结果
                choosable3DTriggerOptionsList[i].ShowResult();
                // As in the 2D trigger, the last correct option selected is the value written to
                // myDatum later.
                if (choosable3DTriggerOptionsList[i].IsSelected && choosable3DTriggerOptionsList[i].optionInfo.isAnswer)
                {
                    curSltNum = i;
                }

                //扣分
                selectWrongAnswer = selectWrongAnswer || choosable3DTriggerOptionsList[i].SelectWrongAnswer;
                // The flags are OR-ed across all options, and each option with a mistake appends
                // its wrongMsg. The message therefore lists every wrong pick and every missed
                // answer, in option order.
                if (choosable3DTriggerOptionsList[i].SelectWrongAnswer)
                {
                    additionalMsg += choosable3DTriggerOptionsList[i].optionInfo.wrongMsg;
                }
                unselectRightAnswer = unselectRightAnswer || choosable3DTriggerOptionsList[i].UnselectRightAnswer;
                if (choosable3DTriggerOptionsList[i].UnselectRightAnswer)
                {
                    additionalMsg += choosable3DTriggerOptionsList[i].optionInfo.wrongMsg;
                }
            }

            //显示解析
            if (analysisStr != "")
            {
                // The panel starts flattened on Y and grows to full size over 0.5 seconds.
                resultTran.gameObject.SetActive(true);
                resultTran.localScale = new Vector3(1, 0, 1);
                resultTran.DOScale(Vector3.one, 0.5f);
                //解析分行
                for (int i = 1, length = analysisStr.Length / resultLineLength + 1; i < length; i++)
                {
                    // A line break is inserted after every 18 characters; the "+ i - 1" term steps
                    // past the breaks already inserted. Example: 40 characters give a loop bound
                    // of 3, breaks at index 18 and 37, and lines of 18, 18 and 4 characters.
                    analysisStr = analysisStr.Insert(i * resultLineLength + i - 1, "\n");
                }
                resultTran.GetComponentInChildren<TextMesh>().text = analysisStr;

                //向下移动确认和关闭按钮的位置
                choosableTriggerConfirm.transform.DOLocalMoveY(-2.17f, 0.5f);
                // Both buttons slide down to Y -2.17 to make room for the analysis text.
                choosable3DTriggerClose.transform.DOLocalMoveY(-2.17f, 0.5f);
            }

            //扣分
            if (isAuto)
            {
                // Automatic completion deducts the full ratio regardless of the answers.
                // Otherwise, a wrong pick deducts everything and outranks a missed answer, which
                // deducts half, and a correct answer deducts nothing.
                targetStep.MinusOperateScoreOfStepByRatio(1, "自动完成本步骤扣分；");
            }
            else
            {
                if (selectWrongAnswer)
                {
                    targetStep.MinusOperateScoreOfStepByRatio(1, additionalMsg != "" ? additionalMsg : "选错扣分；");
                }
                else if (unselectRightAnswer)
                {
                    targetStep.MinusOperateScoreOfStepByRatio(0.5f, additionalMsg != "" ? additionalMsg : "漏选扣一半分；");
                }
            }

            //设置并激活选择确定按钮为另外的功能
            choosableTriggerConfirm.DelegateConfirmAction(ExecuteTrigger);
            // The confirm actor now advances the step, and it grows in from a flat Y scale over
            // 0.5 seconds.
            choosableTriggerConfirm.transform.localScale = new Vector3(1, 0, 1);
            choosableTriggerConfirm.transform.DOScale(Vector3.one, 0.5f);
            //设置并激活关闭按钮为关闭当前步骤并销毁
            choosable3DTriggerClose.SetColliderActive(false);
            // The close actor's collider is switched off after grading while the actor scales back
            // in.
            choosable3DTriggerClose.transform.localScale = new Vector3(1, 0, 1);
            choosable3DTriggerClose.transform.DOScale(Vector3.one, 0.5f);
        }

        /// <summary>
        /// 执行该触发器的步骤
        /// </summary>
        private void ExecuteTrigger()
        {
            // The trigger starts shrinking, but it is only destroyed later, in
            // ActionAfterResponsing.
            transform.DOScale(Vector3.zero, 0.3f);
            //回答结束时没有任何
            for (int i = 0, length = choosable3DTriggerOptionsList.Count; i < length; i++)
            {
                // Only options selected at grading time fire their selectedEvent, because
                // ShowResult freezes each option's selection.
                if (choosable3DTriggerOptionsList[i].IsSelected)
                {
                    choosable3DTriggerOptionsList[i].optionInfo.selectedEvent?.Invoke();
                }
            }

            //联动响应
            if (responseBehaviourWhenTrigger != null)
            {
                responseBehaviourWhenTrigger.Execute(ActionAfterResponsing);
            }
            else
            {
                // Invoke with zero delay defers finishing and destruction, so the datum below is
                // written before the trigger is destroyed.
                Invoke(nameof(ActionAfterResponsing), 0);
            }

            //修改数据
            if (myDatum != null)
            {
                // curSltNum is -1 when no correct option was selected, and the datum then gets its
                // right value. Otherwise the option's text is stored, or its index as a string
                // when that text is null or empty.
                if (curSltNum == -1)
                {
                    myDatum.SetRightValue();
                    return;
                }
                string optionText = (targetStep as Common3DChoosingStep).choosableTriggerOptionInfos[curSltNum].optionText;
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
        /// 联动相应集后进行的行为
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
            transform.DOScale(Vector3.zero, 0.3f);
            yield return new WaitForSeconds(0.3f);
            // Destruction waits the same 0.3 seconds that the shrink tween takes.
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

        public bool IsInteractable()
        {
            return choosableTriggerConfirm.gameObject.activeInHierarchy;
        }
        public void SetTargetStep(GameObject _stepGObj)
        {
            targetStep = _stepGObj.GetComponent<CommonStepBase>();
        }


        public void SetTriggerActive(bool v)
        {
            if (choosableTriggerConfirm != null)
            {
                // Both actors' colliders are switched together, and either one is skipped while it
                // is still unset before InitializeTrigger.
                choosableTriggerConfirm.SetColliderActive(v);
            }
            if (choosable3DTriggerClose != null)
            {
                choosable3DTriggerClose.SetColliderActive(v);
            }
        }
        #endregion


    }
}
