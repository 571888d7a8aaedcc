/*
 * Base component for item prefabs. The component stays disabled and only holds data. It exposes an
 * id (the GameObject name), usage and table type strings, localized names and icon spawning.
 * Subclasses add public fields and override the virtual class type, sub class type, star level and
 * JSON export methods. ToProperties and FromProperties use reflection to turn the public instance
 * fields, subclass fields included, into key/value strings and back, so an item's settings can be
 * kept as text and reapplied.
 */
using UnityEngine;
using System.Reflection;
using System.Collections.Generic;

public class Item : MonoBehaviour
{
    /// <summary>
    /// Disabling the component stops Unity from calling its per-frame methods on every item.
    /// </summary>
    void Awake()
    {
        enabled = false;
    }

    /// <summary>
    /// The base returns null, so callers must handle items that have no numeric values.
    /// </summary>
    virtual public float[] GetItemValues()
	{
		return null;
	}

	// Reflection properties
	[System.Serializable]
	public class ItemProperty
	{
		public string 	Key;
		public string 	Value;

		public ItemProperty ShallowCopy()
		{
			return (ItemProperty) this.MemberwiseClone();
		}
	}

	/// <summary>
	/// Reads every public instance field of the runtime type and stores its name with its ToString
	/// text. A null value becomes an empty string, and Description, CharacterType and UsageType are
	/// left out.
	/// </summary>
	public List<ItemProperty> ToProperties()
	{
		List<ItemProperty> properties = new List<ItemProperty>();

		FieldInfo[] myFieldInfo = GetType().GetFields(
						BindingFlags.Public | 
						BindingFlags.Instance);
		foreach (FieldInfo fi in myFieldInfo)
		{
			string fieldName = fi.Name;
			object fieldValue = fi.GetValue(this);

			if (fieldName == "Description")
			{
				continue;
			}

			if (fieldName == "CharacterType")
			{
				continue;
			}
			
			if (fieldName == "UsageType")
			{
				continue;
			}

			ItemProperty itemProperty = new ItemProperty();
			itemProperty.Key = fieldName;
			if (fieldValue != null)
			{
				itemProperty.Value = fieldValue.ToString();
			}
			else
			{
				itemProperty.Value = string.Empty;
			}
			properties.Add(itemProperty);
		}

		return properties;
	}

	/// <summary>
	/// Matches each pair to a public field by exact name and ignores keys with no such field. Only
	/// uint, int, float and string fields are written, so bool and enum fields keep their value. A
	/// failed TryParse stores 0: "abc" for an int field sets it to 0.
	/// </summary>
	public void FromProperties(List<ItemProperty> itemProperties)
	{
		FieldInfo[] myFieldInfo = GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
		foreach (ItemProperty itemProperty in itemProperties)
		{
			if (itemProperty.Key == "Description")
			{
				continue;
			}
			if (this.name == "CharacterType")
			{
				continue;
			}
			if (this.name == "UsageType")
			{
				continue;
			}

			int i = System.Array.FindIndex(myFieldInfo, x => x.Name == itemProperty.Key);
			if (i == -1)
			{
				continue;
			}

			if (myFieldInfo[i].FieldType.Equals(typeof(uint)))
			{
				uint uintValue = 0;
				uint.TryParse(itemProperty.Value, out uintValue);
				myFieldInfo[i].SetValue(this, uintValue);
			}
			else if (myFieldInfo[i].FieldType.Equals(typeof(int)))
			{
				int intValue = 0;
				int.TryParse(itemProperty.Value, out intValue);
				myFieldInfo[i].SetValue(this, intValue);
			}
			else if (myFieldInfo[i].FieldType.Equals(typeof(float)))
			{
				float floatValue = 0f;
				float.TryParse(itemProperty.Value, out floatValue);
				myFieldInfo[i].SetValue(this, floatValue);
			}
			else if (myFieldInfo[i].FieldType.Equals(typeof(string)))
			{
				myFieldInfo[i].SetValue(this, itemProperty.Value);
			}
		}
	}

	// Define options
	
    public ITEM_USAGE_TYPE	UsageType;
	
	public string	ToProductName;		// Product when sold...
	public string	ItemNameText;

	public bool		IsEquipment;

	public ITEM_USAGE_TYPE GetUsageType()
	{
		return UsageType;
	}

	public string	GetItemId()
	{
		return gameObject.name;
	}

	/// <summary>
	/// Values without a case fall through default to the same empty string as ITEM_NONE.
	/// </summary>
	public string UsageTypeToString()
    {
        string usageTypeString = string.Empty;
        switch (UsageType)
        {
            default:
            case ITEM_USAGE_TYPE.ITEM_NONE:      usageTypeString = string.Empty;            break;
            case ITEM_USAGE_TYPE.ITEM_ACTIVE:    usageTypeString = "active";                break;
            case ITEM_USAGE_TYPE.ITEM_PASSIVE:   usageTypeString = "passive";               break;
            case ITEM_USAGE_TYPE.ITEM_MONEY:     usageTypeString = "money";                 break;
            case ITEM_USAGE_TYPE.ITEM_CHARACTER: usageTypeString = "character";             break;
            case ITEM_USAGE_TYPE.ITEM_WEAPON:    usageTypeString = "weapon";                break;
            case ITEM_USAGE_TYPE.ITEM_SOULSTONE: usageTypeString = "soulstone";             break;
            case ITEM_USAGE_TYPE.ITEM_LIFETIME:  usageTypeString = "lifetime";              break;
			case ITEM_USAGE_TYPE.ITEM_TICKET:	 usageTypeString = "ticket";				break;
			case ITEM_USAGE_TYPE.ITEM_EMPTY:	 usageTypeString = "empty";				break;
        }
		return usageTypeString;
    }
	
	/// <summary>
	/// ITEM_EMPTY maps to an empty table name. Any value without its own case, such as ITEM_ACTIVE
	/// or ITEM_MONEY, maps to items.
	/// </summary>
	public string UsageTypeToTableTypeString()
    {
        string tableTypeString = string.Empty;
        switch (UsageType)
        {
            case ITEM_USAGE_TYPE.ITEM_CHARACTER: 	tableTypeString = "characters";break;
            case ITEM_USAGE_TYPE.ITEM_WEAPON:    	tableTypeString = "weapons";break;
            case ITEM_USAGE_TYPE.ITEM_SOULSTONE: 	tableTypeString = "soulstones";break;
            case ITEM_USAGE_TYPE.ITEM_LIFETIME:  	tableTypeString = "lifetime_items";break;
			case ITEM_USAGE_TYPE.ITEM_TICKET:	 	tableTypeString = "regen_items" ;break;
			case ITEM_USAGE_TYPE.ITEM_EMPTY:	 	tableTypeString = string.Empty	;break;
			default:				 				tableTypeString = "items";break;
		}
		return tableTypeString;
    }

	/// <summary>
	/// Subclasses extend this record by calling base first and then adding fields. class_type and
	/// sub_class_type come from the virtual overrides.
	/// </summary>
	virtual public JSONObject ToItemDbRuleJsonData()
	{
		JSONObject jsonItem = new JSONObject();
		jsonItem.AddField("item_name_id", gameObject.name);
		jsonItem.AddField("usage_type", UsageTypeToString());
		jsonItem.AddField("table_type", UsageTypeToTableTypeString());
		jsonItem.AddField("is_equipment", IsEquipment);
		
		jsonItem.AddField("class_type", GetItemClassType());
		jsonItem.AddField("sub_class_type", GetItemSubClassType());

		return jsonItem;
	}

	virtual public JSONObject ToProductDbRuleJsonData()
	{
		JSONObject jsonItem = new JSONObject();
		jsonItem.AddField("item_name_id", gameObject.name);
		jsonItem.AddField("table_type", UsageTypeToTableTypeString());
		return jsonItem;
	}

	virtual public MultiLanguage.ProperLangText	GetItemNameText()
	{
		MultiLanguage.ProperLangText langText = MultiLanguage.ToText(this.gameObject, this.ItemNameText);
		return langText;
	}

	/// <summary>
	/// The ToProductName text is a format string with the count as {0}: text "{0} gems" with a
	/// count of 3 gives "3 gems".
	/// </summary>
	public MultiLanguage.ProperLangText	MakeToProductName(int itemCount)
	{
		MultiLanguage.ProperLangText langText = MultiLanguage.ToText(this.gameObject, this.ToProductName);
		langText.Text = string.Format(langText.Text, itemCount);
		return langText;
	}

	virtual public string GetItemClassType()
	{
		return "ItemClass_Base";
	}

	virtual public string GetItemSubClassType()
	{
		return string.Empty;
	}

	/// <summary>
	/// Base items have no star levels, and subclasses answer from their own info.
	/// </summary>
	virtual public bool HasStarLevel(int starLevel)
	{
		return false;
	}

	/// <summary>
	/// Clones the child named iconType and returns null when no such child exists. The layer and
	/// the sorting layer are set on the clone's descendants only when the given name is not empty.
	/// </summary>
	virtual public GameObject SpawnItemIcon(string iconType, int starLevel, string layerName, string sortingLayerName)
	{
		Transform iconTr = transform.Find(iconType);
		if (iconTr == null)
		{
			return null;
		}

		GameObject outIcon = GameObject.Instantiate(iconTr.gameObject) as GameObject;
		if (outIcon != null)
		{
			if (layerName != string.Empty)
			{
				LayerUtil.SetDescendantLayer(outIcon.transform, layerName);
			}
			if (sortingLayerName != string.Empty)
			{
				LayerUtil.SetDescendantSortingLayer(outIcon.transform, sortingLayerName);
			}
		}

		return outIcon;
	}


}
