using UnityEngine;

/// <summary>
/// Troop battles played; every troop battle that ends in a win or a failure advances each of its
/// quests by one.
/// </summary>
public class QuestTypeGroup_TroopBattlePlayed : QuestTypeGroup_Normal
{
	
}
