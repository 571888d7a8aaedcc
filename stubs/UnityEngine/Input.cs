// Stand-in for Unity's Input (Input, Touch), written for this project: buttons, pointer and touches are fed by the player stand-in or a test and seen by the scripts frame by frame.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Button presses and releases given with SetButton are taken one per button per frame at the
    /// frame's start (NextFrame), so a press and a release given together are seen in two frames:
    /// GetButtonDown in the first, GetButtonUp in the second. Touches given with SetTouches are seen
    /// one call a frame: the first call's in the next frame, the second's in the frame after, and so on.
    /// </summary>
    public static class Input
    {
        private class Button
        {
            public bool Held;
            public bool Down;
            public bool Up;
            public Queue<bool> Pending = new Queue<bool>();
        }

        private static readonly Dictionary<string, Button> buttons = new Dictionary<string, Button>();

        private static readonly Queue<Touch[]> pendingTouches = new Queue<Touch[]>();

        private static Touch[] touches = new Touch[0];

        /// <summary>The pointer in screen pixels from the bottom left.</summary>
        public static Vector3 mousePosition { get; set; }

        /// <summary>Presses (down = true) or releases the named button from the next frame on.</summary>
        public static void SetButton(string name, bool down)
        {
            Button button;
            if (!buttons.TryGetValue(name, out button))
            {
                button = new Button();
                buttons.Add(name, button);
            }
            button.Pending.Enqueue(down);
        }

        /// <summary>The touches seen during one frame: the frame after those of the previous call.</summary>
        public static void SetTouches(params Touch[] nextTouches)
        {
            pendingTouches.Enqueue(nextTouches ?? new Touch[0]);
        }

        /// <summary>Called by the frame loop at the start of each frame.</summary>
        internal static void NextFrame()
        {
            foreach (Button button in buttons.Values)
            {
                button.Down = false;
                button.Up = false;
                while (button.Pending.Count > 0)
                {
                    bool down = button.Pending.Dequeue();
                    if (down == button.Held)
                        continue;
                    button.Held = down;
                    button.Down = down;
                    button.Up = !down;
                    break;
                }
            }
            touches = pendingTouches.Count > 0 ? pendingTouches.Dequeue() : new Touch[0];
        }

        /// <summary>Forgets every button, touch and the pointer position.</summary>
        internal static void Reset()
        {
            buttons.Clear();
            touches = new Touch[0];
            pendingTouches.Clear();
            mousePosition = Vector3.zero;
        }

        public static bool GetButton(string buttonName)
        {
            Button button;
            return buttons.TryGetValue(buttonName, out button) && button.Held;
        }

        public static bool GetButtonDown(string buttonName)
        {
            Button button;
            return buttons.TryGetValue(buttonName, out button) && button.Down;
        }

        public static bool GetButtonUp(string buttonName)
        {
            Button button;
            return buttons.TryGetValue(buttonName, out button) && button.Up;
        }

        public static int touchCount
        {
            get { return touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }
    }

    /// <summary>One finger on the screen during a frame.</summary>
    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public float deltaTime;
        public TouchPhase phase;
    }
}
