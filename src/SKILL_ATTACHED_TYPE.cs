/// <summary>
/// How a skill tree is attached to its character; read from the character data by name.
/// </summary>
public enum SKILL_ATTACHED_TYPE
{
    SKILL_ATTACHED_BASIC,
    SKILL_ATTACHED_MAIN,
    SKILL_ATTACHED_ULTRA,
    SKILL_ATTACHED_SOCKET,
    SKILL_ATTACHED_BACKGROUND,
    SKILL_ATTACHED_FOLLOWING,
}
