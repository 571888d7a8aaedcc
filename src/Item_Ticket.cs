/*
 * Regen item whose sub class type is always ticket.
 */
using UnityEngine;

public class Item_Ticket : Item_Regen
{
	public override string GetItemSubClassType()
	{
		return "ticket";
	}
}
