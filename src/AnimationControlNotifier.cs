using UnityEngine;

/// <summary>
/// Base of scripts driven by labels in their object's animation. A label is an animation event
/// that calls EventLabel with the label name; each one reaches EventLabelHandler. EventGoto jumps
/// the animation to a label, whose event then fires as the animation runs on from there.
/// </summary>
public class AnimationControlNotifier : MonoBehaviour
{
    /// <summary>
    /// Name of the method the label events call.
    /// </summary>
    public const string LabelFunctionName = "EventLabel";

    /// <summary>
    /// Called by a label event of the animation.
    /// </summary>
    public void EventLabel(string labelName)
    {
        EventLabelHandler(labelName);
    }

    /// <summary>
    /// Override to act on the labels; the base ignores them.
    /// </summary>
    public virtual void EventLabelHandler(string labelName)
    {
    }

    public bool HasLabel(string labelName)
    {
        AnimationState labelState;
        float labelTime;
        return FindLabel(labelName, out labelState, out labelTime);
    }

    /// <summary>
    /// Plays the clip holding the label and moves it to the label's time. Does nothing when no clip
    /// has the label.
    /// </summary>
    public void EventGoto(string labelName)
    {
        AnimationState labelState;
        float labelTime;
        if (FindLabel(labelName, out labelState, out labelTime) == false)
        {
            return;
        }

        GetComponent<Animation>().Play(labelState.name);
        labelState.time = labelTime;
    }

    /// <summary>
    /// Looks through the clips of the object's Animation for the label event; the first found wins.
    /// </summary>
    bool FindLabel(string labelName, out AnimationState labelState, out float labelTime)
    {
        labelState = null;
        labelTime = 0.0f;

        Animation animation = GetComponent<Animation>();
        if (animation == null)
        {
            return false;
        }

        foreach (AnimationState state in animation)
        {
            if (state == null || state.clip == null || state.clip.events == null)
            {
                continue;
            }

            foreach (AnimationEvent animationEvent in state.clip.events)
            {
                if (animationEvent.functionName == LabelFunctionName && animationEvent.stringParameter == labelName)
                {
                    labelState = state;
                    labelTime = animationEvent.time;
                    return true;
                }
            }
        }

        return false;
    }
}
