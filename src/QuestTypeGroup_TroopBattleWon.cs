using UnityEngine;

/// <summary>
/// Troop battle wins; a win advances each of its quests by one.
/// </summary>
public class QuestTypeGroup_TroopBattleWon : QuestTypeGroup_Normal
{
	
}
