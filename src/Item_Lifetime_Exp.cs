/*
 * Lifetime item with no fields of its own, reporting ItemClass_Lifetime.
 */
using UnityEngine;

public class Item_Lifetime_Exp : Item
{
    public Item_Lifetime_Exp()
    {
    }

	public override string GetItemClassType()
	{
		return "ItemClass_Lifetime";
	}
}
