/// <summary>
/// Which defence a skill's damage goes through.
/// </summary>
public enum DAMAGE_ATTRIBUTE_TYPE
{
    PHYSICAL,
    MAGICAL,
}
