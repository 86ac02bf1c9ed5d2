/*
 * Serializable message classes for the CosyVoice speech task protocol, turned into JSON with
 * JsonUtility. RunTaskInstructionForCosyTTS opens a task by carrying the model, voice and audio
 * parameters together with the first text. ContinueTaskInstructionForCosyTTS carries more text for
 * the same task. Both share one header shape, and the task id must match across every message of a
 * task.
 */
using System;
using UnityEngine;
using Wormhole;
using GeneralUtility;

namespace Wormhole
{
    /// <summary>
    /// 运行任务请求指令。
    /// </summary>
    [Serializable]
    public class RunTaskInstructionForCosyTTS
    {
        public Header header = new Header();
        public Payload payload = new Payload();

        /// <summary>
        /// The model and streaming arguments overwrite the header and payload defaults. Callers
        /// that also need a specific voice or text set those fields after construction.
        /// </summary>
        public RunTaskInstructionForCosyTTS(string _model = "cosyvoice-v1", string _task_id = "",
            string _streaming = "duplex")
        {
            header = new Header(_task_id);
            header.streaming = _streaming;

            payload = new Payload();
            payload.model = _model;
        }

        [Serializable]
        public class Header
        {
            public string action =
                "run-task"; //action（string，必选）：指令名称。固定为run-task，即run-task指令在websocket message中的位置为header下的action字段。
            public string task_id = "";

            public string streaming =
                "duplex"; //streaming（string，必选）：header下的streaming字段仅支持字符串duplex（全双工）

            public Header(string _task_id = "")
            {
                // An empty id here yields a new UUID. The streaming component copies that UUID
                // back into its own state, so the continue and finish messages that follow can
                // reuse it.
                if (string.IsNullOrEmpty(_task_id))
                {
                    this.task_id = UUIDGenerator.GenerateUUID();
                }
                else
                {
                    task_id = _task_id;
                }
            }
        }

        [Serializable]
        public class Payload
        {
            /// <summary>
            /// This default is replaced by the constructor's _model argument, so it only shows up
            /// on instances built without that constructor.
            /// </summary>
            public string model = "cosyvoice-v1";
            public string task_group = "audio"; //task_group （string，必选）：固定为 audio。
            public string task = "tts"; //task（string，必选）：固定为tts。
            public string function = "SpeechSynthesizer"; //function（string，必选）：固定为SpeechSynthesizer
            public TextInput input = new TextInput(); //input（object，必选）：请求输入字段列表

            public Parameters parameters =
                new Parameters(); //parameters (object)：音频参数，包括音色、采样率、语速、音量等

            [Serializable]
            public class TextInput
            {
                public string text; //待合成文本，用于指定输入的词条。  目前支持中文、英文、中英文混或sentence list（数组类型：["句子1","句子2", ... "句子N"]  数组长度及文本长度限制：与text不同在于：数组中每一个句子作为一个request独立合成后使用enable_ssml拼接，大量句子时能明显减少交互次数从而降低合成延迟。  语音合成模型cosyvoice-v2支持对文本中的数字进行阿拉伯数字、中文数字的合成， 并可以通过模型参数language_hints 指定输入语言，相关说明请参见WebSocket API。
            }

            [Serializable]
            public class Parameters
            {
                public string text_type = "PlainText"; //text_type（string，必选）：输入文本类型，可选值：PlainText。
                /// <summary>
                /// The streaming component overwrites this default with the name of its voice enum.
                /// </summary>
                public string voice = "longxiaochun";
                public string format = "wav"; //format（string，必选）：输出音频的编码格式。
                /// <summary>
                /// The streaming component never changes this value, and its player decodes at the
                /// same 22050 Hz. If it were changed here alone, playback speed would no longer
                /// match the audio.
                /// </summary>
                public int sample_rate = 22050; //sample_rate（integer，选填）：输出音频的采样率（单位：Hz）
                public int volume = 50; //volume（integer，选填）：输出音频的音量。
                public int rate = 1; //rate（float，选填）：输出音频的语速。
                public int pitch = 1; //pitch（float，选填）：输出音频的语调
            }
        }
    }

    [Serializable]
    public class ContinueTaskInstructionForCosyTTS
    {
        public Header header = new Header();
        public Payload payload = new Payload();

        /// <summary>
        /// Header() always generates a UUID first. A non-empty _taskID then replaces it, and an
        /// empty one leaves the fresh, unrelated id in place.
        /// </summary>
        public ContinueTaskInstructionForCosyTTS(string _content, string _taskID = "")
        {
            header = new Header();
            if (!string.IsNullOrEmpty(_taskID))
            {
                header.task_id = _taskID;
            }
            payload = new Payload();
            payload.input.text = _content;
        }


        [Serializable]
        public class Header
        {
            public string action = "continue-task"; //header下联系action字段的值必须是:continue-task。
            public string task_id = ""; //Task ID，在全双工任务中必选。
            public string streaming = "duplex"; //header下的streaming字段必须是duplex。

            /// <summary>
            /// Unlike the header of the other continue class, this constructor takes no id, so
            /// callers set task_id afterwards.
            /// </summary>
            public Header()
            {
                task_id= UUIDGenerator.GenerateUUID();
            }
        }

        [Serializable]
        public class Payload
        {
            public TextInput input = new TextInput();

            [Serializable]
            public class TextInput
            {
                public string text = ""; //具体合成的文本。
            }
        }
    }
}
