// Stand-in for UnityEngine.Time: advances by a set step each frame, never by the wall clock.
namespace UnityEngine
{
    /// <summary>
    /// Unity's Time also offers unscaledDeltaTime and realtimeSinceStartup, which this stub lacks.
    /// </summary>
    public static class Time
    {
        static float frameTime, frameDelta;
        internal static bool inFixedStep;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount { get; private set; }
        public static float time => inFixedStep ? fixedTime : frameTime;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float fixedTime { get; internal set; }

        internal static void BeginFrame(float step)
        {
            frameCount++;
            frameDelta = step * timeScale;
            frameTime += frameDelta;
        }
        internal static void ResetClock()
        {
            frameTime = frameDelta = 0f;
            fixedTime = 0f; frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f; inFixedStep = false;
        }
    }
}
