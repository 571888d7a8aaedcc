/*
 * Adds EffectiveHours to the product JSON as effective_hours.
 */
using UnityEngine;

public class ProductItemParams_LifetimeExp : ProductItemParams
{
	public int EffectiveHours;

	public override void AddProductDbRuleJsonData(JSONObject jsonItem)
	{
		jsonItem.AddField("effective_hours", EffectiveHours);
	}	
}
