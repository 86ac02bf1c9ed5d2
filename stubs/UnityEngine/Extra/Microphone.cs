// 替身：Unity 的 Microphone（stand-in for UnityEngine.Microphone: one device; while recording, the clip fills at its frequency as the
// frame loop runs, with the samples the host or a test fed through StandInFeed, silence when none are waiting）
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public static class Microphone
    {
        const string Device = "Stand-in Microphone";
        static readonly Queue<float> s_Fed = new Queue<float>();
        static AudioClip s_Clip;
        static bool s_Loop, s_Recording, s_Hooked;
        static double s_Position;   // samples written into the clip

        public static string[] devices => new[] { Device };

        /// <summary>Host/test: mono samples the device "hears" next.</summary>
        public static void StandInFeed(float[] samples) { foreach (float f in samples) s_Fed.Enqueue(f); }

        static bool Known(string deviceName) => string.IsNullOrEmpty(deviceName) || deviceName == Device;

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (!Known(deviceName)) { Debug.LogError("Starting microphone failed. Unknown device '" + deviceName + "'"); return null; }
            if (lengthSec <= 0 || frequency <= 0) { Debug.LogError("Length of recording must be greater than zero seconds"); return null; }
            s_Clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            s_Clip.SetData(new float[lengthSec * frequency], 0);
            s_Loop = loop; s_Recording = true; s_Position = 0;
            if (!s_Hooked) { s_Hooked = true; Engine.frameUpdate += Record; }
            return s_Clip;
        }

        public static void End(string deviceName) { if (Known(deviceName)) s_Recording = false; }
        public static bool IsRecording(string deviceName) => Known(deviceName) && s_Recording;
        public static int GetPosition(string deviceName) => IsRecording(deviceName) ? (int)s_Position % s_Clip.samples : 0;

        static void Record()
        {
            if (!s_Recording) return;
            int start = (int)s_Position;
            s_Position += Time.unscaledDeltaTime * (double)s_Clip.frequency;
            int n = (int)s_Position - start;
            if (!s_Loop && (int)s_Position >= s_Clip.samples) { n = s_Clip.samples - start; s_Recording = false; }
            if (n <= 0) return;
            var chunk = new float[n];
            for (int i = 0; i < n && s_Fed.Count > 0; i++) chunk[i] = s_Fed.Dequeue();
            s_Clip.SetData(chunk, start % s_Clip.samples);
        }
    }
}
