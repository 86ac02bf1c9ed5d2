/*
 * Singleton progress bar. ShowProgress clamps the value, shows it on the slider and as a rounded
 * percentage, and keeps the panel visible only while the value is below 1.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 平台的加载进度窗：进度未满时显示，满了自动隐藏
/// </summary>
public class ProgressWin : MonoBehaviour
{
    public static ProgressWin Instance;

    public GameObject progressPanel;
    public Slider progressSlider;
    public Text progressText;

    private void Awake()
    {
        Instance = this;
        progressPanel.SetActive(false);
    }

    /// <summary>
    /// 显示进度，progress 为 0~1
    /// </summary>
    public void ShowProgress(float progress)
    {
        progress = Mathf.Clamp01(progress);
        progressSlider.value = progress;
        progressText.text = Mathf.RoundToInt(progress * 100) + "%";
        // At 0.996 the text reads 100% but the panel stays open; only a value clamped to 1 hides
        // it.
        progressPanel.SetActive(progress < 1f);
    }
}
