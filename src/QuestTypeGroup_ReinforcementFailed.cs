using UnityEngine;

/// <summary>
/// Failed reinforcements; each failure advances each of its quests by one.
/// </summary>
public class QuestTypeGroup_ReinforcementFailed : QuestTypeGroup_Normal
{
	
}
