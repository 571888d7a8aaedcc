/*
 * Resolves the configured default character names and creature name to database ids through the
 * shared characters_ids rule. It exports the character ids as an array in list order.
 */
using UnityEngine;
using System.Collections.Generic;

public class rule_characters_defaults : SubRuleBase
{	
	public List<string>	 DefaultCharacterInfoNames;
	public string DefaultCreatureInfoName;
	
	public override JSONObject MakeServerRule()
	{
		JSONObject rule = new JSONObject();
		
		JSONObject default_characters = new JSONObject(JSONObject.Type.ARRAY);
		rule.AddField("default_characters", default_characters);
		
		
		for (int i = 0; i < DefaultCharacterInfoNames.Count; ++i)
		{
			var id = Rules.GetRules().characters_ids.FindCharacterInfoId(DefaultCharacterInfoNames[i]);
			if (id == -1)
			{
				// Any unresolved name aborts the whole rule and returns null rather than a partial
				// list.
				Debug.LogError("fatal error: can;'t undefned character info name");
				return null;
			}		
			JSONObject character_id = new JSONObject(id);
			default_characters.Add(character_id);
		}			
		
		var creatureId = Rules.GetRules().characters_ids.FindCharacterInfoId(DefaultCreatureInfoName);
		if (creatureId == -1)
		{
			Debug.LogError("fatal error: can;'t undefned creature info name");
			return null;
		}
		
		rule.AddField("default_creature_info_id", creatureId);
		
		return rule;
	}
}
