/// <summary>
/// Kind of spell a character carries. CharacterSpellManager keeps one list per value (12) and
/// walks them by number, so the values run from 0 without gaps.
/// </summary>
public enum CHARACTER_SPELL_TYPE
{
    SPELL_ANIM_SPEED,
    SPELL_FROZEN,
    SPELL_STATUS,
    SPELL_STUN,
    SPELL_ANTI_STUN,
    SPELL_HEAL,
    SPELL_SCALE,
    SPELL_FORCE,
    SPELL_BRANCH_SKILL,
    SPELL_SUPER_ARMOR,
    SPELL_AGGRO,
    SPELL_EFFECT,
}
