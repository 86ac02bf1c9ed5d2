/*
 * Plays panoramic video files and live streams through a media player onto a target renderer,
 * fading the material's alpha in on start and out on stop. RenderVideo resolves the path through
 * PanoUtility while RenderLive uses the URL as given; both open the media with auto-play, cancel a
 * running fade-out, fade in, show the controller and call doneAction at once rather than when
 * playback begins. With no media player assigned, neither does anything and no callback runs.
 * Player events are subscribed in Start and removed in OnDestroy, and GetProgress and SetProgress
 * map playback time to a 0 to 1 fraction.
 */
using System.Collections;
using UnityEngine;
using RenderHeads.Media.AVProVideo;
using DG.Tweening;

namespace NorriVan.Pano
{
    /// <summary>
    /// 播放全景视频
    /// </summary>
    public class PanoVideoRenderer : MonoBehaviour
    {
        public Renderer targetRenderer;
        /// <summary>
        /// Looked up among children in Start when unassigned; both render methods call
        /// ShowController on it.
        /// </summary>
        public PanoVideoController playController;

        [Header("视频播放器组件")]
        [SerializeField] private MediaPlayer mediaPlayer;
        /// <summary>
        /// Handles of the running fade coroutines, kept so a new fade stops the previous one of the
        /// same direction and so opening media can cancel a fade-out.
        /// </summary>
        Coroutine fadeCoroutineIn;
        Coroutine fadeCoroutineOut;
        private System.Action readyTOPlayActionTemp;

        /// <summary>
        /// False when no media player is assigned, otherwise the player's own playing state.
        /// </summary>
        internal bool IsPlaying => mediaPlayer && mediaPlayer.Control.IsPlaying();

        private void Start()
        {
            if (playController == null)
            {
                playController = GetComponentInChildren<PanoVideoController>();
            }
            // The listener added here is removed again in OnDestroy.
            SetupMediaPlayer();
        }

        private void SetupMediaPlayer()
        {
            if (mediaPlayer)
            {
                mediaPlayer.Events.AddListener(OnMediaPlayerEvent);
            }
        }

        internal void RenderLive(string url, System.Action doneAction, System.Action<string> failedAction)
        {
            if (mediaPlayer)
            {
                targetRenderer.gameObject.SetActive(true);
                mediaPlayer.OpenMedia(MediaPathType.AbsolutePathOrURL, url, true); // 加载并自动开始播放直播
                if (fadeCoroutineOut != null)
                {
                    StopCoroutine(fadeCoroutineOut);
                }
                StartFadeIn();
                // Live output is bound to the material's main texture here; RenderVideo leaves the
                // material's texture as it is.
                targetRenderer.material.mainTexture = mediaPlayer.TextureProducer.GetTexture();
                playController.ShowController(); // 显示播放控制按钮
                doneAction?.Invoke();
            }
        }

        internal void RenderVideo(string url, System.Action doneAction, System.Action<string> failedAction)
        {
            string fullPath = PanoUtility.GetFullPath(url);
            Debug.Log("RenderImage:" + fullPath);
            if (mediaPlayer)
            {
                targetRenderer.gameObject.SetActive(true);
                mediaPlayer.OpenMedia(MediaPathType.AbsolutePathOrURL, fullPath, true); // 加载并自动开始播放
                if (fadeCoroutineOut != null)
                {
                    StopCoroutine(fadeCoroutineOut);
                }
                StartFadeIn();
                playController.ShowController(); // 显示播放控制按钮
                doneAction?.Invoke();
            }
        }
        internal void HideScreen()
        {
            if (targetRenderer != null)
            {
                // The screen is hidden first, then Stop halts playback and starts a fade-out.
                targetRenderer.gameObject.SetActive(false);
                // 重置视频播放器
                Stop();
            }
        }

        public void Play()
        {  
            if (mediaPlayer)
            {
                mediaPlayer.Play();
                // Each Play restarts the fade-in from transparent, even when playback is already
                // running.
                StartFadeIn();
            }
        }

        public void Pause()
        {
            if (mediaPlayer)
            {
                mediaPlayer.Pause();
            }
        }

        public void Stop()
        {
            if (mediaPlayer)
            {
                mediaPlayer.Stop();
                // Stop and ClearCurrentMedia both fade out; ClearCurrentMedia also closes the
                // media.
                StartFadeOut();
            }
        }

        public void ToggleMute()
        {
            if (mediaPlayer)
            {
                // Reads the current mute state and sets its opposite, so repeated presses
                // alternate.
                mediaPlayer.Control.MuteAudio(!mediaPlayer.Control.IsMuted());
            }
        }

        public void ClearCurrentMedia()
        {
            if (mediaPlayer)
            {
                mediaPlayer.CloseMedia();
                StartFadeOut();
            }
        }

        public void StartFadeIn()
        {
            if (fadeCoroutineIn != null)
            {
                StopCoroutine(fadeCoroutineIn);
            }

            // Both fade directions use a fixed 0.5 second length.
            fadeCoroutineIn = StartCoroutine(FadeIn(0.5f));
        }

        public void StartFadeOut()
        {
            if (fadeCoroutineOut != null)
            {
                StopCoroutine(fadeCoroutineOut);
            }

            fadeCoroutineOut = StartCoroutine(FadeOut(0.5f));
        }

        /// <summary>
        /// Raises alpha linearly over fadeDuration using frame time: at 60 fps each frame adds
        /// about 0.0167 s, so a 0.5 s fade takes about 30 frames, and Mathf.Lerp clamps the
        /// fraction to 1 if the last frame overshoots. RGB is always set to white.
        /// </summary>
        private IEnumerator FadeIn(float fadeDuration)
        {
            float elapsedTime = 0f;

            while (elapsedTime < fadeDuration)
            {
                elapsedTime += Time.deltaTime;
                float alpha = Mathf.Lerp(0f, 1f, elapsedTime / fadeDuration);

                // Reading material on a Renderer gives it its own material instance, so the fade
                // leaves other objects sharing the original material untouched.
                if (targetRenderer.material)
                {
                    targetRenderer.material.color = new Color(1f, 1f, 1f, alpha);
                }

                yield return null; // 等待下一帧
            }
        }

        /// <summary>
        /// Mirror of FadeIn, taking alpha from 1 down to 0 over the same frame-time steps.
        /// </summary>
        private IEnumerator FadeOut(float fadeDuration)
        {
            float elapsedTime = 0f;

            while (elapsedTime < fadeDuration)
            {
                elapsedTime += Time.deltaTime;
                float alpha = Mathf.Lerp(1f, 0f, elapsedTime / fadeDuration);

                if (targetRenderer.material)
                {
                    targetRenderer.material.color = new Color(1f, 1f, 1f, alpha);
                }

                yield return null; // 等待下一帧
            }
        }

        /// <summary>
        /// A finished video is stopped and faded out, errors are only logged, and ReadyToPlay runs
        /// the pending ready action when one is set.
        /// </summary>
        void OnMediaPlayerEvent(MediaPlayer mediaPlayer, MediaPlayerEvent.EventType eventType, ErrorCode errorCode) 
        {
            switch (eventType)
            {
                case MediaPlayerEvent.EventType.FinishedPlaying:
                    Stop();
                    break;
                case MediaPlayerEvent.EventType.Error:
                    Debug.LogError($"视频播放错误: {errorCode}");
                    break;
                case MediaPlayerEvent.EventType.ReadyToPlay:
                    Debug.Log("准备好要开始播放了");
                    readyTOPlayActionTemp?.Invoke();
                    break;
            }
        }
        private void OnDestroy()
        {
            // 确保清理资源
            if (mediaPlayer)
            {
                mediaPlayer.Events.RemoveListener(OnMediaPlayerEvent);
            }
        }

        internal float GetProgress()
        {
            if (mediaPlayer)
            {
                // Example: current time 30 s in a 120 s video gives 0.25; a duration of about zero
                // returns 0 instead of dividing by it.
                float duration = (float)mediaPlayer.Info.GetDuration();
                if (Mathf.Approximately(duration, 0f))
                {
                    return 0;
                }
                return Mathf.Clamp01((float)(mediaPlayer.Control.GetCurrentTime() / duration));
            }
            return 0;
        }

        /// <summary>
        /// Example: p = 1.3 clamps to 1, so a 120 s video seeks to 120 s, and p = 0.5 seeks to 60
        /// s.
        /// </summary>
        internal void SetProgress(float p)
        {
            if (mediaPlayer != null && mediaPlayer.Control != null)
            {
                // 确保进度值在0到1之间
                float clampedProgress = Mathf.Clamp01(p);

                // 获取视频总时长（以秒为单位）
                float duration = (float)mediaPlayer.Info.GetDuration();

                // 计算出要寻求的时间点（以秒为单位）
                double seekPositionSeconds = Mathf.Clamp(clampedProgress * duration, 0, duration);

                // 设置视频播放位置
                mediaPlayer.Control.Seek(seekPositionSeconds);

                // 如果视频没有播放，开始播放
                if (!mediaPlayer.Control.IsPlaying())
                {
                    // A paused or stopped video resumes after the seek, without a fade-in.
                    mediaPlayer.Play();
                }
            }
        }
    }
}
