using UnityEngine;

public class Item_Active : Item
{
    /// <summary>
    /// Minimum cool time, equal to the duration of the item's effect.
    /// </summary>
    public float CoolTime;	 // 최소 cool time(=해당 effect의duration 시간)

	virtual public void ConsumeItem(Character itemOwner)
	{
	}

	public override string GetItemClassType()
	{
		return "ItemClass_Active";
	}
}
