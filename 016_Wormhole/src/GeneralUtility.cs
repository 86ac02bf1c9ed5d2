/*
 * Two static helpers: one returns a new random GUID as text, the other writes raw PCM samples to a
 * WAV file behind a 44-byte header.
 */
using System;
using System.IO;
using System.Text;

namespace GeneralUtility
{
    public static class UUIDGenerator
    {
        /// <summary>32 位十六进制的任务 ID</summary>
        public static string GenerateUUID()
        {
            return Guid.NewGuid().ToString("N");
        }
    }

    public static class SoundUtility
    {
        /// <summary>把 PCM 数据加上 44 字节的 RIFF/WAVE 头写成 wav 文件</summary>
        public static void SaveWav(string path, byte[] pcmData, int sampleRate, int channels, int bitsPerSample)
        {
            // These are the bytes per sample frame. For example, 16-bit stereo gives 2 * 16 / 8 =
            // 4, and at 16000 Hz the byte rate written below is 64000.
            int blockAlign = channels * bitsPerSample / 8;
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts everything after this field: the 36 remaining header bytes
                // plus the data. BinaryWriter writes integers little-endian, as WAV requires.
                writer.Write(36 + pcmData.Length);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(sampleRate);
                writer.Write(sampleRate * blockAlign);
                writer.Write((short)blockAlign);
                writer.Write((short)bitsPerSample);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(pcmData.Length);
                writer.Write(pcmData);
            }
        }
    }
}
