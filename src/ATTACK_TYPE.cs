/// <summary>
/// How a skill or character reaches its target.
/// </summary>
public enum ATTACK_TYPE
{
    ATTACK_MELEE,
    ATTACK_RANGE,
    ATTACK_RANGE_FORWARED,
    ATTACK_BODY_THROW,
}
