/*
 * Defines the character class enum and two static lookups keyed by it: a formation ratio read by
 * the enum's integer value, and a mapping from class to a base character name.
 */
using UnityEngine;

public class CharacterClassType {
    public enum CLASS_TYPE
    {
        unknown = 0,
        monster = 1,
        knight = 2,
        striker = 3,
        archer = 4,
        gunner = 5,
        magician = 6,
    };

    /// <summary>
    /// The entries line up with the enum values 0 to 6, so index 3 (striker) returns 3.0. A class
    /// added to the enum needs an entry at its own index here, or GetFormationRatio reads outside
    /// the array.
    /// </summary>
    static float[] ClassFormationRatio = new float[]{
        // unknown,      monster,     knight,       striker,     archer,         gunner,           magician
        0,               1.0f,        2.0f,         3.0f,        4.0f,           5.0f,             6.0f      };

    public static float GetFormationRatio(CharacterClassType.CLASS_TYPE classType)
    {
        return ClassFormationRatio[(int)classType];
    }

    public static string ConvertCharacterClassTypeToCharacterBaseName(CharacterClassType.CLASS_TYPE classType)
    {
        switch (classType)
        {
            case CharacterClassType.CLASS_TYPE.knight: return "Character_Knight";
            case CharacterClassType.CLASS_TYPE.striker: return "Character_Striker";
            case CharacterClassType.CLASS_TYPE.archer: return "Character_Archer";
            case CharacterClassType.CLASS_TYPE.gunner: return "Character_Gunner";
            case CharacterClassType.CLASS_TYPE.magician: return "Character_Magician";
        }
        // unknown, monster and any value without a case above all return the empty string.
        return string.Empty;
    }
}
