using UnityEngine;

public class Item_PassiveCooltime : Item
{
    /// <summary>
    /// 0.7 reduces a 10 second cool time to 7 seconds.
    /// </summary>
    public float CooltimeDecRatio;		// 0.7 면 10초가 7초로 감소.

	public override string GetItemClassType()
	{
		return "ItemClass_PassiveCooltime";
	}
}
