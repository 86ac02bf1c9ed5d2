// 替身：Unity 的 Screen 与 Resolution（stand-in for UnityEngine.Screen; 1920×1080 unless set）
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        static int s_width = 1920, s_height = 1080;
        public static int width => s_width;
        public static int height => s_height;
        /// <summary>
        /// dpi is fixed at 96 here, while Unity reports the display's DPI, or 0 when it is unknown.
        /// </summary>
        public static float dpi => 96f;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Resolution currentResolution => new Resolution { width = s_width, height = s_height, refreshRate = 60 };

        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, 0);
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            s_width = width; s_height = height; fullScreen = fullscreen;
        }

        internal static void Reset() { s_width = 1920; s_height = 1080; fullScreen = true; }
    }
}
