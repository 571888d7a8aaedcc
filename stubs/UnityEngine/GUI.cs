// Stand-in for Unity's immediate-mode GUI, written for this project: there is no screen to draw on, so the buttons drawn in a frame's OnGUI calls are listed by their text, and a player's click presses the button of that text in the next frame's OnGUI; fields keep their text.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Immediate-mode controls drawn from OnGUI (which the frame loop calls once a frame, after LateUpdate).</summary>
    public static class GUI
    {
        private static string pendingClick;

        private static string click;

        private static List<string> drawing = new List<string>();

        /// <summary>The texts of the buttons drawn in the last frame's OnGUI calls.</summary>
        public static List<string> DrawnButtons { get; private set; } = new List<string>();

        /// <summary>The button drawn with this text is pressed in the next frame's OnGUI calls.</summary>
        public static void Click(string text)
        {
            pendingClick = text;
        }

        /// <summary>True when the button was clicked this frame: the first one drawn with the clicked text.</summary>
        public static bool Button(Rect position, string text)
        {
            drawing.Add(text);
            if (click == null || click != text)
                return false;
            click = null;
            return true;
        }

        /// <summary>The field's text after this frame's typing; nothing types into it here.</summary>
        public static string TextField(Rect position, string text)
        {
            return text;
        }

        /// <summary>Called by the frame loop before the frame's OnGUI calls.</summary>
        internal static void BeginFrame()
        {
            click = pendingClick;
            pendingClick = null;
            drawing = new List<string>();
        }

        /// <summary>Called by the frame loop after the frame's OnGUI calls.</summary>
        internal static void EndFrame()
        {
            DrawnButtons = drawing;
            click = null;
        }

        internal static void Reset()
        {
            pendingClick = null;
            click = null;
            drawing = new List<string>();
            DrawnButtons = new List<string>();
        }
    }
}
