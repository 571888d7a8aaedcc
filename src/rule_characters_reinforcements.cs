/*
 * Holds the reinforcement tuning: success probability, failure outcome and gold cost for each
 * level, a maximum reinforcement level per star level, and linear HP and power gain per level.
 * MakeServerRule exports the levels keyed by ReinfocementLevel, and the getters answer lookups
 * from the same data.
 */
using UnityEngine;
using System.Collections.Generic;


public class rule_characters_reinforcements : SubRuleBase
{
	[System.Serializable]
	public class ReinfocementInfo
	{
		public int ReinfocementLevel;										// 강화단계
		public float Probability;											// 성공 확률
		public REINFORCEMENT_RESULT_TYPE FailedResultActionType;			// 실패하면 생길 결과
		public int GoldCost;												// 강화단계를 올릴 때 필요한 돈
		
		public JSONObject ToJsonObject()
		{
			JSONObject reinforcementInfo = new JSONObject();
			reinforcementInfo.AddField("ReinfocementLevel", ReinfocementLevel);
			reinforcementInfo.AddField("Probability", Probability);
			reinforcementInfo.AddField("FailedResultActionType", FailedResultActionType.ToString());
			reinforcementInfo.AddField("GoldCost", GoldCost);
			return reinforcementInfo;
		}	
	}
	public float HpIncRatioToReinforcement;											// 강화 1 단계당 체력 증가율
	public float PwIncRatioToReinforcement;											// 강화 1 단계당 전투력
	public List<int> MaxLevelsForStarLevel = new List<int>();						// 각 별레벨 마다 (별1개, 별2개, 별3개, ..) 최대 강화가능 레벨
	public List<ReinfocementInfo> ReinforcementLevels = new List<ReinfocementInfo>();
	

	private string ReinforcementPartTypeToString(REINFORCEMENT_PART_TYPE partType)
	{
		return partType.ToString().ToLower();
	}
	
	public override JSONObject MakeServerRule()
	{
		JSONObject reinforcements = new JSONObject();
		JSONObject MaxLevelsObject = new JSONObject(JSONObject.Type.ARRAY);
		reinforcements.AddField("MaxLevelsForStarLevel", MaxLevelsObject);
		for (int i = 0 ; i < MaxLevelsForStarLevel.Count; ++i)
		{
			MaxLevelsObject.Add(MaxLevelsForStarLevel[i]);			 
		}
		JSONObject pw_levels = new JSONObject();
		reinforcements.AddField("ReinforcementLevels", pw_levels);
		foreach (ReinfocementInfo pwLevel in ReinforcementLevels)
		{
			pw_levels.AddField(pwLevel.ReinfocementLevel.ToString(), pwLevel.ToJsonObject());
		}
		reinforcements.AddField("HpIncRatioToReinforcement", HpIncRatioToReinforcement);
		reinforcements.AddField("PwIncRatioToReinforcement", PwIncRatioToReinforcement);
		
		return reinforcements;
	}
	
	/// <summary>
	/// The star level is used directly as a zero-based list index. With MaxLevelsForStarLevel [5,
	/// 10, 15], starLevel 1 gives 10, while starLevel 3 or any negative value gives 0.
	/// </summary>
	public int GetMaxReinforcementLevel(int starLevel)
	{
		if (starLevel < 0)
			return 0;
		
		if (starLevel < MaxLevelsForStarLevel.Count)
			return MaxLevelsForStarLevel[starLevel];
		return 0;
	}
	
	public int GetLastMaxReinforcementLevel()
	{
		// Returns the last list entry, or 0 for an empty list.
		if (MaxLevelsForStarLevel.Count <= 0)
			return 0;
		return MaxLevelsForStarLevel[MaxLevelsForStarLevel.Count - 1];
	}
	
	public float GetReinforcementHpIncRatio(int reinforcementLevel)
	{
		// Gain is linear: a ratio of 0.05 at level 4 gives 0.2, and level 0 gives 0.
		return HpIncRatioToReinforcement * reinforcementLevel;
	}
	
	public float GetReinforcementPwIncRatio(int reinforcementLevel)
	{
		return PwIncRatioToReinforcement * reinforcementLevel;
	}	
	
	public ReinfocementInfo GetReinfocementInfo(int reinforcementLevel)
	{
		// Returns null when no entry has that level; the first match wins if levels repeat.
		return ReinforcementLevels.Find(x => x.ReinfocementLevel == reinforcementLevel);
	}
	
	/// <summary>
	/// Matches the three enum names exactly and case-sensitively. Any other string sets
	/// isResultType to false and returns RESULT_LEVEL_OFF, so callers must check the flag to tell a
	/// real RESULT_LEVEL_OFF from an unknown value.
	/// </summary>
	public static REINFORCEMENT_RESULT_TYPE  ServerStringToResultType(string resultString, out bool isResultType)
	{
		isResultType = true;
		if (resultString == "RESULT_LEVEL_OFF")
		{
			return REINFORCEMENT_RESULT_TYPE.RESULT_LEVEL_OFF;
		}
		
		if (resultString == "RESULT_LEVEL_DOWN")
		{
			return REINFORCEMENT_RESULT_TYPE.RESULT_LEVEL_DOWN;
		}
		
		if (resultString == "RESULT_LEVEL_UP")
		{
			return REINFORCEMENT_RESULT_TYPE.RESULT_LEVEL_UP;
		}
		isResultType = false;
		return REINFORCEMENT_RESULT_TYPE.RESULT_LEVEL_OFF;
	}
	
	/// <summary>
	/// Power and HP take separate reinforcement levels, each scaled by its own per-level ratio.
	/// </summary>
	public ReinforcementStatus ComputeReinforcementStatus(int pwReinforcementLevel, int hpReinforcementLevel)
	{
		ReinforcementStatus reinforce = new ReinforcementStatus();
		reinforce.Ratio_Pw = GetReinforcementPwIncRatio(pwReinforcementLevel);
		reinforce.Ratio_Hp = GetReinforcementHpIncRatio(hpReinforcementLevel);
		return reinforce;
	}
}
