/*
 * Groups every loaded character prefab by class type for the server. Distinct class types are
 * collected in the order they are first seen. For each type except unknown, a CharacterClass lists
 * character names per star level from 1 to MAX_STAR_LEVEL, plus a flat list of all of them. The
 * result is one object keyed by class type name.
 */
using UnityEngine;
using System.Collections.Generic;

public class rule_characters_classes : SubRuleBase
{
	[System.Serializable]
	public class StarFamilyData
	{
		public int StarLevel;
		public List<string> Items = new List<string>();				
		public StarFamilyData()
		{
			
		}
	}
	[System.Serializable]
	public class CharacterClass
	{
		public string CharacterClassType = string.Empty;
		public List<StarFamilyData> StarLevels = new List<StarFamilyData>();
		public List<string> Items = new List<string>();		
		
		public CharacterClass()
		{
			
		}
		/// <summary>
		/// Resets both lists and creates an empty bucket for each star level from 1 to
		/// MAX_STAR_LEVEL. It then adds each prefab of this class to every bucket inside its
		/// min–max star range. A character with range 2–4 lands in buckets 2, 3 and 4, and levels
		/// outside 1–6 are ignored. Prefabs without a CharacterInfo or a readable star range are
		/// skipped.
		/// </summary>
		public void MakeCharacterClass(string characterClassType, List<PrefabInfo>  allCharacterPrefabs)
		{
			CharacterClassType = characterClassType;
			StarLevels.Clear();
			Items.Clear();
			for (int i = 0; i < MAX_STAR_LEVEL; ++i)
			{
				int starLevel = i + 1;
				if (StarLevels.Find(x => x.StarLevel == starLevel) == null)
				{
					StarFamilyData star = new StarFamilyData();
					star.StarLevel = starLevel;
					StarLevels.Add(star);
				}
			}
						
			foreach (PrefabInfo pfInfo in allCharacterPrefabs)
			{	
				CharacterInfo characterInfo = pfInfo.Prefab.GetComponent<CharacterInfo>();
				if (characterInfo == null)
					continue;
				if (characterInfo.ClassType.ToString() != characterClassType)
				{
					continue;
				}
				int minStarLevel;
				int maxStarLevel;
				if (characterInfo.GetMinMaxStarLevel(out minStarLevel, out maxStarLevel) == false)
					continue;
								
				
				for (int i = 0; i < MAX_STAR_LEVEL; ++i)
				{
					int starLevel = i+1;
					if ((minStarLevel <= starLevel && starLevel <= maxStarLevel))
					{
						StarFamilyData character = StarLevels.Find(x => x.StarLevel == starLevel);
						// A name already in the bucket is not added twice; the flat Items list
						// below has no such check.
						if (character.Items.Find(x => x == characterInfo.name) != null)
							continue;
						character.Items.Add(characterInfo.name);
					}
				}
				
				Items.Add(characterInfo.name);
			}			
		}
		
		public JSONObject ExportToServerRule()
		{
			JSONObject classObject = new JSONObject();
			classObject.AddField("CharacterClassType", CharacterClassType);   
			JSONObject starLevelObject = new JSONObject();
			classObject.AddField("StarLevels", starLevelObject);
						
			// Star buckets become an object keyed by level, each level holding an array of
			// character names.
			for (int i = 0; i < StarLevels.Count; ++i)
			{
				JSONObject starArray = new JSONObject(JSONObject.Type.ARRAY);
				starLevelObject.AddField(StarLevels[i].StarLevel.ToString(), starArray);				   
				foreach(string itemObjectName in StarLevels[i].Items)
				{
		    		starArray.list.Add(JSONObject.StringObject(itemObjectName));	
				}
			}
			
            JSONObject itemObject = new JSONObject(JSONObject.Type.ARRAY);
			classObject.AddField("Items", itemObject);
			foreach(string itemObjectName in Items)
			{
	    		itemObject.list.Add(JSONObject.StringObject(itemObjectName));	
			}
			return classObject;
		}	
	}
	
	public const int MAX_STAR_LEVEL = 6;
	
	public rule_characters_classes()
	{		
	}
	
	/// <summary>
	/// Returns each distinct ClassType string once, in the order the prefabs are met.
	/// </summary>
	private List<string> FindCharactersClasses(List<PrefabInfo>  allItemPrefabs)
	{
		List<string> classTypes = new List<string>();
		foreach (PrefabInfo pfInfo in allItemPrefabs)
		{
			CharacterInfo item = pfInfo.Prefab.GetComponent<CharacterInfo>();
			string classType = item.ClassType.ToString();
			int index = classTypes.FindIndex(x => x == classType);
			if (index == -1)
			{
				classTypes.Add(classType);
			}
		}
		return classTypes;
	}
	
	private JSONObject MakeCharacterClassesToJsonObject(List<PrefabInfo> allItemPrefabs)
	{
		JSONObject output = new JSONObject();
		List<string> classTypes = FindCharactersClasses(allItemPrefabs);
		foreach(string each in classTypes)
		{			
			// The unknown class type is left out of the export.
			if (each == CharacterClassType.CLASS_TYPE.unknown.ToString())
				continue;
			CharacterClass characterClass = new CharacterClass();
			characterClass.MakeCharacterClass(each, allItemPrefabs);
			JSONObject classObject = characterClass.ExportToServerRule();
			output.AddField(characterClass.CharacterClassType, classObject);
		}
		return output;
	}
	
	public override JSONObject MakeServerRule()
	{
		CharacterFactory  cf = CharacterFactory.GetFactory();
		List<PrefabInfo>  loadedItems = cf.LoadAll();		
		JSONObject output = MakeCharacterClassesToJsonObject(loadedItems);
		return output;
	}
}
