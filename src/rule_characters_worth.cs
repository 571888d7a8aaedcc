/*
 * Holds honor worth data per star level, exports it keyed by StarLevel, and computes a character's
 * worth from its star level and character level.
 */
using UnityEngine;
using System.Collections.Generic;

public class rule_characters_worth : SubRuleBase
{
	[System.Serializable]
	public class CharacterWorthData
	{
		public int StarLevel;				// 1 ~ 6 별갯수에 차이를 줌.
		public int HonorBaseCount;			// 캐릭터가 가진 기본 명예.
		public int HonorPerCharacterLevel;	// n 명예 * 레벨 하여 Honor 추가 조정
		
		public JSONObject ToJSONObject()
		{
			JSONObject starWorthObject = new JSONObject();
			starWorthObject.AddField("StarLevel", StarLevel);
			starWorthObject.AddField("HonorBaseCount", HonorBaseCount);
			starWorthObject.AddField("HonorPerCharacterLevel", HonorPerCharacterLevel);
			return starWorthObject;
		}
	}
	public List<CharacterWorthData> StarsCharacterWorth = new List<CharacterWorthData>();
	
	public override JSONObject MakeServerRule()
	{
		JSONObject rule = new JSONObject();
		foreach (CharacterWorthData worth in StarsCharacterWorth)
		{
			// Each entry's StarLevel becomes its key, as in {"1": {...}, "2": {...}}.
			rule.AddField(worth.StarLevel.ToString(), worth.ToJSONObject());
		}
		
		return rule;
	}
	
	public CharacterWorthData  GetStarLevelCharacterWorth(int starLevel)
	{
		return StarsCharacterWorth.Find(x => x.StarLevel == starLevel);
	}
	
	public int ComputeCharacterWorth(int starLevel, int charLevel)
	{
		// 기본 가치 + 레벨에 따른 보정치
		CharacterWorthData worth = StarsCharacterWorth.Find(x => x.StarLevel == starLevel);
		if (worth == null) return 0;
		// Worth grows linearly with level: a base of 100 and 5 per level give 100 + 5 × 10 = 150
		// at level 10. An unknown star level has already returned 0 above.
		int honor = worth.HonorBaseCount + worth.HonorPerCharacterLevel * charLevel;
		return honor;
	}
}
