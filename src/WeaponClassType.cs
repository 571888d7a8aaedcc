/*
 * Converts class type values between the weapon enum and the character enum.
 */
using UnityEngine;

public class WeaponClassType {
    // 武器装備可能な CLASS_TYPE
    public enum CLASS_TYPE {
        unknown = 0,
        reserved = 1,
        knight = 2,
        striker,
        archer,
        gunner,
        magician,
        max
    };

    /// <summary>
    /// Casts the underlying number, so each value maps to the member with the same number in the
    /// other enum; a number with no member there is kept as an unnamed value.
    /// </summary>
    public static  WeaponClassType.CLASS_TYPE CharacterClassTypeToWeaponClassType( CharacterClassType.CLASS_TYPE characterClassType ) {
        WeaponClassType.CLASS_TYPE classType = ( WeaponClassType.CLASS_TYPE )characterClassType;
        return classType;
    }

    public static CharacterClassType.CLASS_TYPE WeaponClassTypeToCharacterClassType( WeaponClassType.CLASS_TYPE weaponClassType ) {
        CharacterClassType.CLASS_TYPE classType = ( CharacterClassType.CLASS_TYPE )weaponClassType;
        return classType;
    }
};
