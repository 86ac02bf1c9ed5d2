/*
 * Runs a step's scripted dialogue in a UI panel. InitializeTrigger binds the panel to a
 * CommonChatStep and draws the first entry of its chatItemInfoList. ShowCurActiveChat then
 * rebuilds the speaker, the line and the answer buttons for the entry at curActiveItemNum. Each
 * button click records answerContent and answerRight on that entry, fires its right or wrong
 * event, advances the index and redraws, until the index runs past the list and ExecuteTrigger
 * runs. ExecuteTrigger deducts score for wrong answers, closes the mission's 2D viewer and,
 * directly or through the response behaviour, finishes the step and destroys this panel. The close
 * button can end the dialogue early.
 */
using GeneralBehaviour;
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.CommonStep
{

    /// <summary>
    /// The answer fields are written in place on targetStep's entries, so the step itself carries
    /// the results that HaveFinishedAllChat and ExecuteTrigger read.
    /// </summary>
    public class CommonChatTrigger : MonoBehaviour
    {

        protected CommonMissionSrc myMissionSrc;
        internal CommonChatStep targetStep;  //步骤逻辑参考类

        internal GeneralCtrller.Actor myConfirmActor;  //对话触发器的过渡Actor

        protected Transform triggerCamTarget;  //触发器摄像机镜头锁定的目标位置
        public Text titleText;   //触发器标题UI文本

        /// <summary>
        /// Index into targetStep.chatItemInfoList of the entry on screen. It starts at 0 and only
        /// grows, by one per answered entry.
        /// </summary>
        private int curActiveItemNum;  //当前显示的指令编号
        public Transform chatButtonItemsTranParent;  //步骤选项父对象
        public Transform chatButtonItemPrefab;  //步骤选项Prefab
        private string analysisStr;

        public Button closeBtn;  //关闭按钮

        internal CommonResponseBehaviour responseBehaviourWhenTrigger = null;   //触发响应的CommonResponseBehaviour

        public Text chatPeopleText;  //发言人
        public Text chatText;  //对话文本

        /// <summary>
        /// Must run before the panel is used: it binds the step and mission source, registers the
        /// close listener and draws the first entry.
        /// </summary>
        internal virtual void InitializeTrigger(CommonChatStep step)
        {
            // Finds the CommonMissionSrc among the step's parents. ExecuteTrigger later uses its
            // trigger2DViewer to close the window.
            this.myMissionSrc = step.GetComponentInParent<CommonMissionSrc>();
            this.targetStep = step;

            //退出监听
            this.closeBtn.onClick.AddListener(() =>
            {
                // When every entry already has an answer, the dialogue closes without asking.
                // Otherwise only the confirm button of the message ends it, and the cancel
                // callback is null, so cancelling leaves the dialogue open.
                if (this.HaveFinishedAllChat())
                {
                    this.ExecuteTrigger();
                    return;
                }

                global::MsgWinManager.Instance?.ShowMsg("并没有完整进行所有对话，确定退出的话会影响本步骤的得分。确定吗？", "确定", () =>
                {
                    this.ExecuteTrigger();
                },null
                );

            });

            this.ShowCurActiveChat();
        }

        /// <summary>
        /// Beyond the null check, the passed object is not compared. A null argument or an unset
        /// targetStep both count as active; otherwise the bound step's IsActiveStep decides.
        /// </summary>
        public bool IsTargetStepActiving(GameObject stepGObj = null)
        {
            if (stepGObj == null)  //当参数步骤对象为空时，则一定是可执行该物体脚本的，
            {
                return true;
            }

            if (this.targetStep == null)  // 当对象有效而目标步骤对象为空时 (说明也是可执行该触发器脚本的，如果将需要自动执行的步骤触发器对象放在无效真正执行步骤的位置还能执行其逻辑，否则无法执行)
            {
                return true;
            }

            return this.targetStep.IsActiveStep;  //其它情况下就返回对应目标步骤的活跃性；
        }

        /// <summary>
        /// True when every entry has a non-empty answerContent, which only the button handlers in
        /// ShowCurActiveChat write. An empty list gives true.
        /// </summary>
        private bool HaveFinishedAllChat()
        {
            for (int i = 0, len = this.targetStep.chatItemInfoList.Count; i < len; i++)
            {
                if (string.IsNullOrEmpty(this.targetStep.chatItemInfoList[i].answerContent))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Draws the current entry, or ends the dialogue once curActiveItemNum reaches the list
        /// count. For example, with 3 entries the third click sets the index to 3, and this call
        /// runs ExecuteTrigger.
        /// </summary>
        private void ShowCurActiveChat()
        {
            if (this.curActiveItemNum >= this.targetStep.chatItemInfoList.Count)
            {
                this.ExecuteTrigger();
                Debug.Log("对话结束,完成步骤");
                return;
            }

            this.chatPeopleText.text = this.targetStep.chatItemInfoList[this.curActiveItemNum].chatPeopleName;
            this.chatText.text = this.targetStep.chatItemInfoList[this.curActiveItemNum].chatContent;

            // Removes every button left from the previous entry before the new ones are created.
            for (int i = this.chatButtonItemsTranParent.childCount - 1; i >= 0; i--)
            {
                Destroy(this.chatButtonItemsTranParent.GetChild(i).gameObject);
            }

            // An entry with no options gets a single Continue button that marks it as handled
            // correctly.
            if (this.targetStep.chatItemInfoList[this.curActiveItemNum].answerOptions.Count == 0)
            {
                var responseBtn = Instantiate(this.chatButtonItemPrefab, this.chatButtonItemsTranParent);
                responseBtn.gameObject.SetActive(true);
                responseBtn.name = "ContinueBtn";
                responseBtn.GetComponentInChildren<Text>().text = "继续";

                responseBtn.GetComponent<Button>().onClick.AddListener(() =>
                {

                    // The entry is recorded as answered right and its right event fires, but only
                    // while the index is still inside the list.
                    if (this.curActiveItemNum < this.targetStep.chatItemInfoList.Count)
                    {
                        this.targetStep.chatItemInfoList[this.curActiveItemNum].answerContent = "对话" + (this.curActiveItemNum + 1) + "正常执行";
                        this.targetStep.chatItemInfoList[this.curActiveItemNum].answerRight = true;
                        this.targetStep.chatItemInfoList[this.curActiveItemNum].rightEvetn?.Invoke();
                    }
                    // Advancing and then redrawing moves to the next entry or finishes the
                    // dialogue.
                    this.curActiveItemNum++;
                    this.ShowCurActiveChat();
                });
                return;
            }

            // A single option shows its own text but is scored like Continue: any click is right.
            if (this.targetStep.chatItemInfoList[this.curActiveItemNum].answerOptions.Count == 1)
            {
                var responseBtn = Instantiate(this.chatButtonItemPrefab, this.chatButtonItemsTranParent);
                responseBtn.gameObject.SetActive(true);
                responseBtn.name = "AnswerBtn";
                responseBtn.GetComponentInChildren<Text>().text = this.targetStep.chatItemInfoList[this.curActiveItemNum].answerOptions[0];

                responseBtn.GetComponent<Button>().onClick.AddListener(() =>
                {

                    //答对时的操作    
                    if (this.curActiveItemNum < this.targetStep.chatItemInfoList.Count)
                    {
                        this.targetStep.chatItemInfoList[this.curActiveItemNum].answerContent = "对话" + (this.curActiveItemNum + 1) + "正常执行";
                        this.targetStep.chatItemInfoList[this.curActiveItemNum].answerRight = true;
                        this.targetStep.chatItemInfoList[this.curActiveItemNum].rightEvetn?.Invoke();
                    }
                    this.curActiveItemNum++;
                    this.ShowCurActiveChat();
                });
                return;
            }

            // With several options there is one button per option, each named by its index before
            // shuffling.
            for (int i = 0, len = this.targetStep.chatItemInfoList[this.curActiveItemNum].answerOptions.Count; i < len; i++)
            {
                var tr = Instantiate(this.chatButtonItemPrefab, this.chatButtonItemsTranParent);
                tr.gameObject.SetActive(true);
                tr.name = i.ToString();
                tr.GetComponentInChildren<Text>().text = this.targetStep.chatItemInfoList[this.curActiveItemNum].answerOptions[i];

                // The handler reads curActiveItemNum at click time. Because tr is declared inside
                // the loop, each handler compares against its own button.
                tr.GetComponent<Button>().onClick.AddListener(() =>
                {

                    if (this.curActiveItemNum < this.targetStep.chatItemInfoList.Count)
                    {
                        //答对了哪一个选项
                        if (this.targetStep.chatItemInfoList[this.curActiveItemNum].theFirstOptionIsStandardAnswer)
                        {
                            // The buttons are shuffled, so the choice is matched by label text
                            // against answerOptions[0] rather than by position. Any option whose
                            // text equals the first one also counts as right.
                            if (tr.GetComponentInChildren<Text>().text == this.targetStep.chatItemInfoList[this.curActiveItemNum].answerOptions[0])
                            {
                                this.targetStep.chatItemInfoList[this.curActiveItemNum].answerContent = "对话" + (this.curActiveItemNum + 1) + "正确回答";
                                this.targetStep.chatItemInfoList[this.curActiveItemNum].answerRight = true;
                                this.targetStep.chatItemInfoList[this.curActiveItemNum].rightEvetn?.Invoke();
                            }
                            else
                            {
                                // A wrong choice records the failure and fires the wrong event.
                                // When the entry has analysis text, it is shown as a tip. The
                                // dialogue still advances.
                                this.targetStep.chatItemInfoList[this.curActiveItemNum].answerContent = "对话" + (this.curActiveItemNum + 1) + "回答错误";
                                this.targetStep.chatItemInfoList[this.curActiveItemNum].answerRight = false;
                                this.targetStep.chatItemInfoList[this.curActiveItemNum].wrongEvetn?.Invoke();
                                if (!string.IsNullOrEmpty(this.targetStep.chatItemInfoList[this.curActiveItemNum].analysisStr))
                                {
                                    TipsWinManager.Instance.ShowTips(this.targetStep.chatItemInfoList[this.curActiveItemNum].analysisStr);
                                }
                            }

                        }
                        else
                        {
                            // Without a standard answer, every option is accepted as right.
                            this.targetStep.chatItemInfoList[this.curActiveItemNum].answerContent = "对话" + (this.curActiveItemNum + 1) + "正常回答";
                            this.targetStep.chatItemInfoList[this.curActiveItemNum].answerRight = true;
                            this.targetStep.chatItemInfoList[this.curActiveItemNum].rightEvetn?.Invoke();
                        }
                    }

                    this.curActiveItemNum++;
                    this.ShowCurActiveChat();
                });

            }

            //选项随机化
            for (int i = 0, len = this.chatButtonItemsTranParent.childCount; i < len; i++)
            {
                // Each child is moved to a random sibling index. Random.Range with int arguments
                // excludes the upper bound, so the index stays within 0..childCount-1. With A, B
                // and C, for example, A may move to index 2 and then B to index 0.
                this.chatButtonItemsTranParent.GetChild(i).SetSiblingIndex(Random.Range(0, this.chatButtonItemsTranParent.childCount));
            }
        }

        /// <summary>
        /// Reached from the end of the last entry, from the close button, or from its confirmation.
        /// </summary>
        private void ExecuteTrigger()
        {
            if (this.targetStep.chatItemInfoList != null && this.targetStep.chatItemInfoList.Count > 0)
            {
                //统计对话中回答错误的数量
                int answerRightCount = 0;
                for (int i = 0, len = this.targetStep.chatItemInfoList.Count; i < len; i++)
                {
                    if (this.targetStep.chatItemInfoList[i].answerRight)
                    {
                        answerRightCount++;
                    }
                }

                // Deducts the share of wrong entries. With 4 entries and 3 right, the ratio is 1 -
                // 3/4 = 0.25, and for a 10-point step the message shows 2.5. If all are right,
                // nothing is deducted.
                if (answerRightCount != this.targetStep.chatItemInfoList.Count)
                {
                    var ratio = 1 - (float) answerRightCount / this.targetStep.chatItemInfoList.Count;
                    this.targetStep.MinusOperateScoreOfStepByRatio(ratio, "对话过程存在回答错误扣分(" + (this.targetStep.fullScoreOfStep * ratio).ToString("F1") + "；");
                }
            }

            // The window closes before the response runs; the step finishes and this panel is
            // destroyed when the response calls back, or at once when there is no response
            // behaviour.
            this.myMissionSrc.trigger2DViewer.CloseWindow();

            if (responseBehaviourWhenTrigger != null)
            {
                responseBehaviourWhenTrigger.Execute(ActionAfterResponsing);
            }
            else
            {
                this.ActionAfterResponsing();
            }

        }

        /// <summary>
        /// Finishes the bound step and destroys this panel, so one panel serves one dialogue.
        /// </summary>
        private void ActionAfterResponsing()
        {
            this.targetStep.FinishSelf();
            Destroy(gameObject);
        }



        public GameObject MyGameObject
        {
            get => this.gameObject;
        }

        public string MyTriggerName
        {
            get => base.name;
            set
            {

            }
        }

        /// <summary>
        /// Interactable exactly when the panel's GameObject is active in the hierarchy.
        /// </summary>
        public bool IsInteractable()
        {
            return this.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Rebinds to the CommonChatStep on the given object. The result is null when the object
        /// has none.
        /// </summary>
        public void SetTargetStep(GameObject _stepGObj)
        {
            this.targetStep = _stepGObj.GetComponent<CommonChatStep>();
        }

    }

}
