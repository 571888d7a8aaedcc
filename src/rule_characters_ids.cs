/*
 * Pairs database character ids with character prefab objects. MakeServerRule exports one entry per
 * valid pair, keyed by the id, with the prefab's CharacterInfo name and a melee or ranged attack
 * type. The two Find methods scan the same list in opposite directions and return the first match.
 */
using UnityEngine;
using System.Collections.Generic;

public class rule_characters_ids : SubRuleBase
{
	[System.Serializable]
	public class DbCharacterInfoId
	{	
		public int character_info_id;
		public GameObject character_info_object;		
	}	
	public List<DbCharacterInfoId> CharacterInfoIds = new List<DbCharacterInfoId>();

	
	
	public override JSONObject MakeServerRule()
	{
		JSONObject rule = new JSONObject();
		
		foreach (DbCharacterInfoId ids in CharacterInfoIds)
		{ 
			
			// Null entries, missing objects and objects without a CharacterInfo are skipped rather
			// than exported.
			if (ids == null || ids.character_info_object == null)
			{
				Debug.Log("LoadCharacterInfoIds(): null chracter info");
				continue;
			}
			
			CharacterInfo characterInfo = ids.character_info_object.GetComponent<CharacterInfo>();
			if (characterInfo == null)
			{					
					continue;
			}
			
			int db_id = ids.character_info_id;
			string characterInfoName = characterInfo.name;
			string attackType = string.Empty;
			if (CharacterInfo.IsMeleeCharacter(characterInfo.AttackType))
				attackType = "melee_attack";
			else
				attackType = "range_attack";
				
			JSONObject ids_rule = new JSONObject();
			ids_rule.AddField("character_info_id", db_id);
			ids_rule.AddField("character_info_name", characterInfoName);
			ids_rule.AddField("attack_type", attackType);
			
			rule.AddField(db_id.ToString(), ids_rule);
		}
		return rule;
	}
	
	public int FindCharacterInfoId(string character_info_name)
	{
		foreach (DbCharacterInfoId ids in CharacterInfoIds)
		{
			if (ids.character_info_object == null)
			{	
				continue;
			}
			
			CharacterInfo characterInfo = ids.character_info_object.GetComponent<CharacterInfo>();			
			if (characterInfo != null && character_info_name == characterInfo.name)
			{
				return ids.character_info_id;
			}
		}
		// -1 means no entry's CharacterInfo has that name; the defaults rule treats it as not
		// found and aborts.
		return -1;
	}
	
	public string FindCharacterInfoName(int character_info_id)
	{
		foreach (DbCharacterInfoId ids in CharacterInfoIds)
		{
			if (ids.character_info_id == character_info_id && ids.character_info_object != null)
			{
				CharacterInfo characterInfo = ids.character_info_object.GetComponent<CharacterInfo>();
				if (characterInfo != null)
					return characterInfo.name;
			}
		}
		// An empty string is returned when the id is absent or its object lacks a CharacterInfo.
		return string.Empty;
	}
	
}
