/// <summary>
/// Option group of a weapon state. The value indexes the option text list in EquipmentMenu.
/// </summary>
public enum WEAPON_OPTION_TYPE
{
    attack,
    defense,
    dexterity,
}
