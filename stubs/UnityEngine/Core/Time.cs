// Stand-in for Unity's Time: driven by the host's frames (Engine.Step); realtimeSinceStartup is the sum of the
// unscaled frame times, so runs are repeatable.
namespace UnityEngine
{
    public static class Time
    {
        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static double s_Time;
        internal static double s_UnscaledTime;
        internal static int s_FrameCount;
        internal static float s_TimeScale = 1f;

        internal static void Reset()
        {
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_Time = s_UnscaledTime = 0.0;
            s_FrameCount = 0;
            s_TimeScale = 1f;
        }

        internal static void Advance(float dt)
        {
            if (dt < 0f) dt = 0f;
            s_FrameCount++;
            s_UnscaledDeltaTime = dt;
            // deltaTime is not capped here, unlike Unity, which limits it to Time.maximumDeltaTime
            // (a third of a second by default).
            s_DeltaTime = dt * s_TimeScale;
            s_UnscaledTime += dt;
            s_Time += s_DeltaTime;
        }

        public static float deltaTime { get { return s_DeltaTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        public static float time { get { return (float)s_Time; } }
        public static float unscaledTime { get { return (float)s_UnscaledTime; } }
        public static float realtimeSinceStartup { get { return (float)s_UnscaledTime; } }
        public static int frameCount { get { return s_FrameCount; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }
    }
}
