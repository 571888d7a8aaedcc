// Stand-in for Unity's Screen, written for this project: a screen of 1280 x 720 pixels unless set otherwise.
namespace UnityEngine
{
    /// <summary>The screen's size in pixels and its settings.</summary>
    public static class Screen
    {
        public static int width = 1280;

        public static int height = 720;

        /// <summary>Seconds before the device dims, or a SleepTimeout value.</summary>
        public static int sleepTimeout = SleepTimeout.SystemSetting;

        public static bool showCursor = true;
    }
}
