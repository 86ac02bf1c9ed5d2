// 016 的 AI 虫洞：问答、流式问答、智能体问答、语音合成、语音识别与测试模式，经由本地的 AI 服务替身
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Wormhole;
using Xunit;

namespace NorriVan.Tests.Wormhole
{
    public class AIServiceTests : WormholeTest
    {
        /// <summary>
        /// Scored is the reply expected for Question from the local AI service. Both the plain and
        /// the streamed chat tests compare against it.
        /// </summary>
        const string Question = "参考答案「光合作用需要阳光」，学生回答「光合作用需要水」，请给出得分和解析";
        const string Scored = "得分：75；解析：回答「光合作用需要水」与参考答案「光合作用需要阳光」相差2个字。";

        [Fact]
        public void ChatAnswersTheQuestionThroughTheLastDatumEvent()
        {
            Sink sink = NewSink();
            // Node creates the wormhole node configured for the chat path. The lambda wires its
            // last-datum event to the sink's Text method.
            var chat = Node<WmhQStringToAStringByAli>(AIServer.ChatPath, c => c.drivingEventByLastDatum = To(sink, "Text"));
            chat.StartTransData(Question);
            Until(() => sink.texts.Count > 0);
            Engine.Step(5);
            // After five more frames there is still exactly one text, so the last-datum event
            // fired only once for the answer.
            Assert.Equal(new[] { Scored }, sink.texts);
            ReceivedRequest req = ai.received.Single();
            // The request body must be exactly this: one user message holding the question, with
            // stream set to false, plus the model from the service config.
            Assert.Equal("{\"messages\":[{\"role\":\"user\",\"content\":\"" + Question + "\"}],\"stream\":false,\"model\":\"qwen-standin\"}", req.Text);

            // 结束后入口放开，下一个问题照常回答
            chat.StartTransData("今天星期几");
            Until(() => sink.texts.Count > 1);
            Assert.Equal("你问的是「今天星期几」，共5个字。", sink.texts[1]);
        }

        [Fact]
        public void ChatRefusedForItsKeyGivesNoAnswerButFreesTheNode()
        {
            Sink sink = NewSink();
            var chat = Node<WmhQStringToAStringByAli>(AIServer.ChatPath, c => c.drivingEventByLastDatum = To(sink, "Text"));
            // A key of a single space still sends one request, but the test expects no answer even
            // after thirty further frames.
            chat.SetAuthInfo("{\"apiKey\":\" \"}");
            chat.StartTransData("你好");
            Until(() => ai.received.Count == 1);
            Engine.Step(30);
            Assert.Empty(sink.texts);

            // With the real config restored, the same node answers. This shows the refused request
            // left it free for the next question.
            chat.SetAuthInfo(ai.Config(AIServer.ChatPath));
            chat.StartTransData("你好");
            Until(() => sink.texts.Count == 1);
            Assert.Equal("你问的是「你好」，共2个字。", sink.texts[0]);
        }

        [Fact]
        public void StreamedChatArrivesPieceByPieceAndEndsWithTheWholeAnswer()
        {
            Sink all = NewSink("All"), last = NewSink("Last");
            var stream = Node<WmhQStringToAStringStreamByAli>(AIServer.ChatPath, s =>
            {
                s.drivingEventAllways = To(all, "Text");
                s.drivingEventByLastDatum = To(last, "Text");
            });
            stream.StartTransData(Question);
            Until(() => last.texts.Count > 0);
            Engine.Step(5);
            // 最后的 stop 事件不带 content：最后数据事件照样驱动一次
            Assert.Equal(new[] { Scored }, last.texts);
            // The all-event can repeat a text, so Distinct is taken first. There must be more than
            // one distinct piece, and each must be a prefix of the whole answer.
            string[] partial = all.texts.Distinct().ToArray();
            Assert.True(partial.Length > 1, "pieces: " + partial.Length);
            Assert.All(partial, p => Assert.StartsWith(p, Scored));
            Assert.Contains("\"stream\":true", ai.received.Single().Text);
        }

        [Fact]
        public void AgentKeepsItsSessionAndSendsEachPieceOnce()
        {
            Sink parts = NewSink("Parts"), last = NewSink("Last");
            var agent = Node<WmhQStringToAStringStreamByAliAgent>(AIServer.AgentPath, a =>
            {
                a.drivingEventAllwaysByStreamStringPart = To(parts, "Text");
                a.drivingEventByLastDatum = To(last, "Text");
            });
            agent.StartTransData("水的化学式");
            Until(() => last.texts.Count == 1);
            Assert.Equal("第1轮：你问的是「水的化学式」，共5个字。", last.texts[0]);
            // Joining the pieces gives exactly the final answer, so no piece was sent twice or
            // left out.
            Assert.Equal(last.texts[0], string.Concat(parts.texts));

            agent.StartTransData("再说一遍");
            Until(() => last.texts.Count == 2);
            Assert.Equal("第2轮：你问的是「再说一遍」，共4个字。", last.texts[1]);
            // The first request sends an empty session_id. The second sends a 32-character id, and
            // the reply's round number 2 shows the service kept the session.
            string session = SimpleJSON.JSON.Parse(ai.received[1].Text)["input"]["session_id"].Value;
            Assert.Equal(32, session.Length);
            Assert.Equal("", SimpleJSON.JSON.Parse(ai.received[0].Text)["input"]["session_id"].Value);
        }

        /// <summary>
        /// Returns the .wav files saved under TFWormholeRealVoice in the given persistent
        /// directory, or an empty array while that folder does not exist yet.
        /// </summary>
        private static string[] Recordings(string persistent) =>
            Directory.Exists(Path.Combine(persistent, "TFWormholeRealVoice")) ? Directory.GetFiles(Path.Combine(persistent, "TFWormholeRealVoice"), "*.wav") : new string[0];

        [Fact]
        public void SpeechSynthesisPlaysTheTextFedInPiecesAndSavesTheRecording()
        {
            Sink sink = NewSink();
            AudioSource speaker = new GameObject("Speaker").AddComponent<AudioSource>();
            var tts = Node<WmhStringToSoundStreamByAliCosy>(AIServer.TtsPath, t =>
            {
                t.playingAudioSource = speaker;
                t.voiceRecord = true;
                // The first-datum event goes to Call and every clip goes to Clip. The assertions
                // below then count one call and one clip.
                t.drivingEventByFirstDatum = To(sink, "Call");
                t.drivingEventAllways = To(sink, "Clip");
            });
            tts.Initialize();   // 配置改过之后重新连接（请求头在 Initialize 里生成）
            // The text is fed in two pieces ten frames apart. The run-task request checked below
            // carries the joined text, so both pieces went into one task.
            tts.StartTransData("你好，");
            Engine.Step(10);
            tts.StartTransData("欢迎来到数据虫洞。");
            Until(() => speaker.isPlaying);
            Assert.Equal(1, sink.calls);
            // 22050 Hz × 60 is one minute of samples. The single clip must be longer than that,
            // which marks it as the long streaming clip, not a short one.
            Assert.True(sink.clips.Single().samples > 22050 * 60);   // 流式的长片段
            // Waits until one recording is saved and playback has ended, so the file read below is
            // complete.
            Until(() => Recordings(persistentDir).Length == 1 && !speaker.isPlaying);

            byte[] wav = File.ReadAllBytes(Recordings(persistentDir)[0]);
            // The recording must come back at 22050 Hz and be heard as the full joined text. The
            // run-task payload must also name the voice Libai.
            float[] samples = AIVoice.ReadWav(wav, out int rate);
            Assert.Equal(22050, rate);
            Assert.Equal("你好，欢迎来到数据虫洞。", AIVoice.Hear(samples, rate));
            var run = SimpleJSON.JSON.Parse(ai.received.First(r => r.method == "WS").Text);
            Assert.Equal("run-task", run["header"]["action"].Value);
            Assert.Equal("你好，欢迎来到数据虫洞。", run["payload"]["input"]["text"].Value);
            Assert.Equal("Libai", run["payload"]["parameters"]["voice"].Value);
        }

        [Fact]
        public void ShortSpeechPlaysWhenTheTaskFinishes()
        {
            Sink sink = NewSink();
            // No AudioSource is set here. The test only checks the clip event, the finish-task
            // request and the saved recording.
            var tts = Node<WmhStringToSoundStreamByAliCosy>(AIServer.TtsPath, t =>
            {
                t.voiceRecord = true;
                t.drivingEventAllways = To(sink, "Clip");
            });
            tts.Initialize();
            tts.StartTransData("好");
            Until(() => Recordings(persistentDir).Length == 1);
            // 不足1秒的声音在任务完成时播放，结束指令每隔一段时间才重发一次
            Assert.Single(sink.clips);
            Assert.Single(ai.received, r => r.Text.Contains("finish-task"));
            byte[] wav = File.ReadAllBytes(Recordings(persistentDir)[0]);
            Assert.Equal("好", AIVoice.Hear(AIVoice.ReadWav(wav, out int rate), rate));
        }

        [Fact]
        public void SpeechRecognitionGivesTheTextOfTheAudioFileOrFailed()
        {
            // Writes a 16 kHz WAV of the spoken answer into servedDir, so the node can fetch it by
            // URL from the local server.
            File.WriteAllBytes(Path.Combine(servedDir, "answer.wav"), AIVoice.Wav(AIVoice.Speak("光合作用需要阳光", 16000), 16000));
            Sink sink = NewSink();
            var asr = Node<WmhAudioFileUrlToStringByAliSenseVoice>(AIServer.AsrPath, a => a.drivingEventByLastDatum = To(sink, "Text"));
            asr.StartTransData(server.url + "answer.wav");
            Until(() => sink.texts.Count == 1);
            Assert.Equal("光合作用需要阳光", sink.texts[0]);

            asr.StartTransData(server.url + "missing.wav");
            Until(() => sink.texts.Count == 2);
            // A failed download arrives through the same last-datum event. It is a text starting
            // with "failed:" followed by the reason and the HTTP status 404.
            Assert.Equal("failed:下载音频失败：404", sink.texts[1]);
        }

        [Fact]
        public void EmptyKeysRunTheTestModeOnceThenTheRealService()
        {
            Sink all = NewSink("All"), last = NewSink("Last");
            // A null path builds the node without a service config. SetAuthInfo with an empty url
            // then puts it in test mode.
            var stream = Node<WmhQStringToAStringStreamByAli>(null, s =>
            {
                s.drivingEventAllways = To(all, "Text");
                s.drivingEventByLastDatum = To(last, "Text");
            });
            stream.SetAuthInfo("{\"url\":\"\"}");
            stream.StartTransData("你好");
            Engine.StepSeconds(3);
            // After three seconds there is exactly one last-datum text, and the service has
            // received no request at all.
            Assert.Single(last.texts);
            Assert.StartsWith("当前为测试模式", last.texts[0]);
            // 测试模式的流式文本是逐渐变长的前缀，不会自我重复
            Assert.All(all.texts, t => Assert.StartsWith(t, last.texts[0]));
            Assert.Empty(ai.received);

            // 配置补全之后不再走测试模式
            stream.SetAuthInfo(ai.Config(AIServer.ChatPath));
            stream.StartTransData("你好");
            Until(() => last.texts.Count == 2);
            Assert.Equal("你问的是「你好」，共2个字。", last.texts[1]);
        }
    }
}
