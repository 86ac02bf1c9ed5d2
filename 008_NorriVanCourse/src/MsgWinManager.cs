/*
 * Singleton message dialog. ShowMsg fills the text, stores both callbacks and opens the panel.
 * Either button closes the panel through Close and runs the matching stored callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 平台的消息窗：显示一条消息，由用户点击确定或取消
/// </summary>
public class MsgWinManager : MonoBehaviour
{
    public static MsgWinManager Instance;

    public GameObject msgPanel;
    public Text msgText;
    public Button okBtn;
    public Text okBtnText;
    public Button cancelBtn;

    private Action okAction;
    private Action cancelAction;

    private void Awake()
    {
        Instance = this;
        msgPanel.SetActive(false);
        // The lambdas read the fields at click time, so each click runs whatever ShowMsg stored
        // last.
        okBtn.onClick.AddListener(() => Close(okAction));
        cancelBtn.onClick.AddListener(() => Close(cancelAction));
    }

    /// <summary>
    /// 显示消息；点确定执行 _okAction，点取消执行 _cancelAction，之后窗口关闭
    /// </summary>
    public void ShowMsg(string msg, string okText, Action _okAction, Action _cancelAction = null)
    {
        Debug.Log("消息：" + msg);
        msgText.text = msg;
        okBtnText.text = okText;
        okAction = _okAction;
        cancelAction = _cancelAction;
        msgPanel.SetActive(true);
    }

    private void Close(Action action)
    {
        msgPanel.SetActive(false);
        // The fields are cleared before the callback runs, so a callback that calls ShowMsg again
        // keeps its new actions and its open panel.
        okAction = null;
        cancelAction = null;
        action?.Invoke();
    }
}
