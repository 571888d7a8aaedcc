using UnityEngine;

/// <summary>
/// Successful reinforcements; each success advances each of its quests by one.
/// </summary>
public class QuestTypeGroup_ReinforcementSucceeded : QuestTypeGroup_Normal
{
	
}
