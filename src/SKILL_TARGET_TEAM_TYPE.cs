/// <summary>
/// The team a skill's target side resolves to.
/// </summary>
public enum SKILL_TARGET_TEAM_TYPE
{
    UNKNOWN,
    ENEMY,
    FRIEND,
}
