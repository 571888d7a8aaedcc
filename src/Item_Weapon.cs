/*
 * Weapon item whose GameObject name is the weapon name prefixed with Item_. The prefix is stripped
 * to find the weapon in the WeaponFactory, which supplies its sub class, star levels and localized
 * name.
 */
using UnityEngine;

public class Item_Weapon : Item
{

	public override string GetItemClassType()
	{
		return "ItemClass_Weapon";
	}

	/// <summary>
	/// Drops the first five characters whatever they are, so the name must start with Item_:
	/// Item_Axe gives Axe, and a shorter name throws.
	/// </summary>
	public string ToWeaponNameId()
	{
		string itemNameId = gameObject.name;
		string weaponItemNameId = itemNameId.Substring("Item_".Length);
		return weaponItemNameId;
	}

	public static string WeaponItemNameIdToWeaponNameId(string weaponItemNameId)
	{
		return weaponItemNameId.Substring("Item_".Length);
	}

	public static string WeaponNameIdToWeaponItemNameId(string weaponNameId)
	{
		return "Item_" + weaponNameId;
	}

	public override string GetItemSubClassType()
	{
		string weaponNameId = ToWeaponNameId();
		WeaponFactory factory = WeaponFactory.GetFactory();
		WeaponInfo weaponInfo = factory.FindPrefabComponent<WeaponInfo>(weaponNameId);
		if (weaponInfo == null)
		{
			return string.Empty;
		}

		return weaponInfo.WeaponClassType.ToString();
	}


	/// <summary>
	/// The star level must match a StarLevels entry exactly. A missing weapon or a missing base
	/// status gives false.
	/// </summary>
	public override bool HasStarLevel(int starLevel)
	{
		string weaponNameId = ToWeaponNameId();
		WeaponFactory factory = WeaponFactory.GetFactory();
		WeaponInfo weaponInfo = factory.FindPrefabComponent<WeaponInfo>(weaponNameId);
		if (weaponInfo == null)
		{
			return false;
		}
		if (weaponInfo.WeaponBaseStatus != null)
		{
			if (weaponInfo.WeaponBaseStatus.StarLevels.Find(x => x.StarLevel == starLevel) != null)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Falls back to an empty text when the weapon is not found.
	/// </summary>
	public override MultiLanguage.ProperLangText GetItemNameText()
	{
		string weaponNameId = ToWeaponNameId();
		WeaponFactory factory = WeaponFactory.GetFactory();
		WeaponInfo weaponInfo = factory.FindPrefabComponent<WeaponInfo>(weaponNameId);
		if (weaponInfo == null)
		{
			return MultiLanguage.CreateEmptyProperLangText();
		}
		return weaponInfo.GetWeaponNameText();
	}
}
