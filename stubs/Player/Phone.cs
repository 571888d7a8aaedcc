// Stand-in for the phone's screen, written for this project: a finger on a drawn button, a finger
// dragged across a touch region, what the screen shows, and the touch keyboard. The game's own
// region look-up and hit test decide what a tap hits; this only puts the finger where the button
// is drawn.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace StandInPlayer
{
    public static class Phone
    {
        /// <summary>
        /// Puts a Fire1 press and release at the screen point where the active button of that id
        /// (and extend id, when given) is drawn through the GUI camera: the press is seen in the next
        /// frame, the release in the frame after. False when no such button is on the screen.
        /// </summary>
        public static bool Tap(string buttonId, string userExtendId = null)
        {
            Camera guiCamera = SceneSystem.GetSystemObject<Camera>("GuiCamera");
            GuiButton button = Object.FindObjectsOfType<GuiButton>().LastOrDefault(x => x.ButtonId == buttonId && (userExtendId == null || x.UserExtendId == userExtendId));
            if (guiCamera == null || button == null)
            {
                return false;
            }
            Vector3 center = button.GetGuiCenter();
            Camera cullingCamera = button.CullingCamera == string.Empty ? null : SceneSystem.GetSystemObject<Camera>(button.CullingCamera);
            if (cullingCamera != null)
            {
                center = button.GetGuiCenter(cullingCamera, guiCamera);
            }
            Input.mousePosition = guiCamera.WorldToScreenPoint(center);
            PressAndRelease("Fire1");
            return true;
        }

        /// <summary>The frames a drag's finger takes to move.</summary>
        private const int DragMoveFrames = 6;

        /// <summary>The player's "drag &lt;RegionId&gt; &lt;dx&gt; &lt;dy&gt;"; 0 when the words don't parse.</summary>
        public static int Drag(string arguments)
        {
            string[] words = arguments.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            float dx, dy;
            if (words.Length != 3 || float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dx) == false
                || float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out dy) == false)
            {
                return 0;
            }
            return Drag(words[0], dx, dy);
        }

        /// <summary>
        /// A finger pressed at the centre of the active touch region of that id (where the GUI camera
        /// draws it), moved by (dx, dy) GUI units over DragMoveFrames frames and lifted: one touch
        /// phase a frame from the next frame on. Returns the frames it takes; 0 when no such region
        /// is on the screen.
        /// </summary>
        public static int Drag(string regionId, float dx, float dy)
        {
            Camera guiCamera = SceneSystem.GetSystemObject<Camera>("GuiCamera");
            TouchRegion region = Object.FindObjectsOfType<TouchRegion>().LastOrDefault(x => x.InputButtonName == regionId && x.ActiveRegion);
            if (guiCamera == null || region == null)
            {
                return 0;
            }
            Vector3 center = region.GetRegionBounds().center;
            Vector2 from = guiCamera.WorldToScreenPoint(center);
            Vector2 to = guiCamera.WorldToScreenPoint(center + new Vector3(dx, dy, 0f));
            Input.SetTouches(new Touch { position = from, phase = TouchPhase.Began });
            Vector2 last = from;
            for (int i = 1; i <= DragMoveFrames; i++)
            {
                Vector2 position = from + (to - from) * ((float)i / DragMoveFrames);
                Input.SetTouches(new Touch { position = position, deltaPosition = position - last, phase = TouchPhase.Moved });
                last = position;
            }
            Input.SetTouches(new Touch { position = to, phase = TouchPhase.Ended });
            return DragMoveFrames + 2;
        }

        /// <summary>The player's "click &lt;label&gt;": the OnGUI button drawn with that text is pressed in the next frame; false when none is drawn.</summary>
        public static bool Click(string label)
        {
            if (GUI.DrawnButtons.Contains(label) == false)
            {
                return false;
            }
            GUI.Click(label);
            return true;
        }

        /// <summary>The press is seen in the next frame and the release in the frame after.</summary>
        public static void PressAndRelease(string button)
        {
            Input.SetButton(button, true);
            Input.SetButton(button, false);
        }

        /// <summary>Types the text into the open touch keyboard and closes it; false when none is open.</summary>
        public static bool Type(string text)
        {
            TouchScreenKeyboard keyboard = TouchScreenKeyboard.Current;
            if (keyboard == null || keyboard.active == false)
            {
                return false;
            }
            keyboard.text = text;
            keyboard.done = true;
            return true;
        }

        /// <summary>A line for each active root object: its active buttons' ids and its active texts (text meshes, then letter texts, then damage numbers); then the OnGUI buttons drawn.</summary>
        public static string Screen()
        {
            StringBuilder screen = new StringBuilder();
            GuiButton[] buttons = Object.FindObjectsOfType<GuiButton>();
            TextMesh[] texts = Object.FindObjectsOfType<TextMesh>();
            GuiLetterText[] letterTexts = Object.FindObjectsOfType<GuiLetterText>();
            DamageNumberText[] numbers = Object.FindObjectsOfType<DamageNumberText>();
            FieldInfo number = typeof(DamageNumberText).GetField("NumberText", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (GameObject root in Object.FindObjectsOfType<GameObject>().Where(x => x.transform.parent == null))
            {
                List<string> shown = buttons.Where(x => x.transform.root == root.transform)
                    .Select(x => string.IsNullOrEmpty(x.UserExtendId) ? x.ButtonId : x.ButtonId + " " + x.UserExtendId).ToList();
                shown.AddRange(texts.Where(x => x.transform.root == root.transform && x.text != string.Empty).Select(x => "\"" + x.text + "\""));
                shown.AddRange(letterTexts.Where(x => x.transform.root == root.transform && x.CurrentText != string.Empty).Select(x => "\"" + x.CurrentText + "\""));
                shown.AddRange(numbers.Where(x => x.transform.root == root.transform).Select(x => "\"" + number.GetValue(x) + "\""));
                if (shown.Count > 0)
                {
                    screen.AppendLine(root.name + ": " + string.Join(", ", shown));
                }
            }
            if (GUI.DrawnButtons.Count > 0)
            {
                screen.AppendLine("OnGUI: " + string.Join(", ", GUI.DrawnButtons));
            }
            return screen.ToString();
        }
    }
}
