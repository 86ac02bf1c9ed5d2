/*
 * Gives one scene-wide sound and voice helper, reached through Instance, which Awake sets. Clips
 * play on a single AudioSource added at startup, so a new clip stops the one already playing.
 * Voice input takes two calls: StartTranVoiceToString stores the callbacks and starts the default
 * microphone. EndTranVoiceToString trims the recording, uploads it as WAV through the upload
 * coroutine, and passes the returned URL to the recognition component on the same object. The text
 * comes back through ReceiveRecognizedText.
 */
global using GeneralBehaviour;//CommonHoldableTriggerForDuration/Position 等直接使用 SoundManager，未写 using
using System;
using System.Collections;
using System.IO;
using NorriVan;
using UnityEngine;
using UnityEngine.Networking;
using Wormhole;

namespace GeneralBehaviour
{
    /// <summary>
    /// 声音管理（启动场景中的单例）：错误提示音、播放音频片段；语音：按住录音转文本、把录音上传到资源服务器的临时文件处并返回其地址
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        public static SoundManager Instance;

        [Header("操作错误时的提示音")]
        public AudioClip simpleErrorAudioClip;

        AudioSource audioSource;
        /// <summary>
        /// Callbacks of the latest StartTranVoiceToString call; each new start overwrites them.
        /// </summary>
        Action<string> tranDoneAction, tranFailedAction;
        Action<float> tranProgressAction;
        AudioClip recordingClip;
        /// <summary>
        /// Callbacks waiting for the recognition result. They are kept apart from the tran* set and
        /// filled only once an upload succeeds, so they belong to the recording that was uploaded.
        /// </summary>
        Action<string> recognizedDoneAction, recognizedFailedAction;

        private void Awake()
        {
            Instance = this;
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
        }

        public void PlaySimpleErrorAudioClip()
        {
            PlayAudioClipSource(simpleErrorAudioClip);
        }

        public void PlayAudioClipSource(AudioClip clip)
        {
            if (clip == null)
                return;
            audioSource.Stop();
            audioSource.clip = clip;
            audioSource.Play();
        }

        /// <summary>
        /// 开始录音，EndTranVoiceToString 结束后上传录音并识别为文本
        /// </summary>
        public void StartTranVoiceToString(Action<string> doneAction, Action<float> progressAction, Action<string> failedAction)
        {
            tranDoneAction = doneAction;
            tranProgressAction = progressAction;
            tranFailedAction = failedAction;
            // Default device (null), a 60-second non-looping buffer at 16000 Hz. With no devices
            // the clip stays null and failedAction fires at once.
            recordingClip = Microphone.devices.Length > 0 ? Microphone.Start(null, false, 60, 16000) : null;
            if (recordingClip == null)
                failedAction?.Invoke("没有可用的麦克风");
        }

        public void EndTranVoiceToString()
        {
            // Returns quietly when nothing is recording, for example after a start that found no
            // microphone.
            if (!Microphone.IsRecording(null))
                return;
            // The write position is the count of samples recorded so far: 2.5 s at 16000 Hz gives
            // 40000.
            int length = Microphone.GetPosition(null);
            Microphone.End(null);
            // 只取录到的部分
            float[] samples = new float[length];
            recordingClip.GetData(samples, 0);
            // Builds a one-channel clip of just the recorded length. Mathf.Max keeps it at least
            // one sample long when recording stops at position zero.
            AudioClip recorded = AudioClip.Create("Voice", Mathf.Max(1, length), 1, recordingClip.frequency, false);
            recorded.SetData(samples, 0);
            // The callbacks are copied into locals, so the upload callback uses this recording's
            // callbacks even if StartTranVoiceToString is called again before the upload finishes.
            Action<string> doneAction = tranDoneAction, failedAction = tranFailedAction;
            StartUploadAudioClipDataToServer(recorded, tranProgressAction, (string url) =>
            {
                if (GetComponent<WmhAudioFileUrlToStringByAliSenseVoice>() != null)
                {
                    // 同一物体上的语音识别虫洞识别上传的录音，它的事件把结果交给 ReceiveRecognizedText
                    recognizedDoneAction = doneAction;
                    recognizedFailedAction = failedAction;
                    GetComponent<WmhAudioFileUrlToStringByAliSenseVoice>().StartTransData(url);
                }
                else
                    failedAction?.Invoke("未接入语音识别服务");
            }, failedAction);
        }

        /// <summary>
        /// 语音识别虫洞识别出的文本（"failed:原因" 为失败）交给语音转文本的回调
        /// </summary>
        public void ReceiveRecognizedText(string text)
        {
            // A failure text is 'failed' plus one separator character. Remove(0, 7) drops those
            // seven characters, so 'failed:timeout' becomes 'timeout'.
            if (text.StartsWith("failed"))
                recognizedFailedAction?.Invoke(text.Remove(0, 7));
            else
                recognizedDoneAction?.Invoke(text);
        }

        /// <summary>
        /// 把音频存为 wav 上传到资源服务器（ServerStaticUrlRoot）的 TempFiles/TempAudio/ 下，完成后返回其地址
        /// </summary>
        public void StartUploadAudioClipDataToServer(AudioClip clip, Action<float> progressAction, Action<string> doneAction, Action<string> failedAction)
        {
            StartCoroutine(UploadAudioClip(clip, progressAction, doneAction, failedAction));
        }

        IEnumerator UploadAudioClip(AudioClip clip, Action<float> progressAction, Action<string> doneAction, Action<string> failedAction)
        {
            // Without SystemSetting the root stays empty, and the coroutine reports failure
            // instead of sending anything.
            string root = SystemSetting.Instance != null ? SystemSetting.Instance.serverStaticUrlRoot : "";
            if (clip == null || string.IsNullOrEmpty(root))
            {
                failedAction?.Invoke(clip == null ? "没有音频" : "未设置资源服务器地址");
                yield break;
            }
            // Each upload gets its own file name from a new GUID in 'N' form (32 hex digits, no
            // dashes). TrimEnd avoids a double slash when the root ends with '/'.
            string url = root.TrimEnd('/') + "/TempFiles/TempAudio/" + Guid.NewGuid().ToString("N") + ".wav";
            // The WAV bytes go out as an HTTP PUT, and the same URL is what doneAction receives as
            // the file's address.
            using (UnityWebRequest request = UnityWebRequest.Put(url, ToWav(clip)))
            {
                UnityWebRequestAsyncOperation op = request.SendWebRequest();
                // Progress is reported once per frame while the request runs. A final 1 follows on
                // both success and failure, so listeners always see the end.
                while (!op.isDone)
                {
                    progressAction?.Invoke(request.uploadProgress);
                    yield return null;
                }
                progressAction?.Invoke(1);
                if (request.result == UnityWebRequest.Result.Success)
                    doneAction?.Invoke(url);
                else
                    failedAction?.Invoke(request.error);
            }
        }

        /// <summary>
        /// 16 位 PCM 的 wav 文件
        /// </summary>
        static byte[] ToWav(AudioClip clip)
        {
            // GetData fills interleaved samples for all channels, hence samples times channels.
            float[] samples = new float[clip.samples * clip.channels];
            clip.GetData(samples, 0);
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                // Writes the 44-byte RIFF/WAVE header. The RIFF size is 36 plus the data size, and
                // the data size is two bytes per sample: 16000 mono samples give 32000 data bytes
                // and a RIFF size of 32036.
                w.Write(System.Text.Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + samples.Length * 2);
                w.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt ")); w.Write(16); w.Write((short)1); w.Write((short)clip.channels);
                // Byte rate is frequency × channels × 2 and block align is channels × 2, to match
                // 16-bit samples. At 16000 Hz mono that gives 32000 bytes per second and a block
                // align of 2.
                w.Write(clip.frequency); w.Write(clip.frequency * clip.channels * 2); w.Write((short)(clip.channels * 2)); w.Write((short)16);
                w.Write(System.Text.Encoding.ASCII.GetBytes("data")); w.Write(samples.Length * 2);
                foreach (float s in samples)
                    w.Write((short)(Mathf.Clamp(s, -1f, 1f) * short.MaxValue));
                return ms.ToArray();
            }
        }
    }
}
