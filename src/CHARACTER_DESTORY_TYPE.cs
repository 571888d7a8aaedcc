/// <summary>
/// What happens to a troop's dead character: destroyed at once (the default), or kept inactive.
/// </summary>
public enum CHARACTER_DESTORY_TYPE
{
    IMMEDIATE,
    INACTIVE,
}
