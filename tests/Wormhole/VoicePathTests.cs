// 007 口述步骤的语音通路：按住话筒录音（016 WmhMicrophoneToMulti）、经声音管理上传到资源服务器替身、语音识别虫洞识别上传的录音、
// 按参考答案的编辑距离或经提示词与问答虫洞由 AI 评分
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GeneralCtrller;
using NorriVan.CommonStep;
using StandIn;
using UnityEngine;
using Wormhole;
using Xunit;

namespace NorriVan.Tests.Wormhole
{
    /// <summary>
    /// Adds a local AI service and a file server to the mission test base. Dispose stops both
    /// before the base cleanup.
    /// </summary>
    public class VoicePathTests : Mission.MissionTest, System.IDisposable
    {
        readonly AIServer ai = AIServer.Start();
        readonly DataServer files;

        public VoicePathTests()
        {
            files = DataServer.Start(Directory.CreateDirectory(Path.Combine(persistentDir, "served")).FullName);
            // The static URL root points at the file server, so the step's upload lands there and
            // the test can inspect it.
            SystemSetting.Instance.serverStaticUrlRoot = files.url;
        }

        /// <summary>
        /// Reads Voice.cuso from the Data folder beside this source file, found through the
        /// compile-time path CallerFilePath supplies.
        /// </summary>
        private static string Bundle([CallerFilePath] string file = "") => File.ReadAllText(Path.Combine(Path.GetDirectoryName(file), "Data", "Voice.cuso"));

        private CommonMissionSrc OpenVoiceMission()
        {
            // Sets the inherited mission and viewer fields that Part and Step resolve paths
            // against. Then it gives the recognition and chat nodes their local service configs
            // before the mission starts.
            Open(Package("Voice", "cuso", Bundle(), null));
            Until(() => Object.FindObjectOfType<CommonStepsViewer>() != null);
            mission = GameObject.Find("Voice(Clone)").GetComponent<CommonMissionSrc>();
            viewer = Object.FindObjectOfType<CommonStepsViewer>().transform;
            Engine.Step();
            Part("StepGroupContent/Speak/Answer").GetComponent<WmhAudioFileUrlToStringByAliSenseVoice>().SetAuthInfo(ai.Config(AIServer.AsrPath));
            Part("AI/Chat").GetComponent<WmhQStringToAStringByAli>().SetAuthInfo(ai.Config(AIServer.ChatPath));
            StartMission();
            return mission;
        }

        [Fact]
        public void SpokenAnswerIsRecordedUploadedRecognisedAndJudged()
        {
            OpenVoiceMission();
            var step = Step<CommonVoiceJudgeStep>("Speak/Answer");
            Assert.True(step.IsActiveStep);

            // 按住话筒说话 1.5 秒再松开：录音交给步骤，弹出评判窗口
            Microphone.StandInFeed(AIVoice.Speak("光合作用需要水", 16000));
            // Puts the mouse over the Scene/Mic object as seen by the head's main camera, so
            // pressing the left button starts recording.
            Input.SetMousePosition(CtrllerManager.instance.myCtrller.head.myMainCam.WorldToScreenPoint(Part("Scene/Mic").position)); Engine.Step();
            Input.PressMouse(0); Engine.Step();
            Assert.True(Microphone.IsRecording(null));
            Engine.StepSeconds(1.5f);
            Input.ReleaseMouse(0); Engine.Step();
            Engine.StepSeconds(0.5f);   // 评判窗口打开
            Assert.False(Microphone.IsRecording(null));
            CommonVoiceJudgeTrigger trigger = Object.FindObjectOfType<CommonVoiceJudgeTrigger>();

            // 确定：上传录音，识别它自己的地址，按编辑距离评分（7 字差 2 字）
            Press(trigger.confimBtn.gameObject);
            Until(() => Part("Data/Said").GetComponent<CommonStringDatum>().value == "光合作用需要水");
            ReceivedRequest upload = files.received.Single();
            Assert.StartsWith("/TempFiles/TempAudio/", upload.path);
            // 1.5 s × 16000 Hz × 2 bytes is 48000 bytes after a 44-byte header. The range of 1.4
            // to 1.6 s allows for frame timing.
            Assert.InRange(upload.body.Length, 44 + 1.4 * 32000, 44 + 1.6 * 32000);   // 录到的 1.5 秒，16 位 16000 Hz
            // The single recognition request carries the uploaded file's path, so the node was
            // given the address of its own recording.
            Assert.Contains(upload.path, ai.received.Single().Text);
            Respond();
            // The test expects three quarters of the step's full score, within one decimal place.
            Assert.Equal(step.GetFullScoreOfStep * 0.75f, step.GetScore, 1);
        }

        [Fact]
        public void RecognisedTextIsJudgedByTheAIThroughThePrompt()
        {
            OpenVoiceMission();
            var step = Step<CommonVoiceJudgeStep>("Speak/AIAnswer");
            // Passes recognised text straight to the step, skipping recording and upload, so only
            // the prompt and chat path is exercised.
            step.ProcessRecognizedResultText_ByWmhAudioFileUrlToStringByAliSenseVoice("光合作用需要水");
            Until(() => Tips.Contains("扣除"));
            Assert.Contains("学生回答「光合作用需要水」", ai.received.Single().Text);
            Assert.Contains("扣除" + (step.GetFullScoreOfStep * 0.25f).ToString("F1") + "分", Tips);   // 得分75：扣四分之一

            // 识别失败：去掉 "failed:" 后提示原因，不评分
            var first = Step<CommonVoiceJudgeStep>("Speak/Answer");
            first.ProcessRecognizedResultText_ByWmhAudioFileUrlToStringByAliSenseVoice("failed:下载音频失败：404");
            Assert.Equal("语音识别文本失败.下载音频失败：404", Tips);
        }

        public new void Dispose()
        {
            // Both servers are stopped before the base cleanup. Because IDisposable is listed
            // again, calls through the interface reach this method.
            ai.Dispose();
            files.Dispose();
            base.Dispose();
        }
    }
}
