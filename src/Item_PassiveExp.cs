/*
 * Passive item carrying ExpIncRatio, class type ItemClass_PassiveExp.
 */
using UnityEngine;

public class Item_PassiveExp : Item
{
    public float ExpIncRatio;

	public override string GetItemClassType()
	{
		return "ItemClass_PassiveExp";
	}
}
