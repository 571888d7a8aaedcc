// Stand-in for Unity's immediate-mode GUI, written for this project: there is no screen to draw on, so no button is ever pressed and fields keep their text.
namespace UnityEngine
{
    /// <summary>Immediate-mode controls drawn from OnGUI (which this player never calls).</summary>
    public static class GUI
    {
        /// <summary>True when the button was clicked this frame; nothing can click it here.</summary>
        public static bool Button(Rect position, string text)
        {
            return false;
        }

        /// <summary>The field's text after this frame's typing; nothing types into it here.</summary>
        public static string TextField(Rect position, string text)
        {
            return text;
        }
    }
}
