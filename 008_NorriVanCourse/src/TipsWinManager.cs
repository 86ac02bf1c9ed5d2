/*
 * Singleton with two independent panels: a tip that hides itself after a timer coroutine, and a
 * waiting line whose dots cycle until code or its button cancels it. Each panel keeps its own
 * coroutine handle, so a new call stops the previous run before starting another.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 平台的提示窗：一段时间后自动消失的提示文字，以及可取消的动态省略号等待提示
/// </summary>
public class TipsWinManager : MonoBehaviour
{
    public static TipsWinManager Instance;

    [Header("提示")]
    public GameObject tipsPanel;
    public Text tipsText;
    [Tooltip("时长为0时使用的默认显示时长(秒)")]
    public float defaultDuration = 3f;

    [Header("等待提示（动态省略号，可取消）")]
    public GameObject dyEllipsisPanel;
    public Text dyEllipsisText;
    public Button cancelBtn;

    private Coroutine hideTipsCoroutine;
    private Coroutine dyEllipsisCoroutine;

    private void Awake()
    {
        Instance = this;
        tipsPanel.SetActive(false);
        dyEllipsisPanel.SetActive(false);
        cancelBtn.onClick.AddListener(CancelDyEllipsisTips);
    }

    /// <summary>
    /// 显示提示，duration 为0时按默认时长消失
    /// </summary>
    public void ShowTips(string content, float duration = 0)
    {
        Debug.Log("提示：" + content);
        tipsText.text = content;
        tipsPanel.SetActive(true);
        // Stopping the old timer keeps it from hiding this newer tip early.
        if (hideTipsCoroutine != null) StopCoroutine(hideTipsCoroutine);
        // Any duration of zero or below falls back to defaultDuration.
        hideTipsCoroutine = StartCoroutine(HideTipsLater(duration > 0 ? duration : defaultDuration));
    }

    /// <summary>
    /// 在正在显示的提示后追加一条，并重新计时
    /// </summary>
    public void AddTips(string content)
    {
        // Appends on a new line only while a non-empty tip is showing. Going through ShowTips
        // restarts the full timer.
        ShowTips(tipsPanel.activeSelf && tipsText.text != "" ? tipsText.text + "\n" + content : content);
    }

    IEnumerator HideTipsLater(float duration)
    {
        yield return new WaitForSeconds(duration);
        tipsPanel.SetActive(false);
        hideTipsCoroutine = null;
    }

    /// <summary>
    /// 显示带取消按钮的等待提示，文字后的省略号循环变化，直到取消
    /// </summary>
    public void ShowDyEllipsisTipsNeedCancel(string content)
    {
        Debug.Log("等待：" + content);
        // Only one dot loop may write the text, so the running loop is stopped first.
        if (dyEllipsisCoroutine != null) StopCoroutine(dyEllipsisCoroutine);
        dyEllipsisPanel.SetActive(true);
        dyEllipsisCoroutine = StartCoroutine(DyEllipsis(content));
    }

    IEnumerator DyEllipsis(string content)
    {
        // i runs 0, 1, 2, 3, 0 with a half-second wait, so "Loading" gains zero to three dots on a
        // two-second cycle.
        for (int i = 0; ; i = (i + 1) % 4)
        {
            dyEllipsisText.text = content + new string('.', i);
            yield return new WaitForSeconds(0.5f);
        }
    }

    public void CancelDyEllipsisTips()
    {
        // Works when nothing is running, because the handle is checked before stopping.
        if (dyEllipsisCoroutine != null) StopCoroutine(dyEllipsisCoroutine);
        dyEllipsisCoroutine = null;
        dyEllipsisPanel.SetActive(false);
    }
}
