// 替身：Unity 的 Time（stand-in for UnityEngine.Time; advanced by StandIn.Engine）
namespace UnityEngine
{
    public static class Time
    {
        internal static float s_time, s_unscaledTime, s_timeSinceLevelLoad, s_deltaTime = 1f / 60f, s_unscaledDeltaTime = 1f / 60f;
        internal static int s_frameCount;
        static float s_timeScale = 1f;

        public static float time => s_time;
        public static float deltaTime => s_deltaTime;
        public static float unscaledTime => s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount => s_frameCount;
        /// <summary>The loop's own clock (unscaled time of the stepped frames).</summary>
        public static float realtimeSinceStartup => s_unscaledTime;
        public static float timeScale
        {
            get => s_timeScale;
            set => s_timeScale = value < 0f ? 0f : value;
        }
        public static bool inFixedTimeStep { get; internal set; }

        internal static void Reset(float step)
        {
            s_time = s_unscaledTime = s_timeSinceLevelLoad = 0f;
            s_deltaTime = s_unscaledDeltaTime = step;
            s_frameCount = 0;
            s_timeScale = 1f;
            fixedDeltaTime = step;
            maximumDeltaTime = 1f / 3f;
            inFixedTimeStep = false;
        }

        /// <summary>
        /// dt is not limited by maximumDeltaTime here, whereas Unity caps deltaTime at that value.
        /// </summary>
        internal static void Advance(float dt)
        {
            s_frameCount++;
            s_unscaledDeltaTime = dt;
            s_unscaledTime += dt;
            s_deltaTime = dt * s_timeScale;
            s_time += s_deltaTime;
            s_timeSinceLevelLoad += s_deltaTime;
        }
        internal static void LevelLoaded() => s_timeSinceLevelLoad = 0f;
    }
}
