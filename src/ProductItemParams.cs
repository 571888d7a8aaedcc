/*
 * Base hook that lets a product item's extra parameters add fields to its JSON record. The base
 * adds none.
 */
using UnityEngine;

public class ProductItemParams : MonoBehaviour
{
	public ProductItemParams()
	{

	}

	virtual public void AddProductDbRuleJsonData(JSONObject jsonItem)
	{
	}
}
