// 宿主程序：替代 Unity 播放器。搭建启动场景，实时运行帧循环，从标准输入读取鼠标与键盘命令
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using StandIn;
using UnityEngine;

namespace NorriVanPlayer
{
    public static class Program
    {
        /// <summary>
        /// Takes the --editor, --ai and --serve switches in that order, each stripping its own
        /// tokens from args, then builds the start scene from what remains and runs the frame loop;
        /// returns 0 once the loop ends.
        /// </summary>
        public static int Main(string[] args)
        {
            string persistent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "NorriVan");
            Directory.CreateDirectory(persistent);
            // --editor：扮演 Unity 编辑器（Application.isEditor）；授权服务器的替身在心跳地址的端口上一律拒绝
            int editor = Array.IndexOf(args, "--editor");
            if (editor >= 0)
            {
                Engine.isEditor = true;
                // Removes only the switch itself: with args {"a.ilabx", "--editor"}, editor is 1
                // and args becomes {"a.ilabx"}.
                args = args[..editor].Concat(args[(editor + 1)..]).ToArray();
                int port = new Uri(GeneralBehaviour.EditorAuthCheck.authServerUrl).Port;
                // A listener that cannot start, such as on a port already in use, is only
                // reported, and startup goes on.
                try { LicenceServer.Start(port); Console.WriteLine("licence server http://127.0.0.1:" + port + "/ (refuses)"); }
                catch (System.Net.HttpListenerException e) { Console.WriteLine("licence server not started: " + e.Message); }
                EditorStart.LoadScripts();
            }
            // --ai PORT：在 127.0.0.1:PORT 上启动 AI 服务的替身，并把数据虫洞的配置（Data/Resources）指向它
            int ai = Array.IndexOf(args, "--ai");
            if (ai >= 0)
            {
                // The port must follow the switch; a missing or non-numeric value makes Main throw
                // here.
                AIServer aiServer = AIServer.Start(int.Parse(args[ai + 1]));
                args = args[..ai].Concat(args[(ai + 2)..]).ToArray();
                foreach (var cfg in new[] { ("WmhQuestionToAnswerStreamByAliCfg", AIServer.ChatPath), ("WmhQuestionToAnswerStreamByAliAgentCfg", AIServer.AgentPath),
                    ("WmhStringToSoundStreamByAliCosyCfg", AIServer.TtsPath), ("WmhAudioFileUrlToStringByAliSenseVoiceCfg", AIServer.AsrPath) })
                    File.WriteAllText(Path.Combine(StartScene.DataPath, "Resources", cfg.Item1 + ".json"), aiServer.Config(cfg.Item2));
                Console.WriteLine("AI services " + aiServer.url + "/");
            }
            // --serve DIR PORT：在 127.0.0.1:PORT 上启动资源/数据服务器与外部数据平台的替身，服务 DIR 目录
            int serve = Array.IndexOf(args, "--serve");
            if (serve >= 0)
            {
                Console.WriteLine("data server " + DataServer.Start(args[serve + 1], int.Parse(args[serve + 2])).url + " serving " + args[serve + 1]);
                // Keeps only what precedes the switch, so DIR, PORT and anything after them never
                // reach the scene source.
                args = args[..serve];
            }
            // 形如 key=value 的参数（ext=ilabx&src=S5）只是启动参数 SystemSetting.Args，不是 bindingSrcPath 要打开的资源
            StartScene.Build(persistent, args.Length > 0 && !Regex.IsMatch(args[0], @"^\??\w+=") ? args[0] : null);

            BlockingCollection<string> lines = new BlockingCollection<string>();
            // Blocking reads stay on this thread, off the frame loop, which only polls the queue;
            // end of input completes the collection.
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            });
            // Background, so a thread still blocked in ReadLine does not keep the process alive
            // after the loop ends.
            reader.IsBackground = true;
            reader.Start();

            PlayerCommands commands = new PlayerCommands(Console.Out);
            Engine.RunUntilQuit(() =>
            {
                // Nothing is taken before Ready, so input that arrives early waits in the queue.
                if (!commands.Ready) return true;
                // At most one command runs per frame; Quit is requested only once stdin has closed
                // and every queued line has been taken.
                if (lines.TryTake(out string line)) commands.Execute(line);
                else if (lines.IsCompleted) Application.Quit();
                return true;
            });
            return 0;
        }
    }
}
