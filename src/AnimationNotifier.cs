using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Receives command events from the animation of its object: the event calls EventCommand with a
/// string such as "mission" or "command param1 param2". The first word is the command, the rest are
/// its parameters; every AnimationHandler on the object gets them.
/// </summary>
public class AnimationNotifier : MonoBehaviour
{
    void Awake()
    {
        // Animation events reach disabled components, and there is no per-frame work.
        enabled = false;
    }

    public void EventCommand(string eventCommandString)
    {
        string[] words = eventCommandString.Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }

        string commandString = words[0];
        List<string> eventParamString = new List<string>(words);
        eventParamString.RemoveAt(0);

        foreach (AnimationHandler handler in GetComponents<AnimationHandler>())
        {
            handler.OnAnimationEvent(this, commandString, eventParamString);
        }
    }
}
