/*
 * Turns an animation event with the command "mission" into a DoMission call on this object's
 * MissionObject, which RequireComponent keeps attached. Any other command is ignored.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MissionObject))]
public class EventCommandAnimHandler : AnimationHandler
{
    public override void OnAnimationEvent(AnimationNotifier sender, string commandString, List<string> eventParamString)
    {
        if (commandString == "mission")
        {
            MissionObject missionObject = gameObject.GetComponent<MissionObject>();
            missionObject.DoMission();
        }
    }
}
