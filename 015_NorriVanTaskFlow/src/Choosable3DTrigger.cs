/*
 * Shows a multiple-choice question in 3D and drives a TF3DChoosingStep from the answer.
 * InitializeTrigger builds one option per info and binds the confirm button to
 * ConfirmChoosedOption. That first phase grades every option, deducts score and shows the analysis
 * text, then rebinds the same button to ExecuteTrigger. The second press moves the camera, runs
 * the selected options' events and the response behaviour, and writes the datum; a coroutine then
 * waits for the response, finishes the step and destroys this object. InitializeTrigger must run
 * before either press, since both phases use what it stores.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using GeneralBehaviour;
using GeneralCtrller;
using UnityEngine;
namespace NorriVan.TaskFlow { 
//可点击触发器
public class Choosable3DTrigger : MonoBehaviour {
    
    /// <summary>
    /// Found in the step's parents and used to reach the current step when deducting score.
    /// </summary>
    protected TaskFlowSrc myTaskFlowSrc;
    internal TFStep targetStep;
    protected Transform triggerCamTarget;

    public TextMesh titleText;
    public Transform choosableTriggerOptionTranParent;

    public Transform choosableTriggerOptionPrefab;
    [Tooltip("触发器预置摄像机,子物体有激活的摄像机，则运行后会自动认，子物体无激活摄像机，则可以通过拖动的方式赋值，若均无，而对应的Step存在预置的触发摄像机，则运行时Step会自动赋值给到触发器")]
    protected Camera triggerCam;

    [Header("触发摄像机设置")]
    protected bool followTriggerCamera = false;
    private bool isFollowingTriggerCamera;
    protected string analysisStr;
    
    private Choosable3DTriggerConfirm choosableTriggerConfirm;

    private ResponseBehaviour responseBehaviourWhenTrigger;

    private Transform resultTran;
    /// <summary>
    /// Characters per line when the analysis text is wrapped.
    /// </summary>
    private int resultLineLength = 18;

    /// <summary>
    /// Index of the last selected option seen at confirm; stays -1 when nothing is selected.
    /// </summary>
    private int curSltNum = -1;
    
    /// <summary>
    /// Both flags are only ever set true, through the OR in ConfirmChoosedOption, and never reset
    /// in this class; together they pick the size of the deduction.
    /// </summary>
    private bool selectWrongAnswer;
    private bool unselectRightAnswer;
    private bool isAuto;
    internal TaskDatum myDatum;
    protected List<Choosable3DTriggerOption> choosable3DTriggerOptionsList = new List<Choosable3DTriggerOption>();

    private void Awake() {
        // Needs a child named Result holding the analysis panel, which stays hidden until confirm.
        resultTran = transform.Find("Result");
        resultTran.gameObject.SetActive(false);
    }

    internal virtual void InitializeTrigger(TF3DChoosingStep step) {
        myTaskFlowSrc = step.GetComponentInParent<TaskFlowSrc>();
        targetStep = step;
        triggerCam = step.TriggerCam;
        followTriggerCamera = step.followTriggerCamera;
        // An empty analysis falls back to the tips content, so the panel appears when either one
        // is set.
        analysisStr = step.analysisStr == "" ? step.tipsContent : step.analysisStr;

        titleText.text = step.titleStr;

        //初始化选项
        for (int i = 0, length = step.choosableTriggerOptionInfos.Length; i < length; i++) {
            Transform tran = Instantiate(choosableTriggerOptionPrefab, choosableTriggerOptionTranParent);
            Choosable3DTriggerOption option = tran.GetComponent<Choosable3DTriggerOption>();
            // Two-column grid: x is -1 or +1 by column and y drops 1.4 per row, so index 0 sits at
            // (-1, 0.7), index 1 at (1, 0.7) and index 2 at (-1, -0.7).
            tran.localPosition = new Vector3((i % 2 - 0.5f) * 2f, (i / 2 - 0.5f) * (-1.4f), 0);
            option.InitializeOption(step.choosableTriggerOptionInfos[i]);
            option.enabled = true;
            choosable3DTriggerOptionsList.Add(option);
        }

        //技术执行按钮
        choosableTriggerConfirm = transform.GetComponentInChildren<Choosable3DTriggerConfirm>();
        // First phase: the next confirm press grades the answer.
        choosableTriggerConfirm.DelegateConfirmAction(ConfirmChoosedOption);

        //处理信号的接收体
        responseBehaviourWhenTrigger = step.responseBehaviourWhenTrigger;
        myDatum = step.myDatum;
    }

    public void AutoExecuteTrigger() {
        // With isAuto set, confirm deducts one full point whatever is selected, and the button is
        // still rebound to ExecuteTrigger for the second phase.
        isAuto = true;
        ConfirmChoosedOption();
    }

    /// <summary>
    /// 确认选择的选项
    /// </summary>
    private void ConfirmChoosedOption() {
        string msgOfSelectErrors = "";
        for (int i = 0, length = choosable3DTriggerOptionsList.Count; i < length; i++) {
            // ShowResult also locks the option, so choices can no longer change after confirm.
            choosable3DTriggerOptionsList[i].ShowResult();
            // With several options selected, the highest index wins.
            if (choosable3DTriggerOptionsList[i].IsSelected) { curSltNum = i; }
            selectWrongAnswer = selectWrongAnswer || choosable3DTriggerOptionsList[i].SelectWrongAnswer;
            if (choosable3DTriggerOptionsList[i].SelectWrongAnswer) {
                msgOfSelectErrors += choosable3DTriggerOptionsList[i].optionInfo.wrongMsg;
            }
            unselectRightAnswer = unselectRightAnswer || choosable3DTriggerOptionsList[i].UnselectRightAnswer;
            if (choosable3DTriggerOptionsList[i].UnselectRightAnswer) { msgOfSelectErrors += choosable3DTriggerOptionsList[i].optionInfo.wrongMsg; }
        }
        if (analysisStr != "") {
            resultTran.gameObject.SetActive(true);
            // The panel opens from zero height to full size over half a second.
            resultTran.localScale = new Vector3(1, 0, 1);
            resultTran.DOScale(Vector3.one, 0.5f);
            // Each inserted newline shifts later text by one, hence the extra i - 1. For 40
            // characters the loop runs for i = 1 and 2, inserting at 18 and 37, which gives lines
            // of 18, 18 and 4 characters.
            for (int i = 1, length = analysisStr.Length / resultLineLength + 1; i < length; i++) {
                analysisStr = analysisStr.Insert(i * resultLineLength + i - 1, "\n");
            }
            resultTran.GetComponentInChildren<TextMesh>().text = analysisStr;
            // Moves the confirm button below the opened panel.
            choosableTriggerConfirm.transform.DOLocalMoveY(-2.17f, 0.5f);
        }

        // Auto-execution or any wrong pick costs 1, a missed right answer alone costs 0.5, and a
        // fully correct answer costs nothing.
        if (isAuto) {
            myTaskFlowSrc.CurTask.CurStep.MinusOperateScoreOfTask(1,"");
        } else {
            //提示错误选择
            if (selectWrongAnswer) {
                myTaskFlowSrc.CurTask.CurStep.MinusOperateScoreOfTask(1,"");
            } else if (unselectRightAnswer) {
                myTaskFlowSrc.CurTask.CurStep.MinusOperateScoreOfTask(0.5f,"");
            }
        }

        //以下为执行完毕后响应
        choosableTriggerConfirm.DelegateConfirmAction(ExecuteTrigger);
        choosableTriggerConfirm.transform.localScale = new Vector3(1, 0, 1);
        choosableTriggerConfirm.transform.DOScale(Vector3.one, 0.5f);
    }

    /// <summary>
    /// 触发确认的响应
    /// </summary>
    private void ExecuteTrigger() {
        //切换预置镜头
        if (triggerCam != null) {
            // Following only sets a flag; otherwise the head is aligned to the preset camera right
            // away.
            if (followTriggerCamera) {
                isFollowingTriggerCamera = true;
            } else {
                CtrllerManager.instance.myCtrller.head.AlignHeadToPreCam(triggerCam, triggerCamTarget, null);
            }
        } else {
            Debug.Log("没有设置触发预置摄像头");
        }

        //执行所选选项的预设动作
        for (int i = 0, length = choosable3DTriggerOptionsList.Count; i < length; i++) {
            // Runs the event of every selected option, in creation order.
            if (!choosable3DTriggerOptionsList[i].IsSelected) { continue; }
            choosable3DTriggerOptionsList[i].optionInfo.selectedEvent?.Invoke();
        }

        //如果有要回应的信号接收体，则执行本触发器动作完成的反馈接受体
        if (responseBehaviourWhenTrigger != null) {
            responseBehaviourWhenTrigger.Execute();
        }

        //驱动相关数据
        if (myDatum != null) {
            // curSltNum is the last chosen option; with none chosen (-1) the datum simply receives
            // its right value.
            if (curSltNum == -1) {
                myDatum.SetRightValue();
            } else {
                // The cast holds because InitializeTrigger only accepts TF3DChoosingStep, and
                // options were created in info order, so the index matches.
                var str = ((TF3DChoosingStep) targetStep).choosableTriggerOptionInfos[curSltNum].optionText;
                if (string.IsNullOrEmpty(str)) {
                    // Without option text the index itself is written as a string, for example
                    // "2".
                    myDatum.SetValue(curSltNum+"",true);
                } else {
                    myDatum.SetValue(str,true);
                }
            }
        }

        //等待响应并处理响应后结束
        StartCoroutine(ExecuteAfterResponsing());
    }

    //响应结束，最后执行本步骤四周结束时的动态效果
    private IEnumerator ExecuteAfterResponsing() {
        //如果可选项有响应，等待响应结束
        if (responseBehaviourWhenTrigger != null) {
            // Waits the behaviour's declared time, or one frame when it has none.
            if (responseBehaviourWhenTrigger.behaviourTime > 0) {
                yield return new WaitForSeconds(responseBehaviourWhenTrigger.behaviourTime);
            } else {
                yield return new WaitForEndOfFrame();
            }
            //执行反应接收体的收尾行为
            responseBehaviourWhenTrigger.ExecuteAfterResponsing(null);
        } else {
            yield return new WaitForEndOfFrame();
        }

        //如果跟随触发摄像机，则停止跟随
        if (followTriggerCamera) { isFollowingTriggerCamera = false; }

        // FinishSelf runs before the half-second shrink starts, not after destruction.
        DriveStep();

        StartCoroutine(DelayToDestroy());
    }

    private void DriveStep() {
        targetStep.FinishSelf();
    }

    IEnumerator DelayToDestroy() {
        // The shrink and the wait both last 0.5 s, so the object is destroyed once the tween ends.
        transform.DOScale(Vector3.zero, 0.5f);
        yield return new WaitForSeconds(0.5f);
        Destroy(gameObject);
    }
    
}
}
