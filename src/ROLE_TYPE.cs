/// <summary>
/// The role a character plays.
/// </summary>
public enum ROLE_TYPE
{
    ROLE_TROOP,
    ROLE_MONSTER,
    ROLE_CREATURE,
}
