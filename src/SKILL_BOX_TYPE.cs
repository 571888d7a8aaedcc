/// <summary>
/// What a SkillBox is used for.
/// </summary>
public enum SKILL_BOX_TYPE
{
    ATTACK_BOX,
    INVOKE_BOX,
    APPROACH_BOX,
}
