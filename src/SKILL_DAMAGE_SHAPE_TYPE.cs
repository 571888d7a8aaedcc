/// <summary>
/// Damage shape of a skill. Its values are only numbers that index
/// SkillDamageShapeManager.DamageShapeList; the data gives them by number.
/// </summary>
public enum SKILL_DAMAGE_SHAPE_TYPE
{
}
