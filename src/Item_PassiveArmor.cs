/*
 * Passive item carrying a Defense value, class type ItemClass_PassiveArmor.
 */
using UnityEngine;

public class Item_PassiveArmor : Item
{
    public float Defense;

	public override string GetItemClassType()
	{
		return "ItemClass_PassiveArmor";
	}
}
