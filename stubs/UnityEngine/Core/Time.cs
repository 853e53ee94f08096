// Stand-in for UnityEngine.Time: frame and clock values, advanced by PlayerLoopStandIn.RunFrame.
namespace UnityEngine
{
    public static class Time
    {
        static float s_Time, s_DeltaTime, s_UnscaledTime, s_FixedTime;
        static bool s_InFixedStep;

        public static float time => s_InFixedStep ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixedStep ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float fixedTime => s_FixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => PlayerLoopStandIn.RealTime;

        // When above zero every frame advances the clock by exactly this much and frames are not paced to real time.
        public static float captureDeltaTime { get; set; }

        internal static void BeginFrame(float unscaledDelta)
        {
            ++frameCount;
            s_UnscaledTime += unscaledDelta;
            s_DeltaTime = unscaledDelta * timeScale;
            s_Time += s_DeltaTime;
        }

        internal static void BeginFixedStep()
        {
            s_FixedTime += fixedDeltaTime;
            s_InFixedStep = true;
        }

        internal static void EndFixedStep() { s_InFixedStep = false; }
    }
}
