/*
 * Holds per-star-level weapon option settings and the two entry star levels, and serializes them
 * into one flat JSON object. Each StarLevelWeapon becomes a field named after its star level, so
 * an entry with StarLevel 3 appears under "3".
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//
// weapon_options에 관한 룰 데이터
//
public class rule_weapons_weapon_options : SubRuleBase
{
	[Serializable]
	public class StarLevelWeapon
	{
		public int StarLevel;
		public int OptionCount;
		public int SocketCount;
		public int SellingGold;
		public int RemodelingValueCostGold;
		public int RemodelingTypesCostDiamond;
		public float StateAvrFactor;

		public StarLevelWeapon()
		{
		}

		public JSONObject ToJsonObject()
		{
			JSONObject jsonObject = new JSONObject();

			jsonObject.AddField("StarLevel", StarLevel);
			jsonObject.AddField("OptionCount", OptionCount);
			jsonObject.AddField("SocketCount", SocketCount);
			jsonObject.AddField("SellingGold", SellingGold);
			jsonObject.AddField("RemodelingValueCostGold", RemodelingValueCostGold);
			jsonObject.AddField("RemodelingTypesCostDiamond", RemodelingTypesCostDiamond);
			jsonObject.AddField("StateAvrFactor", StateAvrFactor);

			return jsonObject;
		}
	}

	public int RemodelingTypesEntryStarLevel;
	public int RemodelingValuesEntryStarLevel;

	public List<StarLevelWeapon> StarLevelWeapons = new List<StarLevelWeapon>();

	public rule_weapons_weapon_options()
	{
	}

	// 서버에 보낼 SubRule을 만들어 리턴
	public override JSONObject MakeServerRule()
	{
		JSONObject jsonObject = new JSONObject();

		jsonObject.AddField("RemodelingTypesEntryStarLevel", RemodelingTypesEntryStarLevel);
		jsonObject.AddField("RemodelingValuesEntryStarLevel", RemodelingValuesEntryStarLevel);

		// Entries are written in list order, after the two entry-level fields.
		foreach (StarLevelWeapon starLevelWeapon in StarLevelWeapons)
		{
			jsonObject.AddField(starLevelWeapon.StarLevel.ToString(), starLevelWeapon.ToJsonObject());
		}
		
		return jsonObject;
	}

	public StarLevelWeapon GetStarLevelWeapon(int starLevel)
	{
		// Returns the first entry with a matching star level, or null when none matches.
		StarLevelWeapon findSlw = StarLevelWeapons.Find(delegate (StarLevelWeapon x) { return x.StarLevel == starLevel; });
		return findSlw;
	}

	public int GetSocketCount(int starLevel)
	{
		StarLevelWeapon findSlw = StarLevelWeapons.Find(delegate (StarLevelWeapon x) { return x.StarLevel == starLevel; });
		// A missing star level yields zero sockets rather than null, so callers can use the count
		// directly.
		if (findSlw == null)
		{
			return 0;
		}

		return findSlw.SocketCount;
	}
}
