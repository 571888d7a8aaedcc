/// <summary>
/// Which character of the target team a skill picks.
/// </summary>
public enum SKILL_TARGET_CHARACTER_TYPE
{
    NEAR,
    HEAD,
    MIDDLE,
    TAIL,
    RANDOM,
}
