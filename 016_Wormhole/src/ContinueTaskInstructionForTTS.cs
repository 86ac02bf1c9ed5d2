/*
 * Builds the JSON-serializable message for one step of a duplex speech-synthesis websocket task: a
 * header with action, task id and streaming mode, and a payload with the text to synthesize. The
 * text constructor gives a continue-task message, and the other constructor turns it into a
 * finish-task message with empty text. An empty task id makes the header generate a fresh UUID, so
 * a caller continuing an existing task must pass that task's id.
 */
using System;
using UnityEngine;
using Wormhole;
using GeneralUtility;

namespace Wormhole
{
    /// <summary>
    /// 继续任务请求指令。
    /// </summary>
    [Serializable]
    public class ContinueTaskInstructionForTTS
    {
        /// <summary>
        /// Both constructors replace these initial instances, so the field initializers only matter
        /// for deserialization or reflection-created objects.
        /// </summary>
        public Header header = new Header();
        public Payload payload = new Payload();

        public ContinueTaskInstructionForTTS(string _content, string taskID = "")
        {
            header = new Header(taskID);
            payload = new Payload();
            payload.input.text = _content;
        }

        /// <summary>
        /// By C# overload rules, a call with a single string argument binds here and not to the
        /// text constructor, so that string becomes the task id.
        /// </summary>
        public ContinueTaskInstructionForTTS(string taskID = "")
        {
            header = new Header(taskID);
            header.action = "finish-task";
            payload = new Payload();
        }

        [Serializable]
        public class Header
        {
            public string action =
                "continue-task"; //action（string，必选）：指令名称。固定为continue-task，即continue-task指令在websocket message中的位置为header下的action字段。
            public string task_id = "";

            public string streaming =
                "duplex"; //streaming（string，必选）：header下的streaming字段仅支持字符串duplex（全双工）

            public Header(string _taskID = "")
            {
                // Null and empty are treated alike. Either one gets a newly generated id, so two
                // instructions built without an id never share a task.
                if (string.IsNullOrEmpty(_taskID))
                {
                    this.task_id = UUIDGenerator.GenerateUUID();
                }
                else
                {
                    task_id = _taskID;
                }
            }
        }

        [Serializable]
        public class Payload
        {
            public TextInput input = new TextInput();

            [Serializable]
            public class TextInput
            {
                public string text; //具体的合成文本。
            }
        }
    }
}
