// 宿主程序：替代 Unity 播放器。搭建启动场景，实时运行帧循环，从标准输入读取鼠标与键盘命令
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using StandIn;
using UnityEngine;

namespace NorriVanPlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string persistent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NorriVan");
            Directory.CreateDirectory(persistent);
            // --serve DIR PORT：在 127.0.0.1:PORT 上启动资源/数据服务器与外部数据平台的替身，服务 DIR 目录
            int serve = Array.IndexOf(args, "--serve");
            if (serve >= 0)
            {
                Console.WriteLine("data server " + DataServer.Start(args[serve + 1], int.Parse(args[serve + 2])).url + " serving " + args[serve + 1]);
                args = args[..serve];
            }
            StartScene.Build(persistent, args.Length > 0 ? args[0] : null);

            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            PlayerCommands commands = new PlayerCommands(Console.Out);
            Engine.RunUntilQuit(() =>
            {
                if (!commands.Ready) return true;
                if (lines.TryTake(out string line)) commands.Execute(line);
                else if (lines.IsCompleted) Application.Quit();
                return true;
            });
            return 0;
        }
    }
}
