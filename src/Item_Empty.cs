/*
 * Placeholder item reporting ItemClass_Empty as its class type.
 */
using UnityEngine;

public class Item_Empty : Item
{
	public Item_Empty()
	{
	}

	void Start()
	{
	}
	
	void    Update() 
	{
	}

	public override string GetItemClassType()
	{
		return "ItemClass_Empty";
	}
}
