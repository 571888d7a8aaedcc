// Stand-in for Unity's Time, written for this project: the clocks the frame loop (Engine.RunFrame) advances.
namespace UnityEngine
{
    /// <summary>
    /// Frame times. The scaled clock (deltaTime, time) runs at timeScale times the real one
    /// (unscaledDeltaTime, unscaledTime); timeScale 0 pauses it.
    /// </summary>
    public static class Time
    {
        private static float scale = 1f;

        /// <summary>Scaled seconds of the current frame.</summary>
        public static float deltaTime { get; private set; }

        /// <summary>Real seconds of the current frame.</summary>
        public static float unscaledDeltaTime { get; private set; }

        /// <summary>Scaled seconds since the start, up to this frame.</summary>
        public static float time { get; private set; }

        /// <summary>Real seconds since the start, up to this frame.</summary>
        public static float unscaledTime { get; private set; }

        /// <summary>Frames begun since the start.</summary>
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value; }
        }

        /// <summary>Starts a frame that lasts unscaledSeconds of real time.</summary>
        internal static void Advance(float unscaledSeconds)
        {
            unscaledDeltaTime = unscaledSeconds;
            deltaTime = unscaledSeconds * scale;
            unscaledTime += unscaledSeconds;
            time += deltaTime;
            frameCount++;
        }

        /// <summary>Back to the start: no time passed, scale 1.</summary>
        internal static void Reset()
        {
            scale = 1f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            time = 0f;
            unscaledTime = 0f;
            frameCount = 0;
        }
    }
}
