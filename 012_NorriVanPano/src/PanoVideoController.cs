/*
 * Video-specific media controller that, after the base UI setup, wires each assigned button to the
 * matching playback action on the video renderer.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan.Pano
{
    public class PanoVideoController : PanoMediaControllerBase
    {
        public PanoVideoRenderer panoVideoRenderer;

        [Header("UI控制")]
        [SerializeField] private Button playButton;
        [SerializeField] private Button pauseButton;
        [SerializeField] private Button stopButton;
        [SerializeField] private Button muteButton;
        [SerializeField] private Button clearButton;

        protected override void InitializeUI()
        {
            base.InitializeUI();
            // 初始化UI事件
            if (playButton) { playButton .onClick.AddListener(panoVideoRenderer.Play); }
            // Unassigned buttons are skipped, but panoVideoRenderer must already be assigned
            // whenever any button is, because each listener is built from a method on it.
            if (pauseButton) { pauseButton.onClick.AddListener(panoVideoRenderer.Pause); }
            if (stopButton) { stopButton.onClick.AddListener(panoVideoRenderer.Stop); }
            if (muteButton) { muteButton.onClick.AddListener(panoVideoRenderer.ToggleMute); }
            if (clearButton) { clearButton.onClick.AddListener(panoVideoRenderer.ClearCurrentMedia); }
        }
    }

}
