/*
 * Builds the weapons rule sent to the server as one JSON object. It holds per-weapon data exported
 * from the loaded weapon prefabs, three sub-rules fetched by name, and two tables that relate
 * weapon state types to option types. Both tables walk WEAPON_STATE_TYPE by casting 0 through
 * count-1, so that enum's values must run contiguously from zero.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class rule_weapons : RuleBase
{
	public rule_weapons()
	{
	}

	public override string GetRuleName()
	{
		return "weapons";
	}

	//
	// 서버에 보낼 룰을 만들어 리턴
	//
	public override JSONObject MakeServerRule()
	{
		JSONObject jsonObject = new JSONObject();

		jsonObject.AddField("weapons", ExportWeaponToDbRuleJsonData());

		jsonObject.AddField("params", MakeSubRule("params"));
		jsonObject.AddField("weapon_options", MakeSubRule("weapon_options"));

		jsonObject.AddField("weapon_option_types", ExportOptionTypesToStateTypes());
		jsonObject.AddField("weapon_state_types", ExportStateTypeToOptionTypes());

		jsonObject.AddField("db_slots", MakeSubRule("db_slots"));
		
		return jsonObject;
	}

	//
	// 무기프리팹을 Db rule JsonObject 데이터로 변환시켜 리턴
	//
	private JSONObject ExportWeaponToDbRuleJsonData()
	{
		WeaponFactory weaponFactory = WeaponFactory.GetFactory();
		List<PrefabInfo> weaponPrefabInfos = weaponFactory.LoadAll();

		JSONObject jsonObject = new JSONObject();
		foreach (PrefabInfo prefabInfo in weaponPrefabInfos)
		{
			// Null entries, prefabs without a WeaponInfo component and default weapons are
			// skipped, so a factory with only default weapons yields an empty object.
			if (prefabInfo == null || prefabInfo.Prefab == null)
			{
				continue;
			}

			WeaponInfo weaponInfo = prefabInfo.Prefab.GetComponent<WeaponInfo>();
			if (weaponInfo == null)
			{
				continue;
			}

			// 기본무기는 제외
			if (weaponInfo.IsDefaultWeapon)
			{
				continue;
			}

			// 서버에 보낼 무기 룰 정보를 생성
			JSONObject jsonWeapon = weaponInfo.ExportWeaponToDbRuleJsonData();
			// Each weapon is keyed by its prefab object name.
			jsonObject.AddField(weaponInfo.gameObject.name, jsonWeapon);
		}

		return jsonObject;
	}

	private JSONObject ExportStateTypeToOptionTypes()
	{
		// Holds one element per state type in ascending state-type order, and each element carries
		// both names, both integer values and the number type.
		JSONObject jsonStateTypes = new JSONObject(JSONObject.Type.ARRAY);
		int stateTypeCount = Enum.GetValues(typeof(WEAPON_STATE_TYPE)).Length;
		for (int i = 0; i < stateTypeCount; ++i)
		{
			WEAPON_STATE_TYPE weaponStateType = (WEAPON_STATE_TYPE)i;
			WEAPON_OPTION_TYPE weaponOptionType = WeaponStateType.ToOptionType(weaponStateType);
			string numberType = WeaponStateType.ToNumberType(weaponStateType);

			JSONObject jsonData = new JSONObject();
			jsonData.AddField("state_type_name", weaponStateType.ToString());
			jsonData.AddField("option_type_name", weaponOptionType.ToString());
			jsonData.AddField("state_type", i);
			jsonData.AddField("option_type", (int)weaponOptionType);
			jsonData.AddField("number_type", numberType);

			jsonStateTypes.list.Add(jsonData);
		}

		return jsonStateTypes;
	}

	private JSONObject ExportOptionTypesToStateTypes()
	{
		JSONObject jsonOptionTypes = new JSONObject();
		int stateTypeCount = Enum.GetValues(typeof(WEAPON_STATE_TYPE)).Length;
		for (int i = 0; i < stateTypeCount; ++i)
		{
			WEAPON_STATE_TYPE weaponStateType = (WEAPON_STATE_TYPE)i;
			WEAPON_OPTION_TYPE weaponOptionType = WeaponStateType.ToOptionType(weaponStateType);
			String optionTypeString = weaponOptionType.ToString();

			// Groups state types under their option type name. The first state type that maps to
			// an option type creates that option type's array, and later ones append to it, so two
			// state types sharing an option type end up in one array in ascending state-type
			// order.
			JSONObject jsonOptionType = jsonOptionTypes.GetField(optionTypeString);
			if (jsonOptionType == null)
			{
				jsonOptionType = new JSONObject(JSONObject.Type.ARRAY);
				jsonOptionTypes.AddField(weaponOptionType.ToString(), jsonOptionType);
			}

			JSONObject jsonStateType = new JSONObject();
			jsonOptionType.Add(jsonStateType);

			jsonStateType.AddField("state_type_name", weaponStateType.ToString());
			jsonStateType.AddField("state_type", (int)weaponStateType);
		}

		return jsonOptionTypes;
	}
}
