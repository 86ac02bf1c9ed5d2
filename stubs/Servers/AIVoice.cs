// 替身：语音（stand-in for speech itself, shared by the AI services' stand-in: "speaking" text gives tones — each
// UTF-16 character as four hex digits, each digit a 40 ms tone of 400 + 200·digit Hz — and "hearing" such audio gives the text back）
using System;
using System.IO;
using System.Text;

namespace StandIn
{
    public static class AIVoice
    {
        const float ToneSeconds = 0.04f, Amplitude = 0.5f, Silence = 0.1f;

        /// <summary>The tones of text, mono samples at sampleRate; the length follows the text (0.16 s a character).</summary>
        public static float[] Speak(string text, int sampleRate)
        {
            int n = (int)Math.Round(sampleRate * ToneSeconds);
            float[] samples = new float[text.Length * 4 * n];
            for (int i = 0; i < text.Length * 4; i++)
            {
                int digit = (text[i / 4] >> (12 - 4 * (i % 4))) & 15;
                for (int j = 0; j < n; j++) samples[i * n + j] = Amplitude * (float)Math.Cos(2 * Math.PI * (400 + 200 * digit) * j / sampleRate);
            }
            return samples;
        }

        /// <summary>The text spoken in samples: from the first sound on, tone by tone (frequency from the zero crossings) until silence.</summary>
        public static string Hear(float[] samples, int sampleRate)
        {
            int n = (int)Math.Round(sampleRate * ToneSeconds), start = Array.FindIndex(samples, s => Math.Abs(s) > Silence);
            var text = new StringBuilder();
            int code = 0, digits = 0;
            for (int from = start; start >= 0 && from + n <= samples.Length; from += n)
            {
                int crossings = 0;
                float loudest = 0;
                for (int j = from; j < from + n; j++)
                {
                    loudest = Math.Max(loudest, Math.Abs(samples[j]));
                    if (j > from && (samples[j] >= 0) != (samples[j - 1] >= 0)) crossings++;
                }
                if (loudest < Silence) break;
                double hz = crossings * (double)sampleRate / (2 * n);
                code = code << 4 | Math.Clamp((int)Math.Round((hz - 400) / 200), 0, 15);
                if (++digits % 4 == 0) { text.Append((char)code); code = 0; }
            }
            return text.ToString();
        }

        /// <summary>16-bit mono PCM, little-endian, no header (what the speech synthesis service streams).</summary>
        public static byte[] Pcm16(float[] samples)
        {
            byte[] pcm = new byte[samples.Length * 2];
            for (int i = 0; i < samples.Length; i++) BitConverter.TryWriteBytes(new Span<byte>(pcm, i * 2, 2), (short)Math.Round(Math.Clamp(samples[i], -1f, 1f) * 32767));
            return pcm;
        }

        /// <summary>A 16-bit mono WAV file of the samples.</summary>
        public static byte[] Wav(float[] samples, int sampleRate)
        {
            byte[] pcm = Pcm16(samples);
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + pcm.Length); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(sampleRate); w.Write(sampleRate * 2); w.Write((short)2); w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(pcm.Length); w.Write(pcm);
            return ms.ToArray();
        }

        /// <summary>The first channel of a PCM WAV file (8/16/32-bit integer or 32-bit float); null if it is not one.</summary>
        public static float[] ReadWav(byte[] wav, out int sampleRate)
        {
            sampleRate = 0;
            if (wav == null || wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE") return null;
            int format = 0, channels = 1, bits = 16;
            for (int p = 12; p + 8 <= wav.Length;)
            {
                string id = Encoding.ASCII.GetString(wav, p, 4);
                int size = BitConverter.ToInt32(wav, p + 4), body = p + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToInt16(wav, body); channels = BitConverter.ToInt16(wav, body + 2);
                    sampleRate = BitConverter.ToInt32(wav, body + 4); bits = BitConverter.ToInt16(wav, body + 14);
                }
                else if (id == "data" && sampleRate > 0)
                {
                    int step = channels * bits / 8, count = Math.Min(size, wav.Length - body) / step;
                    float[] samples = new float[count];
                    for (int i = 0; i < count; i++)
                    {
                        int at = body + i * step;
                        samples[i] = bits == 8 ? (wav[at] - 128) / 128f : bits == 16 ? BitConverter.ToInt16(wav, at) / 32768f
                            : format == 3 ? BitConverter.ToSingle(wav, at) : BitConverter.ToInt32(wav, at) / 2147483648f;
                    }
                    return samples;
                }
                p = body + size + (size & 1);
            }
            return null;
        }
    }
}
