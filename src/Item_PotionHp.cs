/*
 * Active potion item carrying HpUpRatio, reporting ItemClass_PotionHp as its class type.
 */
using UnityEngine;

public class Item_PotionHp : Item_Active
{
    public float HpUpRatio;	// 0.2 = 20%

	public override void ConsumeItem(Character itemOwner)
	{
	}

	public override string GetItemClassType()
	{
		return "ItemClass_PotionHp";
	}
}
