/*
 * Lists the honor cost of upgrading for each star level, exports the entries keyed by StarLevel,
 * and looks one up by star level.
 */
using UnityEngine;
using System.Collections.Generic;

public class rule_characters_upgrade : SubRuleBase
{
	[System.Serializable]
	public class StarUpgradeData
	{
		public int StarLevel;			// 1 ~ 6 별갯수에 차이를 줌.
		public int HonorCost;
		
		public JSONObject ToJSONObject()
		{
			JSONObject starUpgradeObject = new JSONObject();
			starUpgradeObject.AddField("StarLevel", StarLevel);
			starUpgradeObject.AddField("HonorCost", HonorCost);		
			return starUpgradeObject;
		}
	}

	public List<StarUpgradeData> StarsUpgrade = new List<StarUpgradeData>();
	
	public override JSONObject MakeServerRule()
	{
		JSONObject rule = new JSONObject();
		foreach (StarUpgradeData upgrade in StarsUpgrade)
		{
			rule.AddField(upgrade.StarLevel.ToString(), upgrade.ToJSONObject());
		}
		return rule;
	}
	
	public StarUpgradeData GetStarLevelUpgradeData(int starLevel)
	{
		// Returns null when no entry has that star level; the first match wins if levels repeat.
		return StarsUpgrade.Find(x => x.StarLevel == starLevel);
	}
}
