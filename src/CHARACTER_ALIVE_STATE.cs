/// <summary>
/// Life state of a character; a new character is spawning until it is made alive.
/// </summary>
public enum CHARACTER_ALIVE_STATE
{
    SPAWNNING,
    ALIVE,
    DEAD,
}
