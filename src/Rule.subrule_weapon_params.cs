/*
 * Stores, for each star level, a Vector2 range for each of fourteen weapon state types, and
 * exports them to the server as an array of arrays. GetWeaponStateRange picks one range by state
 * type. MakeServerRule walks StarLevels in list order and writes one inner array per entry. Each
 * inner array holds fourteen objects, each with a state type name and its range, in a fixed order
 * from Hp to Mdp.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//
// 'params' subrule
//
public class subrule_weapon_params : SubRuleBase
{
	[Serializable]
	public class StarSoulstoneStatus
	{
		/// <summary>
		/// StarLevel is not written into the server JSON, so the receiver sees only the position of
		/// each entry in StarLevels.
		/// </summary>
		public int StarLevel;

		public Vector2 Hp;
		public Vector2 Pw;
		public Vector2 Speed;
		public Vector2 Pd;
		public Vector2 Md;
		public Vector2 Cri;
		public Vector2 Bs;
		public Vector2 As;
		public Vector2 HpRatio;
		public Vector2 PwRatio;
		public Vector2 DfRatio;
		public Vector2 Dodge;
		public Vector2 Pdp;
		public Vector2 Mdp;

		public StarSoulstoneStatus()
		{
		}

		public Vector2 GetWeaponStateRange(WEAPON_STATE_TYPE weaponStateTyp)
		{
			// Starts at Vector2.zero, so a state type with no matching case returns a zero range.
			Vector2 stateRange = Vector2.zero;
			// Each of the fourteen cases copies the field of the same name. Adding a state type
			// needs a new field, a new case here and a new block in MakeServerRule.
			switch (weaponStateTyp)
			{
			case WEAPON_STATE_TYPE.Hp:
				stateRange = Hp;
				break;
			case WEAPON_STATE_TYPE.Pw:
				stateRange = Pw;
				break;
			case WEAPON_STATE_TYPE.Speed:
				stateRange = Speed;
				break;
			case WEAPON_STATE_TYPE.Pd:
				stateRange = Pd;
				break;
			case WEAPON_STATE_TYPE.Md:
				stateRange = Md;
				break;
			case WEAPON_STATE_TYPE.Cri:
				stateRange = Cri;
				break;
			case WEAPON_STATE_TYPE.Bs:
				stateRange = Bs;
				break;
			case WEAPON_STATE_TYPE.As:
				stateRange = As;
				break;
			case WEAPON_STATE_TYPE.HpRatio:
				stateRange = HpRatio;
				break;
			case WEAPON_STATE_TYPE.PwRatio:
				stateRange = PwRatio;
				break;
			case WEAPON_STATE_TYPE.DfRatio:
				stateRange = DfRatio;
				break;
			case WEAPON_STATE_TYPE.Dodge:
				stateRange = Dodge;
				break;
			case WEAPON_STATE_TYPE.Pdp:
				stateRange = Pdp;
				break;
			case WEAPON_STATE_TYPE.Mdp:
				stateRange = Mdp;
				break;
			}

			return stateRange;
		}
	}

	public List<StarSoulstoneStatus> StarLevels = new List<StarSoulstoneStatus>();

	public subrule_weapon_params()
	{
	}
	
	// 서버에 보낼 SubRule을 만들어 리턴
	public override JSONObject MakeServerRule()
	{
		// An empty StarLevels list yields an empty array.
		JSONObject jsonList = new JSONObject(JSONObject.Type.ARRAY);
		foreach (StarSoulstoneStatus starData in StarLevels)
		{
			JSONObject jsonWeaponStats = new JSONObject(JSONObject.Type.ARRAY);
			// Outer index i corresponds to StarLevels[i], whatever StarLevel value that entry
			// holds.
			jsonList.list.Add(jsonWeaponStats);

			{
				JSONObject json = new JSONObject();
				// The type field holds the enum member name, such as "Hp", rather than its integer
				// value, unlike the state_type field in rule_weapons.
				json.AddField("type", WEAPON_STATE_TYPE.Hp.ToString());
				// The range is this entry's Hp field converted by
				// Vector2JSONObject.ToRangeJSONObject. The thirteen blocks below repeat the same
				// pattern, each with its own field.
				json.AddField("param_range", Vector2JSONObject.ToRangeJSONObject(starData.Hp));
				jsonWeaponStats.list.Add(json);
			}
			{
				JSONObject json = new JSONObject();
				json.AddField("type", WEAPON_STATE_TYPE.Pw.ToString());
				json.AddField("param_range", Vector2JSONObject.ToRangeJSONObject(starData.Pw));
				jsonWeaponStats.list.Add(json);
			}
			{
				JSONObject json = new JSONObject();
				json.AddField("type", WEAPON_STATE_TYPE.Speed.ToString());
				json.AddField("param_range", Vector2JSONObject.ToRangeJSONObject(starData.Speed));
				jsonWeaponStats.list.Add(json);
			}
			{
				JSONObject json = new JSONObject();
				json.AddField("type", WEAPON_STATE_TYPE.Pd.ToString());
				json.AddField("param_range", Vector2JSONObject.ToRangeJSONObject(starData.Pd));
				jsonWeaponStats.list.Add(json);
			}
			{
				JSONObject json = new JSONObject();
				json.AddField("type", WEAPON_STATE_TYPE.Md.ToString());
				json.AddField("param_range", Vector2JSONObject.ToRangeJSONObject(starData.Md));
				jsonWeaponStats.list.Add(json);
			}
			{
				JSONObject json = new JSONObject();
				json.AddField("type", WEAPON_STATE_TYPE.Cri.ToString());
				json.AddField("param_range", Vector2JSONObject.ToRangeJSONObject(starData.Cri));
				jsonWeaponStats.list.Add(json);
			}
			{
				JSONObject json = new JSONObject();
				json.AddField("type", WEAPON_STATE_TYPE.Bs.ToString());
				json.AddField("param_range", Vector2JSONObject.ToRangeJSONObject(starData.Bs));
				jsonWeaponStats.list.Add(json);
			}
			{
				JSONObject json = new JSONObject();
				json.AddField("type", WEAPON_STATE_TYPE.As.ToString());
				json.AddField("param_range", Vector2JSONObject.ToRangeJSONObject(starData.As));
				jsonWeaponStats.list.Add(json);
			}
			{
				JSONObject json = new JSONObject();
				json.AddField("type", WEAPON_STATE_TYPE.HpRatio.ToString());
				json.AddField("param_range", Vector2JSONObject.ToRangeJSONObject(starData.HpRatio));
				jsonWeaponStats.list.Add(json);
			}
			{
				JSONObject json = new JSONObject();
				json.AddField("type", WEAPON_STATE_TYPE.PwRatio.ToString());
				json.AddField("param_range", Vector2JSONObject.ToRangeJSONObject(starData.PwRatio));
				jsonWeaponStats.list.Add(json);
			}
			{
				JSONObject json = new JSONObject();
				json.AddField("type", WEAPON_STATE_TYPE.DfRatio.ToString());
				json.AddField("param_range", Vector2JSONObject.ToRangeJSONObject(starData.DfRatio));
				jsonWeaponStats.list.Add(json);
			}
			{
				JSONObject json = new JSONObject();
				json.AddField("type", WEAPON_STATE_TYPE.Dodge.ToString());
				json.AddField("param_range", Vector2JSONObject.ToRangeJSONObject(starData.Dodge));
				jsonWeaponStats.list.Add(json);
			}
			{
				JSONObject json = new JSONObject();
				json.AddField("type", WEAPON_STATE_TYPE.Pdp.ToString());
				json.AddField("param_range", Vector2JSONObject.ToRangeJSONObject(starData.Pdp));
				jsonWeaponStats.list.Add(json);
			}
			{
				// Mdp is the last of the fourteen entries, so every inner array has the same
				// length and order whatever the values are.
				JSONObject json = new JSONObject();
				json.AddField("type", WEAPON_STATE_TYPE.Mdp.ToString());
				json.AddField("param_range", Vector2JSONObject.ToRangeJSONObject(starData.Mdp));
				jsonWeaponStats.list.Add(json);
			}
		}

		return jsonList;
	}
}
