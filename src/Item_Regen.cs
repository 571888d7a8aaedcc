/*
 * Item whose regen settings go into the item JSON under keys spelled like the fields. Its maximum
 * count grows with the user level.
 */
using UnityEngine;

public class Item_Regen : Item
{
	public int		RegenMiniutes;	
	public int 		RegenLimitedCount;
	public int		PlusCountPerUserLevel;
	public bool		FillOnUserLevelUp;

	public override JSONObject ToItemDbRuleJsonData()
	{
		JSONObject jsonItem = base.ToItemDbRuleJsonData();
		jsonItem.AddField("RegenMiniutes", RegenMiniutes);
		jsonItem.AddField("RegenLimitedCount", RegenLimitedCount);
		jsonItem.AddField("PlusCountPerUserLevel", PlusCountPerUserLevel);
		jsonItem.AddField("FillOnUserLevelUp", FillOnUserLevelUp);

		return jsonItem;
	}

	public override string GetItemClassType()
	{
		return "ItemClass_Regen";
	}

	/// <summary>
	/// The maximum is linear in level: a limit of 5 plus 2 per level gives 25 at level 10.
	/// </summary>
	public int ComputeRegenMaxCount(int userLevel)
	{
		return RegenLimitedCount + PlusCountPerUserLevel * userLevel;
	}
}
