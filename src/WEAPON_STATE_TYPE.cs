/// <summary>
/// A weapon or soulstone status. WeaponStateType's tables are indexed by the value, and the rule
/// export walks the values from 0, so the order must match those tables.
/// </summary>
public enum WEAPON_STATE_TYPE
{
    Hp,
    Pw,
    Speed,
    Pd,
    Md,
    Cri,
    Bs,
    As,
    HpRatio,
    PwRatio,
    DfRatio,
    Dodge,
    Pdp,
    Mdp,
}
