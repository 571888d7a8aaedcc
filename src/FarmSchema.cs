/*
 * Holds farm seed data on a scene object: the seed name and reward type enums, the seed list
 * edited in the inspector, and lookups for a seed's data, its per-step plant icon prefab found
 * among child transforms, and its localized name.
 */
using System.Collections.Generic;
using UnityEngine;

public class FarmSchema : MonoBehaviour
{
	public enum SEED_NAME
	{
		None,
		Wheat,
		Mushroom,
		IronTree,
		Tomato,
		Pumpkin,
		Grape,
		Apple,
		Cacao,
	}
	
	public enum SEED_TYPE
	{
		Gold,
		Meat,
		Honor,
	}

	[System.Serializable]
	public class SeedData
	{
		public SEED_NAME SeedName;
		public SEED_TYPE SeedType;
		public int RewardCount;
	}

	public List<SeedData> Seeds = new List<SeedData>();
	
	//----------------------------------
	
	public SeedData FindSeedData(SEED_NAME seedName)
	{
		// Returns the first matching entry, or null when the seed is not listed.
		return Seeds.Find(x => x.SeedName == seedName);
	}
	
	//--------------------------------
	//--------------------------------
	
	public GameObject FindPlantIconPrefab(SEED_NAME seedName, int step)
	{
		// Tomato at step 2 looks for "PlantIcons/Tomato/Step2", then falls back to
		// "CommonPlantIcons/Step2".
		Transform prefab_trans = transform.Find("PlantIcons/" + seedName.ToString() + "/Step" + step);
		if(prefab_trans == null)
		{
			// まだ作成されていない場合は、共通プレファブを使う
			prefab_trans = transform.Find("CommonPlantIcons/Step" + step);
			if(prefab_trans == null)
			{
				return null;
			}
		}
		
		// Returns the child object itself, not a copy, and FarmMenu instantiates it before use.
		return prefab_trans.gameObject;
	}

	//--------------------------------
	//--------------------------------
	
	public MultiLanguage.ProperLangText FindSeedNameText(SEED_NAME seedName)
	{
		// The enum name, such as "Wheat", serves as the translation key.
		return MultiLanguage.KeyToText(gameObject, seedName.ToString());
	}
}
