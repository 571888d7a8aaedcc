/*
 * Shop product component holding a price, a category, a delivery place and a list of item slots.
 * Each slot may offer several candidate items with probabilities, counts and star ranges. The
 * component stays disabled and is only read. Its helpers decide whether the product has a random
 * outcome and whether it is sold for real money, and they fetch its localized names by fixed keys.
 */
using UnityEngine;
using System.Collections.Generic;

public class Product : MonoBehaviour
{
	void Awake()
	{
		enabled = false;
	}


# region Define Class

	[System.Serializable]
	public class ProductItemData
	{
		public float			Probability = 0f;
		public GameObject       ItemObject;
		public GameObject		ExtendedParams;		// ExtendedParams context. item_count:random range, item_star_count:random range ...
		public Vector2			CountRange = Vector2.one;
		public Vector2			ItemStarRange = Vector2.one;
	};

    [System.Serializable]
    public class ProductItem
    {
		/// <summary>
		/// One slot of the product. Two or more entries make its outcome random.
		/// </summary>
		public List<ProductItemData>	OneOfItems = new List<ProductItemData>();
	};

#endregion Define Class

	public void Convert()
	{
	}

	/// <summary>
	/// A product is random either by item choice or by star level. Entries (1,1) and (1,3) give the
	/// range (1,3), so the product counts as random even with one candidate per slot.
	/// </summary>
	public bool		HasRandomItem()
	{
		foreach (Product.ProductItem productItem in ProductItemList)
		{
			if (productItem.OneOfItems.Count >= 2)
			{
				return true;
			}
		}

		Vector2 starLevelRange = FindStarLevelRange();
		if (starLevelRange.x != starLevelRange.y)
		{
			return true;	// random star level
		}
		return false;
	}

	/// <summary>
	/// Takes the lowest x and the highest y of all entries' ItemStarRange, so (2,2) and (3,5) give
	/// (2,5). With no entries it returns (0,0).
	/// </summary>
	public Vector2	FindStarLevelRange()
	{
		Vector2 starLevelRange = Vector2.zero;
		bool	initialized = false;
		foreach (Product.ProductItem productItem in ProductItemList)
		{
			foreach (Product.ProductItemData itemData in productItem.OneOfItems)
			{
				if (initialized == false)
				{
					starLevelRange = itemData.ItemStarRange;
					initialized = true;
				}
				else
				{
					if (itemData.ItemStarRange.x < starLevelRange.x)
					{
						starLevelRange.x = itemData.ItemStarRange.x;
					}
					if (starLevelRange.y < itemData.ItemStarRange.y)
					{
						starLevelRange.y = itemData.ItemStarRange.y;
					}
				}
			}

		}
		return starLevelRange;
	}

	/// <summary>
	/// Only products listed in a shop category and priced in DOLLAR count.
	/// </summary>
	public bool IsInAppProduct()
	{
		if (ShopCategory == SHOP_CATEGORY.NONE)
		{
			return false;	// not in shop or buy in app
		}

		if (PriceUnit != PRICE_UNIT.DOLLAR)
		{
			return false;	// iap sku
		}

		return true;
	}

	public MultiLanguage.ProperLangText  FindProductName()
    {
        return MultiLanguage.KeyToText(this.gameObject, "name");
    }

	public MultiLanguage.ProperLangText  FindMailName()
    {
        return MultiLanguage.KeyToText(this.gameObject, "mail_name");
    }

    public MultiLanguage.ProperLangText  FindShopCardName()
    {
        return MultiLanguage.KeyToText(this.gameObject, "shop_card_name");
    }
	
    public MultiLanguage.ProperLangText  FindExplanationName()
    {
        return MultiLanguage.KeyToText(this.gameObject, "explanation_name");
    }

    public MultiLanguage.ProperLangText  FindExplanationText()
    {
        return MultiLanguage.KeyToText(this.gameObject, "explanation_text");
    }

	#region Common Fields
    public enum SHOP_CATEGORY : int
    {
        NONE = 0,
        ITEM,
        CHARACTER,
        DIAMOND,
        GOLD,
        FAKE
    };

	public enum SEND_PLACE : int
	{
		MAIL = 0,
		DIRECT,
	};

	public enum PRICE_UNIT : int
    {
        GOLD = 0,
        DIAMOND,
        DOLLAR
    };
	#endregion Common Fields

    public SHOP_CATEGORY    ShopCategory;
	public SEND_PLACE		SendPlace;
    public PRICE_UNIT		PriceUnit;
    public int              Price;

	public int DisplayOrder = 0;    

	public List<ProductItem> ProductItemList = new List<ProductItem>();
}
