/// <summary>
/// The status a Skill_Status entry changes. The value indexes the same buffer as SPELL_STATUS,
/// so the order follows it.
/// </summary>
public enum STATUS_SPELL_TYPE
{
    Hp,
    Pw,
    Speed,
    Pd,
    Md,
    Cri,
    Bs,
    As,
    /// <summary>
    /// A share of the target's base Hp; CharacterSpellStatus turns it into Hp when assigned.
    /// </summary>
    Ratio_Hp,
    Ratio_Pw,
    Ratio_Speed,
    Ratio_Cooltime,
    Ratio_SkillSpeed,
    RvRatio_Pd,
    RvRatio_Md,
    Dodge,
    Pdp,
    Mdp,
}
