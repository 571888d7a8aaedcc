/*
 * Assembles the "characters" server rule by naming each sub-rule section and adding a "characters"
 * object built directly from every prefab the CharacterFactory loads. Each character entry is
 * keyed by its CharacterInfo name and carries its class, database id, star range, creature flag
 * and main skill. The id comes from the rule_characters_ids component on the child object named
 * "ids".
 */
using UnityEngine;
using System.Collections.Generic;

public class rule_characters : RuleBase {
	
	public rule_characters()
	{		
	}
	
	public override string GetRuleName()
	{
		return "characters";
	}
	
	public override JSONObject MakeServerRule()
	{
		JSONObject rule = new JSONObject();
		rule.AddField("reinforcements", MakeSubRule("reinforcements"));
		rule.AddField("ids", MakeSubRule("ids"));
		rule.AddField("defaults", MakeSubRule("defaults"));
		rule.AddField("classes", MakeSubRule("classes"));
        rule.AddField("tree", MakeSubRule("tree"));
		rule.AddField("characters", MakeCharactersJsonObject());
		rule.AddField("db_slots", MakeSubRule("db_slots"));
		rule.AddField("worth", MakeSubRule("worth"));
		rule.AddField("upgrade", MakeSubRule("upgrade"));
		rule.AddField("abilities", MakeSubRule("abilities"));
		
		return rule;
	}
    /// <summary>
    /// Returns -1 when the "ids" child, its rule_characters_ids component or a matching name is
    /// absent, so such characters are exported with character_info_id -1.
    /// </summary>
    private int CharacterInfoNameToCharacterInfoId(string characterInfoName)
    {
        Transform idsTrans   = transform.Find("ids");
        if (idsTrans == null)
            return -1;
        rule_characters_ids rule_ids = idsTrans.gameObject.GetComponent<rule_characters_ids>();
        if (rule_ids == null)
            return -1;
        return rule_ids.FindCharacterInfoId(characterInfoName);
    }
	private JSONObject MakeCharactersJsonObject()
	{
		JSONObject output = new JSONObject();
		CharacterFactory cf = CharacterFactory.GetFactory();
		List<PrefabInfo>  loadedCharacters = cf.LoadAll();
		foreach (PrefabInfo pfInfo in loadedCharacters)
		{
			CharacterInfo characterInfo = pfInfo.Prefab.GetComponent<CharacterInfo>();
			int minStarLevel;
			int maxStarLevel;
			// Characters whose star range cannot be read are left out of the object entirely.
			if(characterInfo.GetMinMaxStarLevel(out minStarLevel, out maxStarLevel) == false)
				continue;
			JSONObject oneChracter = new JSONObject();
			output.AddField(characterInfo.name, oneChracter);
			Vector2 starLevels = new Vector2((float)minStarLevel, (float)maxStarLevel);
			oneChracter.AddField("ClassType", characterInfo.ClassType.ToString());
			oneChracter.AddField("character_info_id", CharacterInfoNameToCharacterInfoId(characterInfo.name));
			oneChracter.AddField("star_level_range", Vector2JSONObject.ToRangeJSONObject(starLevels));
			oneChracter.AddField("is_creature", ((characterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE)));
			// Only the first skill tree marked as main is used, and the field is omitted when
			// there is none.
			CharacterInfo.SkillTreeData mainSkill = characterInfo.SkillTreeList.Find(x => x.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN);
			if (mainSkill != null)
				oneChracter.AddField("main_skill", mainSkill.SkillTreeName);
		}
		return output;
	}
}
