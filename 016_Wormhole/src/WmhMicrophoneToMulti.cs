/*
 * Records from the default microphone between StartTransData and EndTransData. It cuts the clip
 * down to the samples actually captured, hands the clip to the event's AudioClip methods, then
 * unlocks the entry.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// 麦克风录音虫洞：StartTransData 开始录音（如拾音器按下），EndTransData 结束录音（松开），
    /// 把录到的那一段声音作为 AudioClip 驱动事件。
    /// </summary>
    public class WmhMicrophoneToMulti : WormHoleBase
    {
        [Header("录音采样率")]
        public int frequency = 16000;
        [Header("最长录音时长（秒）")]
        public int maxRecordSeconds = 60;

        [Header("【方法参数必须是AudioClip】录音结束后用录到的声音驱动的事件")]
        public UnityEvent drivingEventByLastDatum;

        AudioClip recordingClip;

        public void StartTransData()
        {
            if (lockIn)
            {
                Debug.Log("数据虫洞入口处于锁定状态，执行完当前操作可以用Reset方法对其放开");
                return;
            }
            if (Microphone.devices.Length == 0)
            {
                Debug.LogError("没有可用的麦克风");
                return;
            }
            OnStartTransData();
            // A null device name selects the default microphone. With looping off, the clip holds
            // maxRecordSeconds * frequency samples, 60 * 16000 = 960000 by default.
            recordingClip = Microphone.Start(null, false, maxRecordSeconds, frequency);
            LockIn();
        }

        public override void EndTransData()
        {
            if (recordingClip == null)
            {
                return;
            }
            // 录到的长度要在停止之前取；录满最长时长时录音已自行停止，整段都是录到的声音
            int recordedSamples = Microphone.IsRecording(null) ? Microphone.GetPosition(null) : recordingClip.samples;
            Microphone.End(null);
            base.EndTransData();
            AudioClip voiceClip = recordingClip;
            recordingClip = null;
            // Example: stopping after 3.5 s at 16000 Hz gives position 56000, so a new
            // 56000-sample clip is built from the start of the buffer. A full recording keeps the
            // original clip.
            if (recordedSamples > 0 && recordedSamples < voiceClip.samples)
            {
                float[] data = new float[recordedSamples * voiceClip.channels];
                voiceClip.GetData(data, 0);
                voiceClip = AudioClip.Create("MicrophoneVoice", recordedSamples, voiceClip.channels, voiceClip.frequency, false);
                voiceClip.SetData(data, 0);
            }
            haveResultData = true;
            // A position of 0 means nothing was captured, and the methods receive null.
            DriveEventWithAudioClip(drivingEventByLastDatum, recordedSamples > 0 ? voiceClip : null, out drivenByLastDatum);
            Reset();
        }

        private void OnDisable()
        {
            // Disabling the object mid-recording stops the recording and unlocks the entry without
            // driving the event.
            if (recordingClip != null)
            {
                Microphone.End(null);
                recordingClip = null;
                Reset();
            }
        }
    }
}
