using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base of the scripts that act on the command events an AnimationNotifier on the same object
/// receives from its animation.
/// </summary>
public abstract class AnimationHandler : MonoBehaviour
{
    public abstract void OnAnimationEvent(AnimationNotifier sender, string commandString, List<string> eventParamString);
}
