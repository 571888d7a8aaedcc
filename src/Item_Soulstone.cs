/*
 * Item with no fields of its own, reporting ItemClass_Soulstone as its class type.
 */
using UnityEngine;

public class Item_Soulstone : Item
{
	public override string GetItemClassType()
	{
		return "ItemClass_Soulstone";
	}
}
