// Stand-in for Unity's TouchScreenKeyboard, written for this project: the keyboard is plain state that the player stand-in or a test types into and closes.
namespace UnityEngine
{
    /// <summary>
    /// An on-screen keyboard opened with some text. Whoever plays the user sets text, then done
    /// (or wasCanceled); active is true until then. visible is true while the last keyboard opened is
    /// active.
    /// </summary>
    public class TouchScreenKeyboard
    {
        private static TouchScreenKeyboard current;

        private bool isDone;

        private bool isCanceled;

        public string text;

        public bool active;

        /// <summary>Whether the text field above the keyboard is hidden.</summary>
        public static bool hideInput;

        public static bool visible
        {
            get { return current != null && current.active; }
        }

        /// <summary>The last keyboard opened (where the player stand-in or a test types).</summary>
        public static TouchScreenKeyboard Current
        {
            get { return current; }
        }

        /// <summary>Finishing the input closes the keyboard.</summary>
        public bool done
        {
            get { return isDone; }
            set
            {
                isDone = value;
                if (value)
                    active = false;
            }
        }

        /// <summary>Cancelling the input closes the keyboard (and it is done).</summary>
        public bool wasCanceled
        {
            get { return isCanceled; }
            set
            {
                isCanceled = value;
                if (value)
                    done = true;
            }
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            TouchScreenKeyboard keyboard = new TouchScreenKeyboard();
            keyboard.text = text;
            keyboard.active = true;
            current = keyboard;
            return keyboard;
        }
    }
}
