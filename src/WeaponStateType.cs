/*
 * Maps weapon state types to an option category and a number format through two parallel tables,
 * both indexed by the enum's integer value. It then formats a weapon value according to that
 * format. Both tables have 14 entries, so only enum values 0 to 13 are valid indexes.
 */
using UnityEngine;

public class WeaponStateType
{
	private static WEAPON_OPTION_TYPE[] StateTypeToWeaponTypes = new WEAPON_OPTION_TYPE[]{ 
		WEAPON_OPTION_TYPE.defense,
		WEAPON_OPTION_TYPE.attack,
		WEAPON_OPTION_TYPE.dexterity,
		WEAPON_OPTION_TYPE.defense,
		WEAPON_OPTION_TYPE.defense,
		WEAPON_OPTION_TYPE.attack,
		WEAPON_OPTION_TYPE.dexterity,
		WEAPON_OPTION_TYPE.dexterity,
		WEAPON_OPTION_TYPE.defense,
		WEAPON_OPTION_TYPE.attack,
		WEAPON_OPTION_TYPE.defense,
		WEAPON_OPTION_TYPE.dexterity,
		WEAPON_OPTION_TYPE.attack,
		WEAPON_OPTION_TYPE.attack,
	}; 

	private static string[] StateTypeToNumberTypes = new string[]{ 
		"int",
		"int",
		"int",
		"int",
		"int",
		"percent",
		"percent",
		"percent",
		"percent",
		"percent",
		"percent",
		"percent",
		"int",
		"int",
	}; 

	public static WEAPON_OPTION_TYPE ToOptionType (WEAPON_STATE_TYPE weaponStateType)
	{
		return StateTypeToWeaponTypes[ ( int )weaponStateType ];
	}

	public static string ToNumberType (WEAPON_STATE_TYPE weaponStateType)
	{
		return StateTypeToNumberTypes[ ( int )weaponStateType ];
	}
	
	
	public static string ToWeaponValueString( WEAPON_STATE_TYPE weaponStateType, float weaponValue)
	{
		
		string type = ToNumberType( weaponStateType ) ;
		if ( "int" == type ) {
			// Adding 0.5 and then truncating rounds half up for positive values, so 2.5 gives "3".
			int val = (int)(weaponValue + 0.5f );
			return val.ToString();
		} if ( "percent" == type ) {
			// Fractions are scaled to percent before rounding, so 0.125 becomes 12.5 + 0.5 = 13
			// and is shown as "13%".
			int val = (int)(weaponValue * 100f + 0.5f);
			return val.ToString() + "%";
		} else {
			return string.Empty;
		}
	}
		
}
