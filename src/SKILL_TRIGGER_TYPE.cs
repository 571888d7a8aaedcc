/// <summary>
/// Which skills Character.FindSkillToAttack may pick.
/// </summary>
public enum SKILL_TRIGGER_TYPE
{
    TRIGGER_ANY,
    TRIGGER_MELEE,
    TRIGGER_RANGE,
}
