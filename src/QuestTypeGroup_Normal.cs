using UnityEngine;

/// <summary>
/// Adds nothing to QuestTypeGroup_Normal; the separate type only gives the component its own class
/// name.
/// </summary>
public class QuestTypeGroup_CompletedDaily : QuestTypeGroup_Normal
{
	
}

public class QuestTypeGroup_CharacterOwned : QuestTypeGroup_Normal
{
	
}
