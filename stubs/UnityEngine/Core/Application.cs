// 替身：Unity 的 Application（stand-in for UnityEngine.Application; folders set by StandIn.Engine.SetFolders）
using System;
using StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20,
        PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, Lumin = 33, Stadia = 34, CloudRendering = 35,
        GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38, LinuxServer = 43, WindowsServer = 44, OSXServer = 45,
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static Application() { Engine.Init(); }

        internal static string s_dataPath, s_streamingAssetsPath, s_persistentDataPath, s_temporaryCachePath;

        public static string dataPath => s_dataPath;
        public static string streamingAssetsPath => s_streamingAssetsPath;
        public static string persistentDataPath => s_persistentDataPath;
        public static string temporaryCachePath => s_temporaryCachePath;

        // the editor stand-in plays the Windows editor the project is written for
        public static RuntimePlatform platform => Engine.isEditor ? RuntimePlatform.WindowsEditor : RuntimePlatform.LinuxPlayer;
        public static bool isEditor => Engine.isEditor;
        /// <summary>
        /// Always true here, while Unity reports false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static string version => "1.0";
        public static string productName => "NorriVan";
        public static string companyName => "DefaultCompany";
        public static int targetFrameRate { get; set; } = -1;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceived?.Invoke(condition, stackTrace, type);
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e) { Console.Out.WriteLine("Exception in a log handler: " + e); }
        }

        /// <summary>
        /// This only logs the URL, while Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        public static void Quit() => Engine.quitRequested = true;
        /// <summary>
        /// The exit code is ignored and only the quit flag is set.
        /// </summary>
        public static void Quit(int exitCode) => Engine.quitRequested = true;
    }
}
