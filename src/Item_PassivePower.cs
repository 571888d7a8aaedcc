/*
 * Passive item carrying PowerIncRatio, class type ItemClass_PassivePower.
 */
using UnityEngine;

public class Item_PassivePower : Item
{    
    public float PowerIncRatio;
    
	public override string GetItemClassType()
	{
		return "ItemClass_PassivePower";
	}
}
