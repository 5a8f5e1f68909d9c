// Stand-in for the Unity engine: Time (frame clock advanced by the player loop).
namespace UnityEngine
{
    public static class Time
    {
        private static float s_LevelLoadTime;
        private static double s_Time; // kept in double: a float sum drops the short frames of a long run
        public static float time => (float)s_Time;
        public static float deltaTime { get; private set; }
        internal const float maximumDeltaTime = 0.3333333f;
        internal static int frameCount { get; private set; }
        public static float realtimeSinceStartup => UnityPlayerLoop.RealTime;
        public static float timeSinceLevelLoad => time - s_LevelLoadTime;

        internal static void Advance(float realDelta)
        {
            deltaTime = realDelta;
            s_Time += deltaTime;
            frameCount++;
        }
        internal static void LevelLoaded() => s_LevelLoadTime = time;
    }
}
