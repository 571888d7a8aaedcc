/*
 * Holds the troop-battle tuning data and turns it into one JSON server rule: the GP matching
 * settings, the per-league win-streak bonuses keyed by tier, and three top-level numbers. Each
 * nested class exports itself through its own ExportToServerRule, and MakeServerRule puts the
 * pieces together. ComputeMatchingGp uses the same GpMatching data to derive a matching GP from a
 * BP, a team GP and a streak count. MakeServerRule runs it on the Test_ fields and only logs the
 * result.
 */
using UnityEngine;
using System.Collections.Generic;

public class rule_battles_troop_battle : SubRuleBase
{
	[System.Serializable]
	public class BonusRewrad
	{
		public int VictoryCount;																	// 연승 몇 번째 승리시 지급인지? 3연승, 5연승 등
		public int BattlePoint;																		
		
		public JSONObject ExportToServerRule()
		{
			JSONObject object_rule = new JSONObject();
			object_rule.AddField("VictoryCount", VictoryCount);
			object_rule.AddField("BattlePoint", BattlePoint);
			
			return object_rule;
		}
	}
	[System.Serializable]
	public class LeagueBonusRewrad
	{
		public int TierIndex;
		public string LeagueId = string.Empty;
		public List<BonusRewrad> SuccessiveBonus = new List<BonusRewrad>();							// 연승 보너스 				

		public JSONObject ExportToServerRule()
		{
			JSONObject object_rule = new JSONObject();
			object_rule.AddField("LeagueId", LeagueId);								
			JSONObject BonusObject = new JSONObject();
			object_rule.AddField("SuccessiveBonus", BonusObject);
			foreach (var obj in SuccessiveBonus)
			{
				// Bonuses are keyed by VictoryCount as a string, so the server receives an object
				// such as {"3": {...}, "5": {...}} rather than an array. TierIndex is not written
				// here; it becomes this object's key in MakeLeaguesBonusServerRule.
				BonusObject.AddField(obj.VictoryCount.ToString(), obj.ExportToServerRule());
			}
			
			return object_rule;
		}
	}
	[System.Serializable]
	public class GpRefactorData
	{
		public float GpOverpRatio;																
		public float GpRatioRefactor;															
		public JSONObject ExportToServerRule()
		{
			JSONObject object_rule = new JSONObject();
			object_rule.AddField("GpOverpRatio", GpOverpRatio);
			object_rule.AddField("GpRatioRefactor", GpRatioRefactor);
			return object_rule;
		}
	}	
	[System.Serializable]
	public class GpMatchingData
	{
		public float MinMatchingGpRatio;														// 너무 약해지지 않도록 제한을 둔다.
		public List<float> SuccessiveGpRatioList = new List<float>();							
		public List<GpRefactorData> OverGpRefactorList = new List<GpRefactorData>();			// 보여지는 GP 보정.
		public Vector2 MatchingRandomGpRatioRange = Vector2.zero;								// 매칭시 적용되는 Gp 보정 범위. x = min, y = max													
		
		
		/// <summary>
		/// Scans from the last entry backwards and returns the refactor of the first entry whose
		/// GpOverpRatio is strictly below overGpRatio. It falls back to 1.0 when no entry qualifies
		/// or the list is empty. With ascending thresholds 1.2 and 1.5, a ratio of 1.3 gives the
		/// 1.2 entry's refactor, while a ratio of exactly 1.2 gives 1.0.
		/// </summary>
		public float FindProperGpRatioRefactor(float overGpRatio)
		{
			for (int i = OverGpRefactorList.Count - 1; 0 <= i; --i)
			{
				if (OverGpRefactorList[i].GpOverpRatio < overGpRatio)
					return OverGpRefactorList[i].GpRatioRefactor;
			}
			return 1.0f;
		}
				
		public JSONObject ExportToServerRule()
		{
			JSONObject object_rule = new JSONObject();
			
			JSONObject SuccessiveBonus = new JSONObject(JSONObject.Type.ARRAY);
			object_rule.AddField("SuccessiveGpRatioList", SuccessiveBonus);
			foreach (float gp_boost in SuccessiveGpRatioList)
				SuccessiveBonus.Add(gp_boost);
			
			// List order is kept in the exported arrays, and the order of OverGpRefactorList
			// decides which entry FindProperGpRatioRefactor picks.
			JSONObject Windows = new JSONObject(JSONObject.Type.ARRAY);
			object_rule.AddField("OverGpRefactorList", Windows);
			foreach (GpRefactorData each in OverGpRefactorList)
				Windows.Add(each.ExportToServerRule());
			
			
			object_rule.AddField("MatchingRandomGpRatioRange", Vector2JSONObject.ToRangeJSONObject(MatchingRandomGpRatioRange));
			object_rule.AddField("MinMatchingGpRatio", MinMatchingGpRatio);		
			return object_rule;
		}
	}
	
	public float TopOfTopGradePoint;
	public int MaxSuccessiveVictoryCount;															// 최대 연승. 더 이상 연승 보너스 없다.
	public int BonusSuccessiveVictoryCount;															// 그다음 몇번부터 연승 보너스 지급이냐?
	
	public List<LeagueBonusRewrad> LeaguesBonuses = new List<LeagueBonusRewrad>();	
	public GpMatchingData GpMatching = new GpMatchingData();
	
	
	public int Test_MySuccessiveVictory;
	public float Test_MyBp;
	public float Test_MyTeamGp;
	
	public rule_battles_troop_battle()
	{
	
	}
	/// <summary>
	/// Linear map from BP to GP: bp 0 gives 1.6, bp 900 gives 1.6 + 900 × 98.4 / 1800 = 50.8, and
	/// bp 1800 gives 100.
	/// </summary>
	private float ConvertBpToGp(float bp)
	{
		return 1.6f + bp * 98.4f / 1800;
	}
	/// <summary>
	/// The BP-based GP is both the divisor for the over-ratio and the lower bound of the result.
	/// TopOfTopGradePoint is checked last, so it wins even when it is below that floor. Example: bp
	/// 900 gives 50.8 and team GP 101.6 gives a ratio of 2.0. A refactor of 0.9 times a streak
	/// ratio of 1.1 gives 0.99, raised to MinMatchingGpRatio if lower. The result is 101.6 × 0.99 ≈
	/// 100.58, then capped at TopOfTopGradePoint.
	/// </summary>
	private float ComputeMatchingGp(float bp, float userTeamGp, int successiveCount)
	{
		float winPointFromKillAndDead = ConvertBpToGp(bp);
		float overGpRatio = userTeamGp / winPointFromKillAndDead;
		float gpRefactor = GpMatching.FindProperGpRatioRefactor(overGpRatio);
		
		float gpRatioRefactorFinal = 1.0f;
		// A streak count past the end of the list leaves the multiplier at 1.0.
		if (successiveCount < GpMatching.SuccessiveGpRatioList.Count)
			gpRatioRefactorFinal = GpMatching.SuccessiveGpRatioList[successiveCount];
		float MatchingGpRatio = gpRefactor * gpRatioRefactorFinal;
		if (MatchingGpRatio < GpMatching.MinMatchingGpRatio)
			MatchingGpRatio = GpMatching.MinMatchingGpRatio;
			
		float newMatchingWinGP = userTeamGp * MatchingGpRatio;
		if (newMatchingWinGP < winPointFromKillAndDead)
            newMatchingWinGP = winPointFromKillAndDead;
		if (newMatchingWinGP > TopOfTopGradePoint)
            newMatchingWinGP = TopOfTopGradePoint;
		
		return newMatchingWinGP;
	}
	public override JSONObject MakeServerRule()
	{
		JSONObject rule = new JSONObject();
		rule.AddField("GpMatching", GpMatching.ExportToServerRule());
		rule.AddField("LeaguesBonuses", MakeLeaguesBonusServerRule());
        rule.AddField("TopOfTopGradePoint", TopOfTopGradePoint);
        rule.AddField("MaxSuccessiveVictoryCount", MaxSuccessiveVictoryCount);
        rule.AddField("BonusSuccessiveVictoryCount", BonusSuccessiveVictoryCount);
		float tmp  = ComputeMatchingGp(Test_MyBp, Test_MyTeamGp, Test_MySuccessiveVictory);
		Debug.Log("MyBp="+Test_MyBp+", MyTeamGp = "+ Test_MyTeamGp+", MySuccessiveVictory = "+Test_MySuccessiveVictory+", MatchedGp: "+tmp);
		return rule;
	}
	
	public JSONObject MakeLeaguesBonusServerRule()
	{
		JSONObject bonuses = new JSONObject();
		foreach (var obj in LeaguesBonuses)
		{
			bonuses.AddField(obj.TierIndex.ToString(), obj.ExportToServerRule());
		}
		return bonuses;
	}
}
